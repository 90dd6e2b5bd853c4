/*
 * Empty edit-mode component that is the selection base and is limited to one per object.
 */
using System;
using PeldaTo.Splines;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PeldaTo.Splines
{
    [SelectionBase]
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    public class SplineKitAuthoring : MonoBehaviour
    {
    }
}
