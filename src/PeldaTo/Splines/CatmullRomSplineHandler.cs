/*
 * Builds spline segments with CatmullRomSplineProcessor and samples them at even arc-length steps.
 * Initialize fills persistent segment and per-segment length arrays and the total length. Sampling
 * does nothing while that length is zero, which it stays when Initialize returns early.
 */
using System;
using System.Collections.Generic;
using PeldaTo.Data;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace PeldaTo.Splines
{
  public class CatmullRomSplineHandler : IDisposable
  {
    private SplineData m_data;
    private NativeArray<SplineSegment> m_segments;
    private NativeArray<float> m_segmentLenghts;
    private float m_length;
    
    public unsafe void Initialize(SplineData data, float alpha, float tension)
    {
      // Null input, or fewer than two points, leaves nothing allocated and m_length at 0.
      if (data.points == null)
      {
        return;
      }

      if (data.points.Length < 2)
      {
        return;
      }

      int numSegments;
      if (data.loop)
      {
        numSegments = data.points.Length;
      }
      else
      {
        numSegments = data.points.Length - 1;
      }
      
      // Frees the arrays of an earlier call before making new ones.
      Dispose();
      m_segments = new NativeArray<SplineSegment>(numSegments, Allocator.Persistent);
      m_segmentLenghts = new NativeArray<float>(numSegments, Allocator.Persistent);
      // A one-element array carries the total length back from the job.
      NativeArray<float> length = new NativeArray<float>(1, Allocator.TempJob);

      CatmullRomSplineProcessor job = new CatmullRomSplineProcessor
      {
        points = UnsafeUtility.AddressOf(ref data.points[0]),
        loop = (byte) (data.loop ? 1 : 0),
        alpha = alpha,
        tension = tension,
        segments  = m_segments,
        segmentLenghts = m_segmentLenghts,
        length = length,
      };

      var handle = job.Schedule();
      handle.Complete();
      
      m_length = length[0];
      length.Dispose();
    }

    public void Sample(float step, NativeList<float3> sampleList)
    {
      if (m_length == 0.0f)
      {
        return;
      }

      var samples = new List<float3>();
      Sample(step, samples);
      foreach (var sample in samples)
      {
        sampleList.Add(sample);
      }
    }

    public void Sample(float step, List<float3> samples)
    {
      if (m_length == 0.0f)
      {
        return;
      }
      
      // Rounds the chunk count up, then shrinks step so all chunks are equal. Length 10 and step 3
      // give 4 chunks, 5 samples and a step of 2.5, at distances 0, 2.5, 5, 7.5 and 10.
      int numChunks = Mathf.CeilToInt(m_length / step);
      int numSamples = numChunks + 1;
      step = m_length / numChunks;
      
      float t = 0.0f;
      float previousLengthSum = 0.0f;
      int segmentIndex = 0;
      float segmentLength = m_segmentLenghts[segmentIndex];
      for (int i = 0; i < numSamples; ++i)
      {
        // Moves to the segment that contains t. The t < m_length check keeps the final sample from
        // moving past the last segment. With lengths [4, 6], t = 5 moves to segment 1 with
        // previousLengthSum 4.
        while (t > previousLengthSum + segmentLength && t < m_length)
        {
          segmentIndex++;
          previousLengthSum += segmentLength;
          segmentLength = m_segmentLenghts[segmentIndex];
        }
        // Distance inside the segment as a fraction of its length, used as the curve parameter. In
        // the example, (5 - 4) / 6 is about 0.167.
        float segmentT = ( t - previousLengthSum) / segmentLength;
        Sample(segmentIndex, segmentT, out float3 sample);
        samples.Add(sample);

        t += step;
      }
    }

    public void Sample(int segmentIndex, float t, out float3 position)
    {
      var segment = m_segments[segmentIndex];
      SplineUtils.ComputePosition(segment.a, segment.b, segment.c, segment.d, t, out position);
    }

    public void Dispose()
    {
      // Nothing is allocated when Initialize returned early.
      if (m_segments.IsCreated)
      {
        m_segments.Dispose();
        m_segmentLenghts.Dispose();
      }
    }
  }
}
