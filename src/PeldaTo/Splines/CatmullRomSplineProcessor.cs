/*
 * Builds one cubic segment per pair of neighbouring points, storing the coefficients a + bt + ct^2
 * + dt^3 and each segment's arc length, with the total length written to length[0]. Open curves
 * read segments.Length + 1 points and invent mirrored end points. Looping curves wrap indices
 * around segments.Length points.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;

namespace PeldaTo.Splines
{
	[BurstCompile]
	public struct CatmullRomSplineProcessor : IJob
	{
		[NativeDisableUnsafePtrRestriction] public unsafe void* points;
		public byte loop;
		public float alpha;
		public float tension;
		[WriteOnly] public NativeArray<SplineSegment> segments;
		[WriteOnly] public NativeArray<float> segmentLenghts;
		[WriteOnly] public NativeArray<float> length;

		public unsafe void Execute()
		{
			var totalLength = 0f;
			for (var i = 0; i < segments.Length; i++)
			{
				int i0, i1, i2, i3;
				if (loop > 0)
				{
					i0 = i == 0 ? segments.Length - 1 : i - 1;
					i1 = i;
					i2 = i == segments.Length - 1 ? 0 : i + 1;
					i3 = i2 == segments.Length - 1 ? 0 : i2 + 1;
				}
				else
				{
					i0 = i == 0 ? i : i - 1;
					i1 = i;
					i2 = i + 1;
					i3 = i2 == segments.Length ? i2 : i2 + 1;
				}

				var p0 = UnsafeUtility.ReadArrayElement<float3>(points, i0);
				    var p1 = UnsafeUtility.ReadArrayElement<float3>(points, i1);
				    var p2 = UnsafeUtility.ReadArrayElement<float3>(points, i2);
				    var p3 = UnsafeUtility.ReadArrayElement<float3>(points, i3);

				if (loop == 0)
				{
					if (i == 0)
					{
						// Reflects p2 through p1 so the first segment has a neighbour: p1 (0,0,0)
						// and p2 (1,0,0) give p0 (-1,0,0).
						p0 = 2f * p1 - p2;
					}

					if (i2 == segments.Length)
					{
						p3 = 2f * p2 - p1;
					}
				}

				// The point distances raised to alpha weight the end tangents: 0.5 gives the
				// centripetal form of the spline, 0 the uniform and 1 the chordal one.
				var dist01 = math.pow(math.distance(p0, p1), alpha);
				var dist12 = math.pow(math.distance(p1, p2), alpha);
				var dist23 = math.pow(math.distance(p2, p3), alpha);

				var m1 = (1f - tension) * (p2 - p1 + dist12 * ((p1 - p0) / dist01 - (p2 - p0) / (dist01 + dist12)));
				var m2 = (1f - tension) * (p2 - p1 + dist12 * ((p3 - p2) / dist23 - (p3 - p1) / (dist12 + dist23)));

				// Converts the ends p1, p2 and tangents m1, m2 into a + bt + ct^2 + dt^3, so the
				// segment runs from p1 at t 0 to p2 at t 1.
				var a = p1;
				var b = m1;
				var c = -3 * (p1 - p2) - m1 - m1 - m2;
				var d = 2 * (p1 - p2) + m1 + m2;

				SplineUtils.ComputeLength(b, c, d, 1, out float singleLength);

				totalLength += singleLength;

				segments[i] = new SplineSegment { a = a, b = b, c = c, d = d };
				segmentLenghts[i] = singleLength;
			}

			length[0] = totalLength;
		}
	}
}
