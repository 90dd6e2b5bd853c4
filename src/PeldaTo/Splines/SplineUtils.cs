/*
 * Shared math for cubic segments stored as a + bt + ct^2 + dt^3. It covers evaluation and
 * derivatives, arc length by five-point Gauss-Legendre quadrature, and closest points on straight
 * segments. It also holds an iterative nearest-point search on a cubic and the mapping from a
 * distance to a segment and local time in a cumulative length table.
 */
using Unity.Collections;
using Unity.Mathematics;


namespace PeldaTo.Splines
{
	public static class SplineUtils
	{
		#region LEGENDRE-GAUSS for arc-length computation

		/// <summary>
		/// Nodes and weights of five-point Gauss-Legendre quadrature on [-1, 1]; the weights sum to
		/// 2.
		/// </summary>
		const float s_legendreGaussCoefAbscissa0 = 0f;
		const float s_legendreGaussCoefAbscissa1 = -0.5384693f;
		const float s_legendreGaussCoefAbscissa2 = 0.5384693f;
		const float s_legendreGaussCoefAbscissa3 = -0.90617985f;
		const float s_legendreGaussCoefAbscissa4 = 0.90617985f;
		const float s_legendreGaussCoefWeight0 = 0.5688889f;
		const float s_legendreGaussCoefWeight1 = 0.47862867f;
		const float s_legendreGaussCoefWeight2 = 0.47862867f;
		const float s_legendreGaussCoefWeight3 = 0.23692688f;
		const float s_legendreGaussCoefWeight4 = 0.23692688f;

		public static void ComputeLength(float3 b, float3 c, float3 d, float t, out float length)
		{
			// Maps the nodes from [-1, 1] onto [0, t] and scales the weighted sum of tangent
			// lengths by t / 2. For t = 1 the samples fall near 0.047, 0.231, 0.5, 0.769 and
			// 0.953, and a tangent of constant length L yields L.
			var halfT = t * 0.5f;
			length = 0;
			// i = 0
			length += ComputeLength(b, c, d, halfT, s_legendreGaussCoefAbscissa0, s_legendreGaussCoefWeight0);
			// i = 1
			length += ComputeLength(b, c, d, halfT, s_legendreGaussCoefAbscissa1, s_legendreGaussCoefWeight1);
			// i = 2
			length += ComputeLength(b, c, d, halfT, s_legendreGaussCoefAbscissa2, s_legendreGaussCoefWeight2);
			// i = 3
			length += ComputeLength(b, c, d, halfT, s_legendreGaussCoefAbscissa3, s_legendreGaussCoefWeight3);
			// i = 4
			length += ComputeLength(b, c, d, halfT, s_legendreGaussCoefAbscissa4, s_legendreGaussCoefWeight4);
			length *= halfT;
		}

		private static float ComputeLength(float3 b, float3 c, float3 d, float halfT, float abscissa, float weight)
		{
			var t = halfT * (1 + abscissa);
			ComputeTangent(b, c, d, t, out var tangent);
			return math.length(tangent) * weight;
		}
		#endregion

		public static void ComputePosition(float3 a, float3 b, float3 c, float3 d, float t, out float3 result)
		{
			// Horner form of a + t(b + t(c + td)).
			result = math.mad(t, math.mad(t, math.mad(t, d, c), b), a);
		}

		/// <summary>
		/// Derivative of ComputePosition
		/// </summary>
		public static void ComputeTangent(float3 b, float3 c, float3 d, float t, out float3 result)
		{
			// Expands to b + 2ct + 3dt^2.
			result = math.mad(t, math.mad(2f, c, 3 * d * t), b);
		}

		/// <summary>
		/// Derivative of ComputeTangent
		/// </summary>
		public static void ComputeCurvature(float3 c, float3 d, float t, out float3 result)
		{
			// Expands to 2c + 6dt, the second derivative, which is not normalized.
			result = math.mad(c, 2f, 6 * d * t);
		}

		public static float3 ClosestPointOnLine(float3 a, float3 b, float3 p)
		{
			// Move aToB and aToP to origin
			var aToB = b - a;
			var aToP = p - a;

			// Projects p onto ab as dot / |ab|^2 and clamps to the ends. For a (0,0,0), b (2,0,0)
			// and p (1,1,0), the fraction is 0.5 and the point is (1,0,0).
			var mag = math.rcp(math.sqrt(math.lengthsq(aToB)));
			var dot = math.dot(aToP, aToB);
			if (dot > 0)
			{
				dot *= mag * mag;
				if (dot < 1)
					return a + aToB * dot;
				return b;
			}

			return a;
		}

		public static float2 ClosestPointOnLine(float2 a, float2 b, float2 p, out float t)
		{
			// Move aToB and aToP to origin
			var aToB = b - a;
			var aToP = p - a;

			var mag = math.rcp(math.sqrt(math.lengthsq(aToB)));
			// t holds the projection fraction when the returned point lies strictly between a and
			// b.
			t = math.dot(aToP, aToB);
			if (t > 0)
			{
				t = t * (mag * mag);
				if (t < 1)
				{
					return a + aToB * t;
				}

				return b;
			}

			return a;
		}

		public static float InaccurateFindNearestOnSegment(float3 targetPoint, float3 a, float3 b, float3 c, float3 d, float startT, out float3 foundPoint, out float3 delta, out float distanceSq)
		{
			const int iterations = 3;
			var t = startT;
			var deltaScale = 1f;
			var scaleModifier = 0.75f;

			ComputePosition(a, b, c, d, t, out foundPoint);
			for (var i = 0; i < iterations; i++)
			{
				ComputeTangent(b, c, d, t, out var tangent);
				delta = targetPoint - foundPoint;
				// This Newton-style step is the parameter change that moves along the tangent to
				// the target's projection onto it.
				var pt = math.dot(tangent, delta) / math.dot(tangent, tangent);
				// The step limit starts at 0.75, then becomes 0.75 times the previous step's size:
				// a step of 0.4 caps the next step at 0.3.
				deltaScale *= scaleModifier;
				pt = math.clamp(pt, -deltaScale, deltaScale);
				t += pt;
				t = math.clamp(t, 0f, 1f);

				deltaScale = pt > 0f ? pt : -pt; // Recalculate delta based on previous delta
				ComputePosition(a, b, c, d, t, out foundPoint);
			}

			delta = targetPoint - foundPoint;
			distanceSq = math.lengthsq(delta);
			return t;
		}

		public static float InaccurateFindNearestOnSegment(float3 targetPoint, float3 a, float3 b, float3 c, float3 d, out float3 foundPoint, out float3 delta, out float foundDistanceSq)
		{
			// Runs the search from both ends and the middle and keeps the result with the smallest
			// squared distance; ties go to the earlier start.
			var result0 = InaccurateFindNearestOnSegment(targetPoint, a, b, c, d, 0, out var foundPoint0, out var delta0, out var distanceSq0);
			var result1 = InaccurateFindNearestOnSegment(targetPoint, a, b, c, d, 0.5f, out var foundPoint1, out var delta1, out var distanceSq1);
			var result2 = InaccurateFindNearestOnSegment(targetPoint, a, b, c, d, 1, out var foundPoint2, out var delta2, out var distanceSq2);
			float result;
			if (distanceSq0 <= distanceSq1 && distanceSq0 <= distanceSq2)
			{
				foundDistanceSq = distanceSq0;
				result = result0;
				delta = delta0;
				foundPoint = foundPoint0;
			}
			else if (distanceSq1 <= distanceSq2)
			{
				foundDistanceSq = distanceSq1;
				result = result1;
				delta = delta1;
				foundPoint = foundPoint1;
			}
			else
			{
				foundDistanceSq = distanceSq2;
				result = result2;
				delta = delta2;
				foundPoint = foundPoint2;
			}

			return result;
		}

		#region Finding Segment

		public static void FindSegmentAndTime(NativeArray<float> lenghts, float lengthSubdivision, float distance, int segmentCount, out int segmentIndex, out float segmentTime)
		{
			// Scans the cumulative table for the first entry not below distance; prevDist holds
			// the entry before it.
			float currentDist = lenghts[0], prevDist = currentDist;
			int currentIndex = 1;
			for (; currentIndex < lenghts.Length; currentIndex++)
			{
				currentDist = lenghts[currentIndex];
				if (distance <= currentDist)
				{
					break;
				}

				prevDist = currentDist;
			}

			// Segment index
			segmentIndex = (int)((currentIndex - 1) / lengthSubdivision);
			segmentIndex = math.min(segmentCount - 1, segmentIndex);

			// Time inside segment
			var lengthForTime = (distance - prevDist) / (currentDist - prevDist);
			// Continuing that example with entries 0, 1, 2, ... and distance 5.5, the fraction is
			// 0.5 and the time is (5 % 4 + 0.5) / 4 = 0.375. Negative distances saturate to time
			// 0.
			segmentTime = ((currentIndex - 1) % lengthSubdivision + lengthForTime) * math.rcp(lengthSubdivision);

			segmentTime = math.saturate(segmentTime);
		}

		#endregion
	}
}
