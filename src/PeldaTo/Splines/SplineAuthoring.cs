/*
 * Empty spline component that runs in edit and play mode, is the selection base and is limited to
 * one per object.
 */
using System;
using PeldaTo.Data;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PeldaTo.Splines
{
    [SelectionBase]
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public class SplineAuthoring : MonoBehaviour
    {
    }
}
