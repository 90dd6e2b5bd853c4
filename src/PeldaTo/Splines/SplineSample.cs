/*
 * One sampled curve frame: a position together with tangent, normal and up vectors, all as float3.
 */
using Unity.Mathematics;
using UnityEngine;
using Unity.Collections;
using Unity.Burst;

namespace PeldaTo.Splines
{
    public struct SplineSample
    {
        public float3 position;
        public float3 tangent;
        public float3 normal;
        public float3 up;
    }
}
