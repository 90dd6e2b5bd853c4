/*
 * Three parallel jobs turn each entry of distances into curve samples written at the same index:
 * position, tangent and second derivative, or a subset of these. Each index finds its segment and
 * local time with SplineUtils.FindSegmentAndTime, then evaluates that segment's cubic, so
 * distances and every output array need the same length.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace PeldaTo.Splines
{
	[BurstCompile]
	public struct BatchSplineSamplerPTN : IJobParallelFor
	{
		[ReadOnly] public NativeArray<float> distances;
		[ReadOnly] public NativeArray<SplineSegment> segments;
		/// <summary>
		/// Cumulative length table with lengthSubdivision entries per segment plus a final total,
		/// in the layout SplineUtils.FindSegmentAndTime reads.
		/// </summary>
		[ReadOnly] public NativeArray<float> lenghts;
		public int lengthSubdivision;
		[WriteOnly] public NativeArray<float3> positionSamples;
		[WriteOnly] public NativeArray<float3> tangentSamples;
		[WriteOnly] public NativeArray<float3> normalSamples;

		public void Execute(int index)
		{
			var distance = distances[index];
			SplineUtils.FindSegmentAndTime(lenghts, lengthSubdivision, distance, segments.Length, out var segmentIndex, out var segmentTime);
			var segment = segments[segmentIndex];
			SplineUtils.ComputePosition(segment.a, segment.b, segment.c, segment.d, segmentTime, out var position);
			positionSamples[index] = position;
			SplineUtils.ComputeTangent(segment.b, segment.c, segment.d, segmentTime, out var tangent);
			tangentSamples[index] = tangent;
			// The normal output holds the second derivative 2c + 6dt, which is not normalized.
			SplineUtils.ComputeCurvature(segment.c, segment.d, segmentTime, out var normal);
			normalSamples[index] = normal;
		}
	}

	/// <summary>
	/// Same lookup as above, without the second derivative.
	/// </summary>
	[BurstCompile]
	public struct BatchSplineSamplerPT : IJobParallelFor
	{
		[ReadOnly] public NativeArray<float> distances;
		[ReadOnly] public NativeArray<SplineSegment> segments;
		[ReadOnly] public NativeArray<float> lenghts;
		public int lengthSubdivision;
		[WriteOnly] public NativeArray<float3> positionSamples;
		[WriteOnly] public NativeArray<float3> tangentSamples;

		public void Execute(int index)
		{
			var distance = distances[index];
			SplineUtils.FindSegmentAndTime(lenghts, lengthSubdivision, distance, segments.Length, out var segmentIndex, out var segmentTime);
			var segment = segments[segmentIndex];
			SplineUtils.ComputePosition(segment.a, segment.b, segment.c, segment.d, segmentTime, out var position);
			positionSamples[index] = position;
			SplineUtils.ComputeTangent(segment.b, segment.c, segment.d, segmentTime, out var tangent);
			tangentSamples[index] = tangent;
		}
	}

	/// <summary>
	/// Same lookup, writing the position only.
	/// </summary>
	[BurstCompile]
	public struct BatchSplineSamplerP : IJobParallelFor
	{
		[ReadOnly] public NativeArray<float> distances;
		[ReadOnly] public NativeArray<SplineSegment> segments;
		[ReadOnly] public NativeArray<float> lenghts;
		public int lengthSubdivision;
		[WriteOnly] public NativeArray<float3> positionSamples;

		public void Execute(int index)
		{
			var distance = distances[index];
			SplineUtils.FindSegmentAndTime(lenghts, lengthSubdivision, distance, segments.Length, out var segmentIndex, out var segmentTime);
			var segment = segments[segmentIndex];
			SplineUtils.ComputePosition(segment.a, segment.b, segment.c, segment.d, segmentTime, out var position);
			positionSamples[index] = position;
		}
	}
}
