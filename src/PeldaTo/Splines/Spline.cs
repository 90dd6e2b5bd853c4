/*
 * Modes for curve control points and a four-point float3 segment, laid out sequentially as twelve
 * floats in declared order.
 */
using System.Runtime.InteropServices;
using Unity.Mathematics;
using UnityEngine;
using Unity.Collections;
using Unity.Burst;

namespace PeldaTo.Splines
{
    public enum SplinePointMode
    {
        Smooth,
        Free,
        Aligned,
        Mirrored,
        Corner
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SplineSegment
    {
        public float3 a, b, c, d;
    }
}
