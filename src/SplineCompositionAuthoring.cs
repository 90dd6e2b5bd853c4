/*
 * Empty edit-mode component, selection base, limited to one per object.
 */
using UnityEngine;

[SelectionBase]
[DisallowMultipleComponent]
[ExecuteInEditMode]
public class SplineCompositionAuthoring : MonoBehaviour
{
}
