/*
 * Samples positions along the part of the curve between distanceFrom and distanceTo and appends
 * them to preSamples. Each sample is tagged with its segment index and local time, and extra
 * points are added where the curve bends. Execute turns both distances into a segment and time,
 * then seeds every covered segment with its start and middle. AdaptiveSampling then recursively
 * splits each half, using thresholds that Execute computes first, and a final sort puts the
 * samples in curve order.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

using System;

namespace PeldaTo.Splines
{
	[BurstCompile]
	public struct AdaptiveIntervalSplinePreSampler : IJob
	{
		private struct PreSampleComparer : System.Collections.Generic.IComparer<AdaptivePreSample>
		{
			public int Compare(AdaptivePreSample a, AdaptivePreSample b)
			{
				// Segment index plus local time orders samples along the curve: segment 2 at time
				// 0.5 gives 2.5. Keys within 0.001 count as equal.
				var preSampleA = a.segmentIndex + a.segmentTime;
				var preSampleB = b.segmentIndex + b.segmentTime;
				if (math.abs(preSampleA - preSampleB) < 0.001f)
				{
					return 0;
				}

				if (preSampleA > preSampleB)
				{
					return 1;
				}

				return -1;
			}
		}
		[ReadOnly] public NativeArray<SplineSegment> segments;
		[ReadOnly] public NativeArray<float> lengths;
		public int lengthSubdivision;
		public float distanceFrom;
		public float distanceTo;
		public float minAngle;
		public float minDistance;
		public float maxDistance;
		public NativeList<AdaptivePreSample> preSamples;

		private float m_minCosA;
		private float m_minDistanceSq;
		private float m_maxDistanceSq;

		public void Execute()
		{
			m_minDistanceSq = minDistance * minDistance;
			m_maxDistanceSq = maxDistance * maxDistance;
			// A dot product of unit directions below this cosine means the path turns by more than
			// minAngle; 10 degrees gives about 0.985.
			m_minCosA = math.cos(math.radians(minAngle));

			SplineUtils.FindSegmentAndTime(lengths, lengthSubdivision, distanceFrom, segments.Length, out var minSegmentIndex, out var minT);
			SplineUtils.FindSegmentAndTime(lengths, lengthSubdivision, distanceTo, segments.Length, out var maxSegmentIndex, out var maxT);

			var lastSample = Sample(minSegmentIndex, minT);
			for (var iSegment = minSegmentIndex; iSegment <= maxSegmentIndex; iSegment++)
			{
				var beginTime = 0f;
				var endTime = 1f;

				// If first
				if (iSegment == minSegmentIndex)
				{
					beginTime = minT;
				}

				// If last
				if (iSegment == maxSegmentIndex)
				{
					endTime = maxT;
				}

				var middleTime = (beginTime + endTime) * 0.5f;
				// This is a quarter of the span. For times 0 to 1 the middle is 0.5, and the first
				// recursive probes fall at 0.25 and 0.75, each passing half its step to its
				// children.
				var timeStep = (endTime - beginTime) * 0.25f;
				var middleSample = Sample(iSegment, middleTime);
				var endSample = Sample(iSegment, endTime);
				// Add first and middle points
				preSamples.Add(new AdaptivePreSample(lastSample, iSegment, beginTime));
				preSamples.Add(new AdaptivePreSample(middleSample, iSegment, middleTime));

				AdaptiveSampling(lastSample, middleSample, middleTime - timeStep, timeStep * 0.5f, iSegment);
				AdaptiveSampling(middleSample, endSample, middleTime + timeStep, timeStep * 0.5f, iSegment);

				lastSample = endSample;
			}
			// Add last point
			preSamples.Add(new AdaptivePreSample(lastSample, maxSegmentIndex, maxT));

			// Recursion appends midpoints after the points around them, so sorting restores order
			// along the curve.
			preSamples.AsArray().Sort(new PreSampleComparer());
		}

		private void AdaptiveSampling(float3 begin, float3 end, float time, float nextTimeStep, int segmentIndex)
		{
			var distanceBetweenSq = math.distancesq(begin, end);
			// Recursion stops once the two ends are closer than minDistance. Otherwise the
			// midpoint is kept and split further when the ends are farther apart than maxDistance
			// or the turn at the midpoint exceeds minAngle.
			if (distanceBetweenSq < m_minDistanceSq)
			{
				return;
			}

			var middle = Sample(segmentIndex, time);
			if (distanceBetweenSq > m_maxDistanceSq || math.dot(math.normalize(begin - middle), math.normalize(middle - end)) < m_minCosA)
			{
				preSamples.Add(new AdaptivePreSample(middle, segmentIndex, time));
				AdaptiveSampling(begin, middle, time - nextTimeStep, nextTimeStep * 0.5f, segmentIndex);
				AdaptiveSampling(middle, end, time + nextTimeStep, nextTimeStep * 0.5f, segmentIndex);
			}
		}

		private float3 Sample(int segmentIndex, float t)
		{
			var segment = segments[segmentIndex];
			SplineUtils.ComputePosition(segment.a, segment.b, segment.c, segment.d, t, out float3 result);
			return result;
		}
	}
}
