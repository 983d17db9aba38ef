using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared helpers: wrap-around and soft clamping, masks, member-wise vector maths, shuffles and
/// a few scene and debug utilities.
/// </summary>
public static class Utils
{
    public delegate void OnSomethingDelegate();

    /// <summary>
    /// Modulo that is never negative: Mod(-1, 8) is 7.
    /// </summary>
    public static int Mod(int a, int n)
    {
        int r = a % n;
        return r < 0 ? r + n : r;
    }

    public static int Clamp(int value, int min, int max)
    {
        return value < min ? min : (value > max ? max : value);
    }

    public static float Clamp(float value, float min, float max)
    {
        return value < min ? min : (value > max ? max : value);
    }

    /// <summary>
    /// Lerps by the size of t and gives the result the sign of t: SignedLerp(0, 30, -0.5) is -15.
    /// </summary>
    public static float SignedLerp(float from, float to, float t)
    {
        return Mathf.Sign(t) * Mathf.Lerp(from, to, Mathf.Abs(t));
    }

    /// <summary>
    /// Moves from current toward target, freely until within softness of the bound it moves
    /// toward; past that point the distance left to the bound shrinks exponentially with the rest
    /// of the move, so the bound is approached but never passed. A value already outside the
    /// bounds can only move back in.
    /// </summary>
    public static float SoftClamp(float current, float target, Vector2 bounds, float softness = 0.5f)
    {
        float dir = target >= current ? 1f : -1f;
        float bound = dir > 0f ? bounds.y : bounds.x;
        if ((current - bound) * dir >= 0f)
        {
            return current;
        }
        float zoneStart = bound - dir * softness;
        if ((target - zoneStart) * dir <= 0f || softness <= 0f)
        {
            return (target - bound) * dir > 0f ? bound : target;
        }
        float start = (current - zoneStart) * dir > 0f ? current : zoneStart;
        float room = Mathf.Abs(bound - start);
        float rest = Mathf.Abs(target - start);
        return bound - dir * room * Mathf.Exp(-rest / softness);
    }

    /// <summary>
    /// Identity up to limit - softness; beyond it the value approaches limit without reaching it,
    /// with a continuous slope.
    /// </summary>
    public static float SoftClampPositional(float value, float limit, float softness)
    {
        float knee = limit - softness;
        if (value <= knee || softness <= 0f)
        {
            return Mathf.Min(value, limit);
        }
        return limit - softness * Mathf.Exp(-(value - knee) / softness);
    }

    public static float RandomSign()
    {
        return UnityEngine.Random.value < 0.5f ? -1f : 1f;
    }

    /// <summary>
    /// A random value between range.x and range.y.
    /// </summary>
    public static float Random(this Vector2 range)
    {
        return UnityEngine.Random.Range(range.x, range.y);
    }

    public static int EnumToMask(int value)
    {
        return 1 << value;
    }

    public static int EnumToMask(Enum value)
    {
        return 1 << Convert.ToInt32(value);
    }

    public static bool IsLayerInMask(int layer, int mask)
    {
        return (mask & (1 << layer)) != 0;
    }

    /// <summary>
    /// False for a rotation with NaN or infinite parts or with (near) zero length.
    /// </summary>
    public static bool IsValid(Quaternion q)
    {
        float sqr = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
        return !float.IsNaN(sqr) && !float.IsInfinity(sqr) && sqr > 1e-6f;
    }

    public static bool IsNan(this Vector3 v)
    {
        return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
    }

    public static Vector2 MemberWiseAbs(this Vector2 v)
    {
        return new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y));
    }

    public static Vector3 MemberWiseAbs(this Vector3 v)
    {
        return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
    }

    public static Vector2 MemberWiseDivision(Vector2 a, Vector2 b)
    {
        return new Vector2(a.x / b.x, a.y / b.y);
    }

    public static Vector3 MemberWiseDivision(Vector3 a, Vector3 b)
    {
        return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    /// <summary>
    /// Unclamped per-axis lerp, so curve values past 0..1 overshoot.
    /// </summary>
    public static Vector3 MemberWiseLerp(Vector3 a, Vector3 b, Vector3 t)
    {
        return new Vector3(Mathf.LerpUnclamped(a.x, b.x, t.x), Mathf.LerpUnclamped(a.y, b.y, t.y), Mathf.LerpUnclamped(a.z, b.z, t.z));
    }

    /// <summary>
    /// Index (0 x, 1 y, 2 z) of the largest component; the first one wins a tie.
    /// </summary>
    public static int GetLonguestAxis(Vector3 v)
    {
        if (v.x >= v.y && v.x >= v.z)
        {
            return 0;
        }
        return v.y >= v.z ? 1 : 2;
    }

    /// <summary>
    /// Where the ray's line meets the plane; a point behind the origin when the ray points away,
    /// and the origin when it is parallel.
    /// </summary>
    public static Vector3 IntersectRay(this Plane plane, Ray ray)
    {
        float enter;
        plane.Raycast(ray, out enter);
        return ray.GetPoint(enter);
    }

    public static Vector3 ProjectOnPlane(Ray ray, Vector3 planeNormal, Vector3 planePoint)
    {
        return IntersectRay(new Plane(planeNormal, planePoint), ray);
    }

    /// <summary>
    /// World-space box around the corners of the camera's view volume, near to far plane.
    /// </summary>
    public static Bounds GetFrustrumBounds(Camera camera)
    {
        Bounds bounds = new Bounds(camera.ViewportToWorldPoint(new Vector3(0f, 0f, camera.nearClipPlane)), Vector3.zero);
        for (int i = 0; i < 8; i++)
        {
            float depth = (i & 4) == 0 ? camera.nearClipPlane : camera.farClipPlane;
            bounds.Encapsulate(camera.ViewportToWorldPoint(new Vector3(i & 1, (i >> 1) & 1, depth)));
        }
        return bounds;
    }

    /// <summary>
    /// Components of type T on the direct children of parent only, in child order.
    /// </summary>
    public static T[] GetComponentsInImmediateChildren<T>(Transform parent) where T : Component
    {
        List<T> result = new List<T>();
        for (int i = 0; i < parent.childCount; i++)
        {
            T component = parent.GetChild(i).GetComponent<T>();
            if (component != null)
            {
                result.Add(component);
            }
        }
        return result.ToArray();
    }

    public static GameObject InstantiateAndParent(this GameObject prefab, Transform parent)
    {
        return UnityEngine.Object.Instantiate(prefab, parent);
    }

    /// <summary>
    /// Shuffles the entries from start to end, both inclusive; -1 means the first or last entry.
    /// </summary>
    public static void ShuffleArray<T>(T[] array, int start = -1, int end = -1)
    {
        Shuffle(array, start < 0 ? 0 : start, end < 0 ? array.Length - 1 : end);
    }

    public static void ShuffleList<T>(List<T> list, int start = -1, int end = -1)
    {
        Shuffle(list, start < 0 ? 0 : start, end < 0 ? list.Count - 1 : end);
    }

    private static void Shuffle<T>(IList<T> items, int start, int end)
    {
        for (int i = end; i > start; i--)
        {
            int j = UnityEngine.Random.Range(start, i + 1);
            T tmp = items[i];
            items[i] = items[j];
            items[j] = tmp;
        }
    }

    public static void DrawBounds(Bounds bounds, Color color, float duration)
    {
        Vector3 min = bounds.min;
        Vector3 max = bounds.max;
        for (int i = 0; i < 8; i++)
        {
            Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
            // Each corner draws its edges toward the corners with one more max coordinate.
            for (int bit = 1; bit < 8; bit <<= 1)
            {
                if ((i & bit) == 0)
                {
                    int j = i | bit;
                    Vector3 other = new Vector3((j & 1) == 0 ? min.x : max.x, (j & 2) == 0 ? min.y : max.y, (j & 4) == 0 ? min.z : max.z);
                    Debug.DrawLine(corner, other, color, duration);
                }
            }
        }
    }

    /// <summary>
    /// Draws the rotation's axes from position: x red, y green, z blue.
    /// </summary>
    public static void DrawRotation(Vector3 position, Quaternion rotation, float size, float duration)
    {
        Debug.DrawRay(position, rotation * Vector3.right * size, Color.red, duration);
        Debug.DrawRay(position, rotation * Vector3.up * size, Color.green, duration);
        Debug.DrawRay(position, rotation * Vector3.forward * size, Color.blue, duration);
    }
}
