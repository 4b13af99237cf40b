// Stand-in for the Unity.Mathematics library: the vector and quaternion types the game uses, with
// their conversions to and from the engine's Vector2/3/4 and Quaternion, and the quaternion maths
// (Euler angles in radians, axis-angle, look rotation, product, turning a vector) the files call.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float2
    {
        public float x, y;

        public float2(float x, float y) { this.x = x; this.y = y; }

        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);
    }

    public struct float3
    {
        public float x, y, z;

        public static readonly float3 zero = new float3(0f, 0f, 0f);

        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
    }

    public struct float4
    {
        public float x, y, z, w;

        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static implicit operator float4(Vector4 v) => new float4(v.x, v.y, v.z, v.w);
        public static implicit operator Vector4(float4 v) => new Vector4(v.x, v.y, v.z, v.w);
    }

    public struct quaternion
    {
        public float4 value;

        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }

        public quaternion(float4 value) { this.value = value; }

        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

        /// <summary>Rotation by the angle (radians) about the axis.</summary>
        public static quaternion AxisAngle(float3 axis, float angle)
        {
            float len = (float)Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            if (len == 0f)
                return new quaternion(0f, 0f, 0f, 1f);
            float s = (float)Math.Sin(angle * 0.5f) / len;
            return new quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(angle * 0.5f));
        }

        /// <summary>Rotation from Euler angles in radians, applied about z first, then x, then y.</summary>
        public static quaternion Euler(float3 xyz, math.RotationOrder order = math.RotationOrder.ZXY)
        {
            return Euler(xyz.x, xyz.y, xyz.z, order);
        }

        public static quaternion Euler(float x, float y, float z, math.RotationOrder order = math.RotationOrder.ZXY)
        {
            return math.mul(AxisAngle(new float3(0f, 1f, 0f), y),
                math.mul(AxisAngle(new float3(1f, 0f, 0f), x), AxisAngle(new float3(0f, 0f, 1f), z)));
        }

        /// <summary>Rotation that turns +z to forward and +y as close to up as it can.</summary>
        public static quaternion LookRotation(float3 forward, float3 up)
        {
            Vector3 f = ((Vector3)forward).normalized;
            Vector3 r = Vector3.Cross(up, f).normalized;
            Vector3 u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            float x, y, z, w;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                w = 0.25f * s; x = (u.z - f.y) / s; y = (f.x - r.z) / s; z = (r.y - u.x) / s;
            }
            else if (r.x > u.y && r.x > f.z)
            {
                float s = (float)Math.Sqrt(1f + r.x - u.y - f.z) * 2f;
                w = (u.z - f.y) / s; x = 0.25f * s; y = (u.x + r.y) / s; z = (f.x + r.z) / s;
            }
            else if (u.y > f.z)
            {
                float s = (float)Math.Sqrt(1f + u.y - r.x - f.z) * 2f;
                w = (f.x - r.z) / s; x = (u.x + r.y) / s; y = 0.25f * s; z = (f.y + u.z) / s;
            }
            else
            {
                float s = (float)Math.Sqrt(1f + f.z - r.x - u.y) * 2f;
                w = (r.y - u.x) / s; x = (f.x + r.z) / s; y = (f.y + u.z) / s; z = 0.25f * s;
            }
            return new quaternion(x, y, z, w);
        }
    }

    public static class math
    {
        /// <summary>The order Euler rotations are applied in: ZXY turns about z, then x, then y.</summary>
        public enum RotationOrder
        {
            ZXY
        }

        public static float radians(float degrees) => degrees * ((float)Math.PI / 180f);

        public static float3 radians(float3 degrees) => new float3(radians(degrees.x), radians(degrees.y), radians(degrees.z));

        /// <summary>The rotation b followed by a.</summary>
        public static quaternion mul(quaternion a, quaternion b)
        {
            float4 p = a.value, q = b.value;
            return new quaternion(
                p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y,
                p.w * q.y - p.x * q.z + p.y * q.w + p.z * q.x,
                p.w * q.z + p.x * q.y - p.y * q.x + p.z * q.w,
                p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        }

        /// <summary>The vector v turned by the rotation q.</summary>
        public static float3 mul(quaternion q, float3 v)
        {
            float4 p = q.value;
            float tx = 2f * (p.y * v.z - p.z * v.y), ty = 2f * (p.z * v.x - p.x * v.z), tz = 2f * (p.x * v.y - p.y * v.x);
            return new float3(
                v.x + p.w * tx + p.y * tz - p.z * ty,
                v.y + p.w * ty + p.z * tx - p.x * tz,
                v.z + p.w * tz + p.x * ty - p.y * tx);
        }
    }
}
