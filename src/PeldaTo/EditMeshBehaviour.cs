/*
 * Empty abstract edit-mode base class that derives from EditorBehaviour.
 */
using UnityEngine;

namespace PeldaTo
{
    [ExecuteInEditMode]
    public abstract class EditMeshBehaviour : EditorBehaviour 
    {
    }
}
