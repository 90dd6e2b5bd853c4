/*
 * Burst jobs that turn spline segments into samples. AdaptiveSplineSampler walks every segment,
 * subdivides it by chord length and bend angle, and tags each point with a global parameter. The
 * other jobs form a deferred chain driven by pre-samples. One sizes the output list to the
 * pre-sample count, one fills position, tangent, normal and up for each pre-sample, and one turns
 * each pre-sample's segment time into a distance through the arc-length table.
 */
using System;
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;

namespace PeldaTo.Splines
{
  /// <summary>
  /// In samples, xyz of each float4 holds a point and w holds the segment index plus the curve
  /// parameter, so 2.25 is a quarter of the way through segment 2.
  /// </summary>
  [BurstCompile]
  public struct AdaptiveSplineSampler : IJob
  {
    [ReadOnly]
    public NativeArray<SplineSegment> segments;
    public float minAngle;
    public float minDistance;
    public float maxDistance;
    public NativeList<float4> samples;
    
    /// <summary>
    /// Execute computes these squared and cosine forms once, so the recursion compares without
    /// square roots or trigonometry.
    /// </summary>
    private float m_minCosA;
    private float m_minDistanceSq;
    private float m_maxDistanceSq;
    /// <summary>
    /// Parameters closer than 0.001 count as equal, so near-duplicate samples are left in any
    /// order.
    /// </summary>
    private struct SampleComparer : IComparer<float4>
        {
            public int Compare(float4 a, float4 b)
            {
                if (math.abs(a.w - b.w) < 0.001f)
                {
                    return 0;
                }
                return a.w > b.w ? 1 : -1;
            }
        }
        public void Execute()
        {
            m_minDistanceSq = minDistance * minDistance;
            m_maxDistanceSq = maxDistance * maxDistance;
            m_minCosA = math.cos(math.radians(minAngle));

            // The list is overwritten, not appended to.
            samples.Clear();

            float3 firstPoint = Sample(0, 0.0f);
            
            for (int i = 0; i < segments.Length; ++i)
            {
                float3 middle = Sample(i, 0.5f);
                float3 next = Sample(i, 1.0f);
                
                // Each segment adds its start and its midpoint. Its end is the next segment's
                // start, and only the final end is added after the loop.
                samples.Add(new float4(firstPoint, i));
                samples.Add(new float4(middle, i + 0.5f));
                // Both halves are then refined, starting at the quarter points with a step of
                // 0.125 that halves at each level. The children of 0.25 are tried at 0.125 and
                // 0.375.
                AdaptiveSampling(firstPoint, middle, 0.25f, 0.125f, i);
                AdaptiveSampling(middle, next, 0.75f, 0.125f, i);
                firstPoint = next;
            }

            samples.Add(new float4(firstPoint, segments.Length));
            
            // Recursion appends out of order (0, 0.5, 0.25, 0.125, ..., 0.75), so sorting by w
            // puts the samples in order along the curve.
            samples.AsArray().Sort(new SampleComparer());
        }
        private void AdaptiveSampling(float3 begin, float3 end, float time, float nextTimeStep, int segmentIndex)
        {
            float distanceSq = math.distancesq(begin, end);
            // Chords shorter than minDistance are not split further.
            if (distanceSq < m_minDistanceSq)
            {
                return;
            }
            
            float3 middle = Sample(segmentIndex, time);

            // A chord longer than maxDistance is always split. A shorter one is split only when
            // the curve turns more sharply than minAngle at the midpoint.
            if (distanceSq > m_maxDistanceSq)
            {
                samples.Add(new float4(middle, segmentIndex + time));
                AdaptiveSampling(begin, middle, time - nextTimeStep, nextTimeStep * 0.5f, segmentIndex);
                AdaptiveSampling(middle, end, time + nextTimeStep, nextTimeStep * 0.5f, segmentIndex);
            }
            else
            {
                // Cosine between the two half-chords: 1 means straight, and values below
                // cos(minAngle) mean a turn larger than minAngle.
                float cosA = math.dot(math.normalize(begin - middle), math.normalize(middle - end));
                if (cosA < m_minCosA)
                {
                    samples.Add(new float4(middle, segmentIndex + time));
                    AdaptiveSampling(begin, middle, time - nextTimeStep, nextTimeStep * 0.5f, segmentIndex);
                    AdaptiveSampling(middle, end, time + nextTimeStep, nextTimeStep * 0.5f, segmentIndex);
                }
            }
        }

        /// <summary>
        /// t runs from 0 at the segment's start to 1 at its end, as the calls above use it.
        /// </summary>
        private float3 Sample(int segmentIndex, float t)
        {
            SplineSegment segment = segments[segmentIndex];
            SplineUtils.ComputePosition(segment.a, segment.b, segment.c, segment.d, t, out var result);
            return result;
        }
    }

  /// <summary>
  /// A point found before full sampling: its position, and where it lies as a segment index plus a
  /// time within that segment.
  /// </summary>
  public struct AdaptivePreSample
  {
    public float3 position;
    public int segmentIndex;
    public float segmentTime;

    public AdaptivePreSample(float3 position, int segmentIndex, float segmentTime)
    {
      this.position = position;
      this.segmentIndex = segmentIndex;
      this.segmentTime = segmentTime;
    }
  }
  
  /// <summary>
  /// Sizes samples to the pre-sample count, so the deferred parallel job can write every index. It
  /// runs as a job because that count is known only after earlier jobs finish. Contents are left
  /// uninitialized.
  /// </summary>
  [BurstCompile]
  public struct ClearAndResizeListByPreSamplesJob<T> : IJob where T : struct
  {
    [ReadOnly]
    public NativeArray<AdaptivePreSample> preSamples;
    public NativeList<T> samples;

    public void Execute()
    {
      samples.Clear();
      samples.ResizeUninitialized(preSamples.Length);
    }
  }
  
  /// <summary>
  /// Does no work. The [DeallocateOnJobCompletion] attribute frees list once the job finishes.
  /// </summary>
  [BurstCompile]
  public struct DeallocListJob<T> : IJob where T : struct
  {
    [DeallocateOnJobCompletion]
    public NativeList<AdaptivePreSample> list;

    public void Execute()
    {

    }
  }
  
  /// <summary>
  /// Runs once per pre-sample. The count is read from the pre-sample list when the job starts, not
  /// when it is scheduled.
  /// </summary>
  [BurstCompile]
  public struct AdaptiveIntervalSplineSampler : IJobParallelForDefer
  {
    [ReadOnly]
    public NativeArray<AdaptivePreSample> preSamples;
    [ReadOnly]
    public NativeArray<SplineSegment> segments;
    [WriteOnly]
    public NativeArray<SplineSample> samples;
    
    public void Execute(int index)
    {
      AdaptivePreSample preSample = preSamples[index];
      SplineSample result = new SplineSample();

      SplineSegment segment = segments[preSample.segmentIndex];
      SplineUtils.ComputeTangent(segment.b, segment.c, segment.d, preSample.segmentTime, out result.tangent);
      
      // The curvature vector is used as the normal. Only directions are kept after normalizing,
      // and up is their cross product.
      SplineUtils.ComputeCurvature(segment.c, segment.d, preSample.segmentTime, out result.normal);
      
      result.position = preSample.position;
      result.tangent = math.normalize(result.tangent);
      result.normal = math.normalize(result.normal);
      result.up = math.cross(result.tangent, result.normal);
      
      samples[index] = result;
    }
  }
    
  /// <summary>
  /// lengths holds lengthSubdivision entries per segment plus one final entry. It is indexed as
  /// segmentIndex * lengthSubdivision + interval.
  /// </summary>
  [BurstCompile]
  public struct ComputeDistancesByPreSamplesJob : IJobParallelFor
  {
    [ReadOnly]
    public NativeArray<AdaptivePreSample> preSamples;

    [ReadOnly]
    public NativeArray<float> lengths;
    public int lengthSubdivision;
    
    [WriteOnly]
    public NativeArray<float> distanceSamples;

    public void Execute(int index)
    {
      AdaptivePreSample preSample = preSamples[index];
      float pureInterval = preSample.segmentTime * lengthSubdivision;
      // The 0.999 factor keeps t = 1 in the segment's last interval. With 10 subdivisions, t = 1
      // gives floor(9.99) = 9 with remainder 1, so the result reads lengths[seg*10 + 10] and does
      // not step past the segment's last interval.
      int approximateInterval = (int)math.floor(pureInterval * 0.999f);
      int realInterval = preSample.segmentIndex * lengthSubdivision + approximateInterval;
      // For t = 0.35 and 10 subdivisions: pure is 3.5, the interval is 3 and the remainder is 0.5,
      // so the result lies halfway between lengths[seg*10 + 3] and lengths[seg*10 + 4].
      float remainderT = pureInterval - approximateInterval;

      distanceSamples[index] = math.lerp(lengths[realInterval], lengths[realInterval + 1], remainderT);
    }
  }
}
