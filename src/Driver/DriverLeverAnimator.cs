/*
 * Swings a lever pivot along a 2D shift pattern: ShiftTo picks a gear's pattern point and splits
 * the route into three straight legs, and Update eases the position along them while tilting the
 * pivot toward it. Sequential levers return to centre after every shift, so gear requests become
 * steps. DriverAnimController calls ShiftTo and polls InTransition.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

namespace Driver
{
    [Serializable]
    public class LeverPatternData
    {
        public bool sequential;
        public bool noReverse;
        /// <summary>
        /// Gate positions on the pattern plane; ShiftToInternal shows how gears map to indices.
        /// </summary>
        public float2[] points = new float2[0];
    }

    public class DriverLeverAnimator : MonoBehaviour
    {
        const int phaseSize = 3;

        public LeverPatternData pattern;
        public Transform pivot;
        public float angle;

        private Quaternion m_intialRotation;
        /// <summary>
        /// Per leg: xy is the displacement, z is its share of the total path length.
        /// </summary>
        private readonly float3[] m_phaseDirWeightArray = new float3[phaseSize];
        private float m_duration = 0.25f;
        private float2 m_position;
        private float2 m_phaseOrigin;
        private float m_elapsedTime;
        private int m_gear;
        private int m_lastSequentialGear;
        private float m_coneHeight;

        private void Awake()
        {
            m_intialRotation = pivot.localRotation;

            var maxSqrMagnitude = float.MinValue;

            for (int i = 0; i< pattern.points.Length; i++)
            { 
                var point = pattern.points[i];
                var sqrMagnitude = math.lengthsq(point);

                if (sqrMagnitude > maxSqrMagnitude)
                {
                    maxSqrMagnitude = sqrMagnitude;                    
                }
            }
            
            // The height makes the farthest pattern point tilt the pivot by angle degrees, e.g. a
            // farthest length of 0.5 and an angle of 45 give a height of 0.5.
            m_coneHeight = math.sqrt(maxSqrMagnitude) / math.tan(math.radians(angle));
        }

        public void ShiftTo(int gear, float duration = 0.25f)
        {
            if (pattern.sequential)
            {
                // Only the step since the last request moves the lever, e.g. last 2 and now 3 give
                // a step of 1 from the lever's own gear.
                var deltaGear = gear - m_lastSequentialGear;
                m_lastSequentialGear = gear;

                gear = ClampGear(m_gear + deltaGear);
            }
            ShiftToInternal(gear, duration);
        }

        private void ShiftToInternal(int gear, float duration = 0.25f)
        {
            if (gear == m_gear)
            {
                return; // Already was shifted, just ignore it.
            }

            m_gear = gear;
            m_duration = duration;

            // Gear 0 is the centre. With noReverse, gear n uses points[n-1]; otherwise gear -1
            // reaches points[0] and gear n uses points[n]. Sequential levers use only the first
            // two points.
            var target = m_gear == 0
                    ? float2.zero
                    : pattern.points[
                        math.clamp(pattern.noReverse ? m_gear - 1 : m_gear, 0, pattern.sequential ? 1 : pattern.points.Length - 1)
                        ];

            m_phaseOrigin.x = m_position.x;
            m_phaseOrigin.y = m_position.y;

            var mid = new float2(m_position.x, 0);
            var mid2 = new float2(target.x, 0);
            var end = new float2(target.x, target.y);

            // The legs go to the centre line, along it, then out, e.g. (-1,1) to (1,-1) gives
            // lengths 1, 2, 1 and shares 0.25, 0.5, 0.25.
            m_phaseDirWeightArray[0].xy = mid - m_phaseOrigin;
            m_phaseDirWeightArray[1].xy = mid2 - mid;
            m_phaseDirWeightArray[2].xy =  end - mid2;

            var lengthSum = 0.0f;
            for (var i = 0; i < phaseSize; i++)
            {
                var length = math.length(m_phaseDirWeightArray[i].xy);
                m_phaseDirWeightArray[i].z = length;
                lengthSum += length;
            }
            for (var i = 0; i < phaseSize; i++)
            {
                m_phaseDirWeightArray[i].z /= lengthSum;
            }

            m_elapsedTime = 0.0f;
        }

        private void Update()
        {
            if (InTransition())
            {
                m_elapsedTime += Time.deltaTime;
                m_elapsedTime = Mathf.Min(m_elapsedTime, m_duration);

                var ratio = m_elapsedTime / m_duration;

                // Ease-out: halfway through the duration the ratio is 0.75.
                ratio *= 2.0f - ratio; // Ratio ease out!

                m_position = m_phaseOrigin;

                // Each leg consumes its share of the ratio; with shares 0.25, 0.5, 0.25 and a
                // ratio of 0.5, the first leg is complete and the second is half done.
                for (var i = 0; i < phaseSize; i++)
                {
                    var phaseDataDirect = m_phaseDirWeightArray[i];
                    if (phaseDataDirect.z > float.Epsilon)
                    {
                        m_position += phaseDataDirect.xy * math.min(ratio / phaseDataDirect.z , 1.0f);
                        ratio = math.max(0.0f, ratio - phaseDataDirect.z);
                    }
                }

                if (m_elapsedTime >= m_duration && pattern.sequential)
                {
                    // Sequential levers head back to the centre as soon as a shift ends.
                    ShiftToInternal(0, 0.25f);
                }

                // Tilts the pivot, relative to its rest rotation, toward the pattern point raised
                // by the cone height. The forward axis is kept perpendicular to dir, so up lands on it.
                var dir = new Vector3(m_position.x, m_coneHeight, m_position.y).normalized;
                var q = Quaternion.LookRotation(new Vector3(0, -dir.z, dir.y), dir);
                pivot.localRotation = m_intialRotation * q;
            }
        }

        public bool InTransition()
        { 
            return m_elapsedTime < m_duration;
        }

        // A sequential lever counts from its last request, as ShiftTo takes requests, not lever gears.
        public void ShiftUp()
        {
            ShiftTo((pattern.sequential ? m_lastSequentialGear : m_gear) + 1);
        }

        public void ShiftDown()
        {
            ShiftTo((pattern.sequential ? m_lastSequentialGear : m_gear) - 1);
        }

        public int ClampGear(int gear)
        {
            int min;
            int max;

            if(pattern.noReverse)
            {
                min = 0;
                // The upper bound is points.Length because gear n maps to points[n-1]; sequential
                // levers have no real upper bound.
                max = pattern.sequential ? int.MaxValue : pattern.points.Length;
            }
            else
            {
                min = -1;
                max = pattern.sequential ? int.MaxValue : pattern.points.Length - 1;
            }

            return math.clamp(gear, min, max);
        }
    }
}
