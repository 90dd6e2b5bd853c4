/*
 * Serializable data containers for placed entities, curves, kits and compositions, gathered by a
 * ScriptableObject so that the whole set is saved as one Unity asset. Most arrays start empty
 * rather than null, so a freshly created object can be iterated without null checks.
 */
using System;
using Unity.Mathematics;
using Unity.Collections;
using Unity.Burst;
using UnityEngine;
using PeldaTo.Splines;

namespace PeldaTo.Data
{
    [Serializable]
    public class EntityData
    {
        public string archetypeName;
        public Vector3 position;
        public Quaternion rotation;
        /// <summary>
        /// There is no default, so a new entity has a zero scale vector and nonzero values must be
        /// set explicitly.
        /// </summary>
        public Vector3 scale;
    }

    [Serializable]
    public class PlacementData : ScriptableObject
    {
        public EntityData[] entities;
        public SplineData[] splines;
        public SplineKitData[] splineKits;
        public SplineCompositionData[] splineCompositions;
    }

    [Serializable]
    public class SplineCompositionPointData
    {
        public int kit;
        public float distance;
        public float bias;
        public float height;
        /// <summary>
        /// Defaults to 1 so that a new point is unscaled, while distance, bias and height start at
        /// 0.
        /// </summary>
        public float scale = 1.0f;
    }

    [Serializable]
    public class SplineCompositionGroupData
    {
        public string name;
        public SplineCompositionPointData[] points;
    }

    [Serializable]
    public class SplineCompositionData
    {
        public int spline;
        /// <summary>
        /// Starts as an empty array, so a new composition has no groups rather than a null
        /// reference.
        /// </summary>
        public SplineCompositionGroupData[] groups = new SplineCompositionGroupData[0];
    }

    [Serializable]
    public class SplineData
    {
        public string name;
        public bool loop;
        /// <summary>
        /// Points, in-points, out-points and modes are separate arrays that each start empty.
        /// </summary>
        public float3[] points = new float3[0];
        public float3[] inPoints = new float3[0];
        public float3[] outPoints = new float3[0];
        public SplinePointMode[] modes = new SplinePointMode[0];
    }

    [Serializable]
    public class SplineKitData
    {
        public string name;
        public string archetypeBegin;
        public string archetypeEnd;
        public bool randomArchetype;
        public int randomSeed;
        public SplineAlignMode alignMode;
        public SplineFitMode fitMode;
        public float bias;
        /// <summary>
        /// Unlike the composition point scale, this one starts at 0 in a new kit.
        /// </summary>
        public float scale;
        public float height;
        public float distanceFromBegin;
        public float distanceFromEnd;
        public float spacing;
        public float spacingRange;
        public bool surfacePosition;
        public bool surfaceNormal;
        public bool bend;
        public bool upNormal;
        public int[] splines = new int[0];
        public string[] archetypes = new string[0];
    }

    [Serializable]
    public class SplineTileData
    {
        /// <summary>
        /// This array has no initializer, so in a new tile it is null until assigned.
        /// </summary>
        public int[] splines;
        public string archetype;
        public float3 offset;
        public float distanceBegin;
        public float distanceEnd;
    }
}
