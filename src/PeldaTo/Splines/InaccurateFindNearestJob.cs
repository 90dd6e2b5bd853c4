/*
 * Finds the point on the curve nearest to point in two passes and writes its segment, local time,
 * position and distance along the curve to result[0]. The first pass compares the target with each
 * segment's straight chord under a weighted distance. The second pass refines on that segment and
 * its two neighbours with SplineUtils.InaccurateFindNearestOnSegment. The found time is then
 * turned into a distance by interpolating the cumulative length table.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;


namespace PeldaTo.Splines
{
	[BurstCompile]
	public struct InaccurateFindNearestJob : IJob
	{
		public float3 point;
		public float2 searchScale;
		public byte loop;
		[ReadOnly] public NativeArray<SplineSegment> segments;
		[ReadOnly] public NativeArray<float> lengths;
		public int lengthSubdivision;

		[WriteOnly] public NativeArray<FineNearestResult> result;

		public void Execute()
		{
			var searchCenterIndex = 0;
			var searchDistanceASq = float.MaxValue;
			for (var i = 0; i < segments.Length; i++)
			{
				var segment = segments[i];
				var firstPoint = segment.a;
				SplineUtils.ComputePosition(segment.a, segment.b, segment.c, segment.d, 1, out var lastPoint);
				var closestPoint = SplineUtils.ClosestPointOnLine(firstPoint, lastPoint, point);
				var delta = closestPoint - point;
				// x and z both use searchScale.x and y uses searchScale.y, so a scale of (1, 0)
				// ignores height differences.
				var distance = delta.x * delta.x * searchScale.x + delta.y * delta.y * searchScale.y + delta.z * delta.z * searchScale.x;

				if (distance < searchDistanceASq)
				{
					searchDistanceASq = distance;
					searchCenterIndex = i;
				}
			}

			// Examine the closest segment and its two neighbours
			var foundPointIndex = 0;
			var foundSegmentTime = 0f;
			var foundDistanceASq = float.MaxValue;
			var foundSegmentPoint = float3.zero;
			for (var offset = -1; offset < 2; offset++)
			{
				var rawIndex = searchCenterIndex + offset;
				if (loop > 0)
				{
					while (rawIndex < 0) rawIndex = segments.Length + rawIndex;
					rawIndex %= segments.Length;
				}
				else
				{
					// Open curves clamp, so at either end a neighbour repeats the same segment.
					rawIndex = math.clamp(rawIndex, 0, segments.Length - 1);
				}

				var segment = segments[rawIndex];
				var foundTime = SplineUtils.InaccurateFindNearestOnSegment(point, segment.a, segment.b, segment.c, segment.d, out var foundSegmentPoint1, out var foundPointDelta1, out var foundDistanceASq1);
				if (foundDistanceASq1 < foundDistanceASq)
				{
					foundPointIndex = rawIndex;
					foundSegmentTime = foundTime;
					foundSegmentPoint = foundSegmentPoint1;
					foundDistanceASq = foundDistanceASq1;
				}
			}

			// With lengthSubdivision 4 and time 0.6, this selects table entry segment * 4 + 2 and
			// a blend of 0.4 toward the next entry. The min keeps the next index inside the table.
			var indexAsFloat = foundSegmentTime * lengthSubdivision;
			var indexAsInt = (int)math.floor(indexAsFloat);
			indexAsFloat -= indexAsInt;
			indexAsInt += foundPointIndex * lengthSubdivision;
			result[0] = new FineNearestResult { segmentIndex = foundPointIndex, segmentTime = foundSegmentTime, distance = math.lerp(lengths[indexAsInt], lengths[math.min(indexAsInt + 1, lengths.Length - 1)], indexAsFloat), position = foundSegmentPoint };
		}
	}
}
