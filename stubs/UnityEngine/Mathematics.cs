// Stands in for the engine: the Unity.Mathematics vector types and functions that the scripts call,
// computing for real.
using System;

namespace Unity.Mathematics
{
    public struct float2
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public static readonly float2 zero = default;
        public static implicit operator float2(float v) => new float2(v, v);
        public static implicit operator float2(int2 v) => new float2(v.x, v.y);
        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
        public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);
        public override string ToString() => $"float2({x}f, {y}f)";
    }

    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static readonly float3 zero = default;
        public float2 xy { get => new float2(x, y); set { x = value.x; y = value.y; } }
        public static implicit operator float3(float v) => new float3(v, v, v);
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }

    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w) { }
        public override string ToString() => $"float4({x}f, {y}f, {z}f, {w}f)";
    }

    public struct int2
    {
        public int x, y;
        public int2(int x, int y) { this.x = x; this.y = y; }
        public static explicit operator int2(float2 v) => new int2((int)v.x, (int)v.y);
        public static int2 operator -(int2 a, int2 b) => new int2(a.x - b.x, a.y - b.y);
        public static int2 operator -(int2 a, int b) => new int2(a.x - b, a.y - b);
        public static int2 operator >>(int2 a, int n) => new int2(a.x >> n, a.y >> n);
        public static bool2 operator <(int2 a, int b) => new bool2(a.x < b, a.y < b);
        public static bool2 operator >(int2 a, int b) => new bool2(a.x > b, a.y > b);
        public override string ToString() => $"int2({x}, {y})";
    }

    public struct uint2
    {
        public uint x, y;
        public uint2(uint x, uint y) { this.x = x; this.y = y; }
        public static explicit operator uint2(int2 v) => new uint2((uint)v.x, (uint)v.y);
    }

    public struct uint4
    {
        public uint x, y, z, w;
        public uint4(uint x, uint y, uint2 zw) { this.x = x; this.y = y; z = zw.x; w = zw.y; }
    }

    public struct bool2
    {
        public bool x, y;
        public bool2(bool x, bool y) { this.x = x; this.y = y; }
    }

    public struct quaternion
    {
        public float4 value;
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }

        public static quaternion AxisAngle(float3 axis, float angle)
        {
            var s = MathF.Sin(0.5f * angle);
            return new quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(0.5f * angle));
        }

        /// <summary>Rotation whose columns are right = up x forward, the re-orthogonalised up, and forward.</summary>
        public static quaternion LookRotation(float3 forward, float3 up)
        {
            var right = math.normalize(math.cross(up, forward));
            up = math.cross(forward, right);
            var q = math.FromBasis(right, up, forward);
            return new quaternion(q.x, q.y, q.z, q.w);
        }
    }

    public static class math
    {
        public static float abs(float v) => MathF.Abs(v);
        /// <summary>
        /// Math.Abs throws OverflowException for int.MinValue, whereas Unity.Mathematics computes
        /// max(-x, x) and returns int.MinValue unchanged.
        /// </summary>
        public static int2 abs(int2 v) => new int2(Math.Abs(v.x), Math.Abs(v.y));
        public static bool any(bool2 v) => v.x || v.y;
        public static float2 ceil(float2 v) => new float2(MathF.Ceiling(v.x), MathF.Ceiling(v.y));
        public static float floor(float v) => MathF.Floor(v);
        public static float2 round(float2 v) => new float2(MathF.Round(v.x), MathF.Round(v.y));
        public static float2 log2(float2 v) => new float2(MathF.Log2(v.x), MathF.Log2(v.y));
        public static int min(int a, int b) => Math.Min(a, b);
        /// <summary>
        /// MathF.Min returns NaN if either argument is NaN, whereas Unity.Mathematics returns the
        /// other argument when only one of them is NaN.
        /// </summary>
        public static float min(float a, float b) => MathF.Min(a, b);
        public static int max(int a, int b) => Math.Max(a, b);
        /// <summary>
        /// MathF.Max returns NaN if either argument is NaN, whereas Unity.Mathematics returns the
        /// other argument when only one of them is NaN.
        /// </summary>
        public static float max(float a, float b) => MathF.Max(a, b);
        public static int2 max(int2 a, int2 b) => new int2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        public static int clamp(int v, int lo, int hi) => Math.Max(lo, Math.Min(hi, v));
        /// <summary>
        /// A NaN value gives NaN here, and so in saturate, whereas Unity.Mathematics, whose min and
        /// max pass over a NaN argument, returns hi when lo is below hi, so its saturate(NaN) gives
        /// 1.
        /// </summary>
        public static float clamp(float v, float lo, float hi) => MathF.Max(lo, MathF.Min(hi, v));
        public static float saturate(float v) => clamp(v, 0f, 1f);
        public static float lerp(float a, float b, float t) => a + (b - a) * t;
        public static float sqrt(float v) => MathF.Sqrt(v);
        public static float pow(float x, float y) => MathF.Pow(x, y);
        public static float rcp(float v) => 1f / v;
        public static float cos(float v) => MathF.Cos(v);
        public static float tan(float v) => MathF.Tan(v);
        public static float radians(float degrees) => degrees * (MathF.PI / 180f);
        public static float3 mad(float3 a, float3 b, float3 c) => a * b + c;
        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float lengthsq(float2 v) => dot(v, v);
        public static float lengthsq(float3 v) => dot(v, v);
        public static float length(float2 v) => MathF.Sqrt(dot(v, v));
        public static float length(float3 v) => MathF.Sqrt(dot(v, v));
        public static float distance(float3 a, float3 b) => length(b - a);
        public static float distancesq(float3 a, float3 b) => lengthsq(b - a);
        public static float3 normalize(float3 v) => v / length(v);
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static float3 mul(quaternion q, float3 v)
        {
            var u = new float3(q.value.x, q.value.y, q.value.z);
            var t = 2f * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }

        /// <summary>Quaternion (x, y, z, w) of the rotation matrix with the given unit columns.</summary>
        internal static float4 FromBasis(float3 right, float3 up, float3 forward)
        {
            float m00 = right.x, m11 = up.y, m22 = forward.z, trace = m00 + m11 + m22;
            if (trace > 0f)
            {
                var s = MathF.Sqrt(trace + 1f) * 2f;
                return new float4((up.z - forward.y) / s, (forward.x - right.z) / s, (right.y - up.x) / s, 0.25f * s);
            }
            if (m00 > m11 && m00 > m22)
            {
                var s = MathF.Sqrt(1f + m00 - m11 - m22) * 2f;
                return new float4(0.25f * s, (up.x + right.y) / s, (forward.x + right.z) / s, (up.z - forward.y) / s);
            }
            if (m11 > m22)
            {
                var s = MathF.Sqrt(1f + m11 - m00 - m22) * 2f;
                return new float4((up.x + right.y) / s, 0.25f * s, (forward.y + up.z) / s, (forward.x - right.z) / s);
            }
            var s2 = MathF.Sqrt(1f + m22 - m00 - m11) * 2f;
            return new float4((forward.x + right.z) / s2, (forward.y + up.z) / s2, 0.25f * s2, (right.y - up.x) / s2);
        }
    }
}
