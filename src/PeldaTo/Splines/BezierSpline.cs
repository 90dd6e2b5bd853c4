/*
 * Builds and samples a spline from SplineData. BezierSplineHandler.Setup runs a job that fills
 * persistent segment and arc-length tables. Every sampling and search method reads those tables
 * through jobs and returns early while the handler is not initialized. Some overloads complete
 * their jobs before returning, but the batch overloads and FindNearest only schedule them, so the
 * caller must complete the returned handle before reading results.
 */
using System;
using PeldaTo.Data;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace PeldaTo.Splines
{
    public class CurveSample
    {
        /// <summary>
        /// Rotating world up (0, 1, 0) by angle 0 about Z leaves it unchanged. Right is then
        /// rebuilt from up and forward, so a vertical tangent makes that cross product zero and
        /// leaves the frame undefined.
        /// </summary>
        public static quaternion GetRotation(float3 tangentSample)
        {
            var forward = math.normalize(tangentSample);
            var up = new float3(0f, 1f, 0f);
            up = math.mul(quaternion.AxisAngle(new float3(0f, 0f, 1f), 0.0f), up);
            var right = math.normalize(math.cross(up, forward));
            up = math.cross(forward, right);

            return quaternion.LookRotation(forward, up);
        }
    }
  
  public class BezierSplineHandler : IDisposable
  {
    /// <summary>
    /// Set after Setup's job has run and cleared by Dispose. Every sampling method checks it first.
    /// </summary>
    private bool m_isInitialized;
    private float m_length;
    private int m_segmentCount;
    
    private NativeList<SplineSegment> m_segments;
    /// <summary>
    /// Arc-length table with m_lengthSubdivision entries per segment plus one. The last entry is
    /// the total length.
    /// </summary>
    private NativeList<float> m_lengths;
    
    private int m_lengthSubdivision = 10;
    
    private bool m_loop;
    
    #region Properties

    public float length
    {
      get { return m_length; }
    }

    #endregion
    
    public unsafe void Setup(SplineData data)
    {
      // Fewer than two points cannot form a segment, so any earlier tables are freed.
      if (data.points == null || data.points.Length < 2)
      {
        Dispose();
        return;
      }

      // Reuses the lists from an earlier Setup instead of allocating new ones.
      if (!m_isInitialized)
      {
        m_segments = new NativeList<SplineSegment>(Allocator.Persistent);
        m_lengths = new NativeList<float>(Allocator.Persistent);
      }
      else
      {
        m_segments.Clear();
        m_lengths.Clear();
      }

      m_loop = data.loop;
      // An open spline has one segment fewer than its points. For example, 4 points give 3
      // segments and 31 length entries, or 4 segments and 41 entries when looped.
      m_segmentCount = data.points.Length;
      if (!m_loop)
      {
        m_segmentCount--;
      }

      m_segments.ResizeUninitialized(m_segmentCount);
      m_lengths.ResizeUninitialized(m_segmentCount * m_lengthSubdivision + 1);
      
      // inPoints and outPoints are also indexed at 0, so they must be non-empty.
      ComputeBezierSplineJob job = new ComputeBezierSplineJob
      {
        points = UnsafeUtility.AddressOf(ref data.points[0]),
        inPoints = UnsafeUtility.AddressOf(ref data.inPoints[0]),
        outPoints = UnsafeUtility.AddressOf(ref data.outPoints[0]),
        loop = (byte) (data.loop ? 1 : 0),
        segments = m_segments,
        lenghts = m_lengths,
        lengthSubdivision = m_lengthSubdivision
      };

      var handle = job.Schedule();
      // Completed at once because the total length is read from the table next.
      handle.Complete();
      
      m_length = m_lengths[m_segmentCount * m_lengthSubdivision];
      
      m_isInitialized = true;

      // A NaN or near-zero length frees the tables, so every later call returns early.
      if (float.IsNaN(m_length) || m_length <= 0.00001f)
      {
        Dispose();
        return;
      }
    }

    public void Dispose()
    {
      // Only the first call after Setup frees anything. Later calls only reset the flag.
      if (m_isInitialized)
      {
        m_segments.Dispose();
        m_lengths.Dispose();
      }
      m_isInitialized = false;
    }

    /// <summary>
    /// Waits for the job. sampleList ends up sorted by w, the segment index plus the parameter.
    /// </summary>
    public void Sample(float minDistance, float maxDistance, float minAngle, NativeList<float4> sampleList)
    {
      if (!m_isInitialized)
      {
        return;
      }
      AdaptiveSplineSampler job = new AdaptiveSplineSampler
      {
        segments = m_segments,
        minDistance = minDistance,
        maxDistance = maxDistance,
        minAngle = minAngle,
        samples = sampleList,
      };

      var handle = job.Schedule();
      handle.Complete();
    }
    
    public JobHandle Sample(float minDistance, float maxDistance, float minAngle, float distanceFrom, float distanceTo, NativeList<SplineSample> samples, JobHandle inputDeps = default)
    {
      if (!m_isInitialized)
      {
        return inputDeps;
      }
      
      // Filled by the pre-sampler. The later jobs see its final length through deferred arrays.
      NativeList<AdaptivePreSample> preSamples = new NativeList<AdaptivePreSample>(Allocator.TempJob);

      var job = new AdaptiveIntervalSplinePreSampler
      {
        segments = m_segments,
        lengths = m_lengths,
        lengthSubdivision = m_lengthSubdivision,
        distanceFrom = distanceFrom,
        distanceTo = distanceTo,
        minDistance = minDistance,
        maxDistance = maxDistance,
        minAngle = minAngle,
        preSamples = preSamples
      };

      inputDeps = job.Schedule(inputDeps);

      // Must run after the pre-sampler and before the sampler, so that samples is sized before any
      // index is written.
      var clearJob = new ClearAndResizeListByPreSamplesJob<SplineSample>
      {
        preSamples = preSamples.AsDeferredJobArray(),
        samples = samples
      };
      
      inputDeps = clearJob.Schedule(inputDeps);

      var sampleJob = new AdaptiveIntervalSplineSampler
      {
        preSamples = preSamples.AsDeferredJobArray(),
        segments = m_segments,
        samples = samples.AsDeferredJobArray(),
      };
      inputDeps = sampleJob.Schedule(preSamples, 64, inputDeps);

      // Completed here because preSamples is disposed next, so the returned handle has already
      // finished.
      inputDeps.Complete();

      preSamples.Dispose();
      
      return inputDeps;
    }
    
    public void Sample(float distance, out float3 position)
    {
      if (!m_isInitialized)
      {
        position = float3.zero;
        return;
      }
      
      // A one-element array carries the position back from the job.
      var result = new NativeArray<float3>(1, Allocator.TempJob);
      // The job reads one length per segment, taken here from the cumulative table.
      var segmentLengths = new NativeArray<float>(m_segmentCount, Allocator.TempJob);
      for (var i = 0; i < m_segmentCount; i++)
      {
        segmentLengths[i] = m_lengths[(i + 1) * m_lengthSubdivision] - m_lengths[i * m_lengthSubdivision];
      }
      {
        IndividualSplineSampler job = new IndividualSplineSampler 
        {
          segments = m_segments,
          lenghts = segmentLengths,
          distance = distance,
          result = result,
        };

        var handle = job.Schedule();
        handle.Complete();

        position = result[0];
      }

      result.Dispose();
      segmentLengths.Dispose();
    }

    public JobHandle Sample(NativeArray<float> distances, NativeArray<float3> positionSamples, NativeArray<float3> tangentSamples, NativeArray<float3> normalSamples, JobHandle inputDeps = default)
    {
      if (!m_isInitialized)
      {
        return inputDeps;
      }
      
      BatchSplineSamplerPTN job = new BatchSplineSamplerPTN
      {
        distances = distances,
        segments = m_segments,
        lenghts = m_lengths,
        lengthSubdivision = m_lengthSubdivision,
        positionSamples = positionSamples,
        tangentSamples = tangentSamples,
        normalSamples = normalSamples,
      };

      // Scheduled over distances.Length in batches of 64 and not completed. The output arrays must
      // stay alive until the caller completes the handle.
      return job.Schedule(distances.Length, 64, inputDeps);
    }
    
    public JobHandle Sample(NativeArray<float> distances, NativeArray<float3> positionSamples, NativeArray<float3> tangentSamples, JobHandle inputDeps = default)
    {
      if (!m_isInitialized)
      {
        return inputDeps;
      }
      
      BatchSplineSamplerPT job = new BatchSplineSamplerPT
      {
        distances = distances,
        segments = m_segments,
        lenghts = m_lengths,
        lengthSubdivision = m_lengthSubdivision,
        positionSamples = positionSamples,
        tangentSamples = tangentSamples,
      };

      return job.Schedule(distances.Length, 64, inputDeps);
    }
    
    public JobHandle Sample(NativeArray<float> distances, NativeArray<float3> positionSamples, JobHandle inputDeps = default)
    {
      if (!m_isInitialized)
      {
        return inputDeps;
      }
      
      BatchSplineSamplerP job = new BatchSplineSamplerP
      {
        distances = distances,
        segments = m_segments,
        lenghts = m_lengths,
        lengthSubdivision = m_lengthSubdivision,
        positionSamples = positionSamples
      };

      return job.Schedule(distances.Length, 64, inputDeps);
    }

    public JobHandle FindNearest(float3 position, NativeArray<FineNearestResult> result, JobHandle inputDeps = default)
    {
      if (!m_isInitialized)
      {
        return inputDeps;
      }

      // The result holds valid data only after the returned handle completes.
      InaccurateFindNearestJob job = new InaccurateFindNearestJob
      {
        point = position,
        searchScale = new float2(1f, 1f),
        loop = (byte) (m_loop ? 1 : 0),
        segments = m_segments,
        lengths = m_lengths,
        lengthSubdivision = m_lengthSubdivision,
        result = result,
      };

      return job.Schedule(inputDeps);
    }
  }
}
