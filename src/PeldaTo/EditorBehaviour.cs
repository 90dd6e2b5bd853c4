/*
 * Empty abstract MonoBehaviour base class that also runs in edit mode.
 */
using UnityEngine;

namespace PeldaTo
{
    [ExecuteInEditMode]
    public abstract class EditorBehaviour : MonoBehaviour
    {
    }
}
