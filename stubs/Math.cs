// Stand-in for Unity's maths types (UnityEngine.Vector3, Vector2, Color, Mathf, Ray), not the
// engine's own: plain structs with the members the plug-in and the host stand-in use. Rotations
// are kept as System.Numerics quaternions; Euler angles follow Unity's order (z, then x, then y).
using System;
using System.Globalization;
using Q = System.Numerics.Quaternion;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 forward => new(0, 0, 1);
        public static Vector3 up => new(0, 1, 0);

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return a + (b - a) * t;
        }

        internal System.Numerics.Vector3 N => new(x, y, z);
        internal static Vector3 From(System.Numerics.Vector3 v) => new(v.X, v.Y, v.Z);

        // Unity's order: z first, then x, then y (all in degrees).
        internal static Q ToRotation(Vector3 euler) =>
            Q.CreateFromYawPitchRoll(euler.y * Mathf.Deg2Rad, euler.x * Mathf.Deg2Rad, euler.z * Mathf.Deg2Rad);

        internal static Vector3 ToEuler(Q q)
        {
            var f = System.Numerics.Vector3.Transform(System.Numerics.Vector3.UnitZ, q);
            var r = System.Numerics.Vector3.Transform(System.Numerics.Vector3.UnitX, q);
            var u = System.Numerics.Vector3.Transform(System.Numerics.Vector3.UnitY, q);
            float ex = MathF.Asin(Math.Clamp(-f.Y, -1f, 1f));
            float ey = MathF.Atan2(f.X, f.Z);
            float ez = MathF.Atan2(r.Y, u.Y);
            return new Vector3(Degrees(ex), Degrees(ey), Degrees(ez));
        }

        private static float Degrees(float rad)
        {
            float d = rad * Mathf.Rad2Deg % 360f;
            return d < 0 ? d + 360f : d;
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color blue => new(0, 0, 1, 1);
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;
        public static float Min(float a, float b) => Math.Min(a, b);
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }
}
