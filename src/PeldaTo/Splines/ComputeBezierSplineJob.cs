/*
 * Converts cubic Bezier anchors and handles into the coefficients a + bt + ct^2 + dt^3. It also
 * fills lenghts with a cumulative table: lengthSubdivision entries per segment, each the arc
 * length from the curve start, followed by one final total. Each segment reads its start anchor
 * and out handle plus the next anchor and its in handle, so lenghts needs segments.Length *
 * lengthSubdivision + 1 entries.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;

namespace PeldaTo.Splines
{
	[BurstCompile]
	public struct ComputeBezierSplineJob : IJob
	{
		[NativeDisableUnsafePtrRestriction] public unsafe void* points;
		[NativeDisableUnsafePtrRestriction] public unsafe void* inPoints;
		[NativeDisableUnsafePtrRestriction] public unsafe void* outPoints;
		public byte loop;
		public int lengthSubdivision;
		[WriteOnly] public NativeArray<SplineSegment> segments;
		[WriteOnly] public NativeArray<float> lenghts;

		private int GetIndex(int index)
		{
			// Looping curves wrap, so with 4 segments index 4 becomes 0 and -1 becomes 3. Open
			// curves clamp to segments.Length, so points needs one more entry than there are
			// segments.
			if (loop > 0)
			{
				index %= segments.Length;
				if (index < 0)
				{
					index += segments.Length;
				}
			}
			else
			{
				index = math.clamp(index, 0, segments.Length);
			}

			return index;
		}

		public unsafe void Execute()
		{
			var segmentLenght = 0f;
			var totalLenght = 0f;
			for (var i = 0; i < segments.Length; i++)
			{
				var iA = GetIndex(i);
				var iB = GetIndex(i + 1);

				var a = UnsafeUtility.ReadArrayElement<float3>(points, iA);
				// Expands the Bezier form with control points anchor iA, out handle iA, in handle
				// iB and anchor iB into power-basis coefficients.
				var b = 3 * UnsafeUtility.ReadArrayElement<float3>(outPoints, iA) - 3 * UnsafeUtility.ReadArrayElement<float3>(points, iA);
				var c = 3 * UnsafeUtility.ReadArrayElement<float3>(inPoints, iB) - 6 * UnsafeUtility.ReadArrayElement<float3>(outPoints, iA) + 3 * UnsafeUtility.ReadArrayElement<float3>(points, iA);
				var d = UnsafeUtility.ReadArrayElement<float3>(points, iB) - 3 * UnsafeUtility.ReadArrayElement<float3>(inPoints, iB) + 3 * UnsafeUtility.ReadArrayElement<float3>(outPoints, iA) - UnsafeUtility.ReadArrayElement<float3>(points, iA);

				for (var j = 0; j < lengthSubdivision; j++)
				{
					// With lengthSubdivision 4 the entries sit at times 0, 0.25, 0.5 and 0.75. The
					// first equals the total length before this segment.
					var t = (float)j / lengthSubdivision;
					SplineUtils.ComputeLength(b, c, d, t, out segmentLenght);
					lenghts[i * lengthSubdivision + j] = totalLenght + segmentLenght;
				}

				SplineUtils.ComputeLength(b, c, d, 1, out segmentLenght);
				totalLenght += segmentLenght;
				segments[i] = new SplineSegment { a = a, b = b, c = c, d = d };
			}

			// Added to have a final clamping value
			lenghts[segments.Length * lengthSubdivision] = totalLenght;
		}
	}
}
