// Stand-in for the Unity engine, not Unity itself: vectors, rotations and colours, with the real arithmetic.
using System;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);

    public float magnitude => (float)Math.Sqrt(Dot(this, this));

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
    {
        Vector3 toTarget = target - current;
        float distance = toTarget.magnitude;
        // When current equals target and maxDistanceDelta is negative, this stub divides 0 by 0
        // and returns NaN components, unlike Unity, which returns target whenever the distance is
        // zero.
        return distance <= maxDistanceDelta ? target : current + toTarget * (maxDistanceDelta / distance);
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    // Equal within a small tolerance, as in Unity.
    public static bool operator ==(Vector3 a, Vector3 b) => Distance(a, b) < 1e-5f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion
{
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    // Unity's order: Z, then X, then Y.
    public static Quaternion Euler(float x, float y, float z) => Axis(new Vector3(0, 1, 0), y) * Axis(new Vector3(1, 0, 0), x) * Axis(Vector3.forward, z);
    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

    static Quaternion Axis(Vector3 axis, float degrees)
    {
        float half = degrees * (float)Math.PI / 360;
        Vector3 v = axis * (float)Math.Sin(half);
        return new Quaternion(v.x, v.y, v.z, (float)Math.Cos(half));
    }

    static float Degrees(double radians) => (float)(radians * 180 / Math.PI);

    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
        // Pitch and yaw turn +z onto forward, then the roll about it brings +y nearest to upwards.
        float pitch = Degrees(Math.Atan2(-forward.y, Math.Sqrt(forward.x * forward.x + forward.z * forward.z)));
        float yaw = Degrees(Math.Atan2(forward.x, forward.z));
        Quaternion turn = Euler(pitch, yaw, 0);
        return Euler(pitch, yaw, Degrees(Math.Atan2(-Vector3.Dot(upwards, turn * new Vector3(1, 0, 0)), Vector3.Dot(upwards, turn * Vector3.up))));
    }

    // The angles that Euler takes back to this rotation, each in [0, 360).
    public Vector3 eulerAngles
    {
        get
        {
            double sinX = 2.0 * (w * x - y * z), m10 = 2.0 * (x * y + w * z), m11 = 1 - 2.0 * (x * x + z * z);
            // At X = +-90 the Y and Z turns share one axis: Z is taken as 0.
            bool locked = Math.Abs(sinX) > 0.9999;
            double yaw = locked ? Math.Atan2(2.0 * (w * y - x * z), 1 - 2.0 * (y * y + z * z)) : Math.Atan2(2.0 * (x * z + w * y), 1 - 2.0 * (x * x + y * y));
            return new Vector3(Wrap(Math.Atan2(sinX, Math.Sqrt(m10 * m10 + m11 * m11))), Wrap(yaw), Wrap(locked ? 0 : Math.Atan2(m10, m11)));
        }
    }

    static float Wrap(double radians) => (Degrees(radians) % 360 + 360) % 360;

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        Vector3 u = new Vector3(q.x, q.y, q.z);
        Vector3 t = Vector3.Cross(u, v) * 2;
        return v + t * q.w + Vector3.Cross(u, t);
    }
}

public struct Color
{
    public float r, g, b, a;

    public static Color green => new Color { g = 1, a = 1 };
}
