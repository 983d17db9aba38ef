// Stand-in for the Collider2DOptimization package's path simplifier: Douglas-Peucker reduction.
using System.Collections.Generic;
using UnityEngine;

namespace Collider2DOptimization
{
    /// <summary>
    /// Douglas-Peucker simplification of a point list: repeated copies of the first point are
    /// dropped off the end, both ends are kept, and the point farthest from the line between them
    /// is kept when beyond tolerance, with both halves reduced again; under three points come back
    /// unchanged.
    /// </summary>
    public static class ShapeOptimizationHelper
    {
        /// <summary>Keeps the points that lie farther than tolerance from the simplified outline; bounds covers what is kept.</summary>
        public static List<Vector2> DouglasPeuckerReduction(List<Vector2> points, float tolerance, out Bounds bounds)
        {
            List<Vector2> result = new List<Vector2>();
            if (points == null || points.Count < 3)
            {
                if (points != null) result.AddRange(points);
            }
            else
            {
                int first = 0, last = points.Count - 1;
                while (last > first && points[first] == points[last])
                {
                    last--;
                }
                bool[] keep = new bool[points.Count];
                keep[first] = keep[last] = true;
                Reduce(points, first, last, tolerance, keep);
                for (int i = 0; i < points.Count; i++)
                {
                    if (keep[i]) result.Add(points[i]);
                }
            }
            bounds = new Bounds(result.Count > 0 ? (Vector3)result[0] : Vector3.zero, Vector3.zero);
            foreach (Vector2 point in result)
            {
                bounds.Encapsulate(point);
            }
            return result;
        }

        static void Reduce(List<Vector2> points, int first, int last, float tolerance, bool[] keep)
        {
            float maxDistance = 0f;
            int farthest = 0;
            for (int i = first + 1; i < last; i++)
            {
                float distance = DistanceToLine(points[i], points[first], points[last]);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    farthest = i;
                }
            }
            if (maxDistance > tolerance && farthest != 0)
            {
                keep[farthest] = true;
                Reduce(points, first, farthest, tolerance, keep);
                Reduce(points, farthest, last, tolerance, keep);
            }
        }

        static float DistanceToLine(Vector2 point, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float length = ab.magnitude;
            if (length < 1e-6f)
            {
                return Vector2.Distance(point, a);
            }
            return Mathf.Abs(ab.x * (a.y - point.y) - ab.y * (a.x - point.x)) / length;
        }
    }
}
