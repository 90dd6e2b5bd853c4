/*
 * Samples one distance along the curve into result: position always, the tangent when result has
 * two entries, and the second derivative when it has three. Here lenghts holds one length per
 * segment, summed until distance falls inside a segment.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace PeldaTo.Splines
{
	[BurstCompile]
	public struct IndividualSplineSampler : IJob
	{
		[ReadOnly] public NativeArray<SplineSegment> segments;
		[ReadOnly] public NativeArray<float> lenghts;
		public float distance;
		[WriteOnly] public NativeArray<float3> result;

		public void Execute()
		{
			var currentDist = 0f;
			var currentIndex = -1;
			for (var i = 0; i < lenghts.Length; i++)
			{
				currentDist += lenghts[i];
				if (distance < currentDist)
				{
					currentIndex = i;
					break;
				}
			}

			if (currentIndex == -1)
			{
				currentIndex = lenghts.Length - 1;
			}

			var segmentLenght = lenghts[currentIndex];
			// Time is the linear fraction of the segment's length: lengths 2 and 3 with distance 3
			// give segment 1 at time 1/3.
			var time = (segmentLenght - (currentDist - distance)) / segmentLenght;

			var segment = segments[currentIndex];

			SplineUtils.ComputePosition(segment.a, segment.b, segment.c, segment.d, time, out var point);
			result[0] = point;
			if (result.Length > 1)
			{
				SplineUtils.ComputeTangent(segment.b, segment.c, segment.d, time, out var tangent);
				result[1] = tangent;
			}
			if (result.Length > 2)
			{
				SplineUtils.ComputeCurvature(segment.c, segment.d, time, out var curvature);
				result[2] = curvature;
			}
		}
	}
}
