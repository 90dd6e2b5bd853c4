/*
 * Empty component whose Unity callbacks would also run in edit mode.
 */
using UnityEngine;

namespace PeldaTo
{
    [ExecuteInEditMode]
    public class EditorBehaviourUpdater : MonoBehaviour
    {
    }
}
