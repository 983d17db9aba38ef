/*
 * Stateless Vector3 geometry helpers called as extensions or statics; each result comes from the
 * arguments alone, and the two nearest-match searches scan linearly and keep the first best match.
 */
using UnityEngine;

public static class Vector3Extensions {

    /// <summary>
    /// Length of the vector flattened onto the XZ plane, ignoring y; for example (3, 5, 4) gives 5.
    /// </summary>
    public static float XZDistance(this Vector3 a) {
        return Mathf.Sqrt(a.x*a.x + a.z*a.z);
    }

    /// <summary>
    /// Overwrites x and y in place through ref and leaves z; (1, 2, 3) with (7, 8) becomes (7, 8,
    /// 3).
    /// </summary>
    public static void Insert(this ref Vector3 b, Vector2 a) {
        b.x = a.x;
        b.y = a.y;
    }

    /// <summary>
    /// The cross product's magnitude is the perpendicular distance to the infinite line through the
    /// ray, because Unity's Ray keeps its direction unit length; points behind the origin are
    /// measured too.
    /// </summary>
    public static float DistanceToRay(Vector3 point, Ray ray)
    {
        return Vector3.Cross(ray.direction, point - ray.origin).magnitude;
    }

    /// <summary>
    /// Projects a→c onto the a→b direction and ignores sideways offset; a=(0,0,0), b=(10,0,0),
    /// c=(4,3,0) gives 4, which is true. If a equals b, the normalized vector is zero, so the
    /// result is false.
    /// </summary>
    public static bool IsBetween(Vector3 a, Vector3 b, Vector3 c) {
        Vector3 AB = b - a;
        Vector3 AC = c - a;
        float dot = Vector3.Dot(AB.normalized, AC);
        return dot > 0f && dot < AB.magnitude;
    }

    public static Vector3 FindClosestVector(this Vector3 target, params Vector3[] vectors)
    {
        float _;
        return FindClosestVector(target, out _, vectors);
    }

    /// <summary>
    /// Picks the smallest angle; ties keep the earlier vector. Needs at least one vector, and with
    /// exactly one the angle stays -1.
    /// </summary>
    public static Vector3 FindClosestVector(this Vector3 target, out float angle, params Vector3[] vectors)
    {
        angle = -1;

        if (vectors.Length == 1)
        {
            return vectors[0];
        }

        float min, tmp;

        Vector3 result = vectors[0];
        min = Vector3.Angle(target, vectors[0]);

        for (int i = 1; i < vectors.Length; i++)
        {
            Vector3 vec = vectors[i];
            tmp = Vector3.Angle(target, vec);
            if (tmp < min)
            {
                result = vec;
                min = tmp;
            }
        }

        angle = min;

        return result;
    }

    /// <summary>
    /// Picks the smallest Euclidean distance, keeping the earlier point on ties; needs at least one
    /// point.
    /// </summary>
    public static Vector3 FindClosestPoint(this Vector3 point, params Vector3[] points)
    {
        if (points.Length == 1)
        {
            return points[0];
        }

        Vector3 result = points[0];
        float min = Vector3.Distance(point, points[0]);
        float tmp;

        for (int i = 1; i < points.Length; i++)
        {
            tmp = Vector3.Distance(point, points[i]);
            if (tmp < min)
            {
                min = tmp;
                result = points[i];
            }
        }

        return result;
    }

    /// <summary>
    /// Equal only when all three components pass Mathf.Approximately individually.
    /// </summary>
    public static bool Approximately(this Vector3 vector, Vector3 other)
    {
        return Mathf.Approximately(vector.x, other.x) && Mathf.Approximately(vector.y, other.y) && Mathf.Approximately(vector.z, other.z);
    }
}
