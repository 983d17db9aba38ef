// Stand-in for the PlaygroundSplines spline component: a Catmull-Rom spline through its node transforms.
using System.Collections.Generic;
using UnityEngine;

namespace PlaygroundSplines
{
    /// <summary>
    /// Catmull-Rom spline through the world positions of the non-null node transforms, cached and
    /// re-read only when the count of non-null nodes changes. t from 0 to 1 is split evenly over
    /// the segments, one per neighbouring pair plus a closing one when Loop is set, and open ends
    /// repeat their end node. Length sums 20 chords per segment, and the closest-point search
    /// samples the whole spline, then narrows twice around its best sample.
    /// </summary>
    public class PlaygroundSpline : MonoBehaviour
    {
        /// <summary>The points the spline passes through, in order; the scene sets them.</summary>
        public List<Transform> nodes = new List<Transform>();
        public bool Loop;

        public struct PositionAndTime
        {
            public Vector3 position;
            public float time;
        }

        readonly List<Vector3> _points = new List<Vector3>();

        /// <summary>Reads the nodes' current world positions; the spline follows moved nodes from then on.</summary>
        public void UpdateSpline()
        {
            _points.Clear();
            foreach (Transform node in nodes)
            {
                if (node != null)
                {
                    _points.Add(node.position);
                }
            }
        }

        List<Vector3> Points
        {
            get
            {
                if (_points.Count != CountNodes())
                {
                    UpdateSpline();
                }
                return _points;
            }
        }

        int CountNodes()
        {
            int count = 0;
            foreach (Transform node in nodes)
            {
                if (node != null) count++;
            }
            return count;
        }

        int SegmentCount
        {
            get
            {
                int count = Points.Count;
                if (count < 2) return 0;
                return Loop ? count : count - 1;
            }
        }

        Vector3 Node(int i)
        {
            List<Vector3> points = Points;
            int count = points.Count;
            if (Loop)
            {
                return points[((i % count) + count) % count];
            }
            return points[Mathf.Clamp(i, 0, count - 1)];
        }

        // Maps t in 0..1 to a segment index and the local parameter in it.
        int Segment(float t, out float u)
        {
            int segments = SegmentCount;
            t = Loop ? Mathf.Repeat(t, 1f) : Mathf.Clamp01(t);
            float scaled = t * segments;
            int i = Mathf.Min(Mathf.FloorToInt(scaled), segments - 1);
            u = scaled - i;
            return i;
        }

        public Vector3 GetPoint(float t)
        {
            if (SegmentCount == 0)
            {
                return Points.Count == 1 ? Points[0] : transform.position;
            }
            int i = Segment(t, out float u);
            Vector3 p0 = Node(i - 1), p1 = Node(i), p2 = Node(i + 1), p3 = Node(i + 2);
            float u2 = u * u, u3 = u2 * u;
            return 0.5f * ((2f * p1) + (-p0 + p2) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (-p0 + 3f * p1 - 3f * p2 + p3) * u3);
        }

        /// <summary>The tangent at t; the raw derivative per unit of t when not normalized.</summary>
        public Vector3 GetDirection(float t, bool normalized = true)
        {
            if (SegmentCount == 0)
            {
                return transform.forward;
            }
            int i = Segment(t, out float u);
            Vector3 p0 = Node(i - 1), p1 = Node(i), p2 = Node(i + 1), p3 = Node(i + 2);
            Vector3 derivative = 0.5f * ((-p0 + p2) + 2f * (2f * p0 - 5f * p1 + 4f * p2 - p3) * u + 3f * (-p0 + 3f * p1 - 3f * p2 + p3) * u * u) * SegmentCount;
            return normalized ? derivative.normalized : derivative;
        }

        /// <summary>The horizontal normal at t, to the left of the direction.</summary>
        public Vector3 GetNormal(float t, bool normalized = true)
        {
            Vector3 normal = Vector3.Cross(GetDirection(t, normalized), Vector3.up);
            return normalized ? normal.normalized : normal;
        }

        public float GetLength()
        {
            int steps = Mathf.Max(1, SegmentCount) * 20;
            float length = 0f;
            Vector3 last = GetPoint(0f);
            for (int s = 1; s <= steps; s++)
            {
                Vector3 point = GetPoint((float)s / steps);
                length += Vector3.Distance(last, point);
                last = point;
            }
            return length;
        }

        public float ClosestTimeFromPoint(Vector3 point, int precision = 10)
        {
            return ClosestSplinePositionAndTime(point, precision).time;
        }

        /// <summary>Samples the spline coarsely, then refines around the best sample; precision sets the steps of each pass.</summary>
        public PositionAndTime ClosestSplinePositionAndTime(Vector3 point, int precision)
        {
            int steps = Mathf.Max(2, precision) * Mathf.Max(1, SegmentCount);
            float bestTime = 0f;
            float bestDistance = float.MaxValue;
            float from = 0f, to = 1f;
            for (int pass = 0; pass < 3; pass++)
            {
                for (int s = 0; s <= steps; s++)
                {
                    float t = Mathf.Lerp(from, to, (float)s / steps);
                    float distance = (GetPoint(t) - point).sqrMagnitude;
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        bestTime = t;
                    }
                }
                float span = (to - from) / steps;
                from = Mathf.Max(0f, bestTime - span);
                to = Mathf.Min(1f, bestTime + span);
            }
            return new PositionAndTime { position = GetPoint(bestTime), time = bestTime };
        }
    }
}
