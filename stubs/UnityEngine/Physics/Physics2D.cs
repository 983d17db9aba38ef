// Stand-in for Unity's 2D colliders and Physics2D queries (owner: physics): shapes evaluated in world x,y through the transform. No contact solver.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;

        public Vector2 centroid { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get { return m_Collider; } }
        public Rigidbody2D rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.m_Collider != null;
        }
    }

    // Filled only by whoever reports a contact; there is no contact solver to generate them.
    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
            useLayerMask = true;
        }
    }

    public class Collision2D
    {
        internal ContactPoint2D[] m_Contacts = new ContactPoint2D[0];

        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Vector2 relativeVelocity { get; internal set; }

        public int GetContacts(ContactPoint2D[] contacts)
        {
            int n = Math.Min(contacts.Length, m_Contacts.Length);
            Array.Copy(m_Contacts, contacts, n);
            return n;
        }
    }

    // One solid piece of a 2D collider in world x,y: a closed polygon, or a circle when poly is null.
    struct Shape2D
    {
        public Vector2[] poly;
        public Vector2 center;
        public float radius;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public bool usedByComposite;
        public Vector2 offset;
        public float density = 1f;

        internal bool IsQueryable
        {
            get { return this != null && enabled && gameObject != null && gameObject.activeInHierarchy && !usedByComposite; }
        }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        // World AABB of the shapes (z = the transform's z, no depth); empty when the collider is disabled.
        public Bounds bounds
        {
            get
            {
                if (this == null || !enabled || !gameObject.activeInHierarchy)
                {
                    return new Bounds();
                }
                List<Shape2D> shapes = new List<Shape2D>();
                AddWorldShapes(shapes);
                float z = transform.position.z;
                if (shapes.Count == 0)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Vector2 min = new Vector2(float.PositiveInfinity, float.PositiveInfinity), max = -min;
                foreach (Shape2D s in shapes)
                {
                    if (s.poly == null)
                    {
                        Vector2 r = new Vector2(s.radius, s.radius);
                        min = Vector2.Min(min, s.center - r);
                        max = Vector2.Max(max, s.center + r);
                        continue;
                    }
                    foreach (Vector2 p in s.poly)
                    {
                        min = Vector2.Min(min, p);
                        max = Vector2.Max(max, p);
                    }
                }
                Vector2 c = (min + max) * 0.5f, size = max - min;
                return new Bounds(new Vector3(c.x, c.y, z), new Vector3(size.x, size.y, 0f));
            }
        }

        internal virtual void AddWorldShapes(List<Shape2D> shapes)
        {
        }

        internal Vector2 ToWorld(Vector2 local)
        {
            Vector3 w = transform.TransformPoint(new Vector3(local.x + offset.x, local.y + offset.y, 0f));
            return new Vector2(w.x, w.y);
        }

        internal void AddWorldPolygon(List<Shape2D> shapes, Vector2[] local)
        {
            if (local == null || local.Length < 3)
            {
                return;
            }
            Vector2[] w = new Vector2[local.Length];
            for (int i = 0; i < local.Length; i++)
            {
                w[i] = ToWorld(local[i]);
            }
            shapes.Add(new Shape2D { poly = w });
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override void AddWorldShapes(List<Shape2D> shapes)
        {
            Vector2 e = size * 0.5f;
            AddWorldPolygon(shapes, new[] { new Vector2(-e.x, -e.y), new Vector2(e.x, -e.y), new Vector2(e.x, e.y), new Vector2(-e.x, e.y) });
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override void AddWorldShapes(List<Shape2D> shapes)
        {
            Vector3 s = transform.lossyScale;
            shapes.Add(new Shape2D { center = ToWorld(Vector2.zero), radius = Mathf.Abs(radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)) });
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        // Unity gives a new polygon collider a default pentagon. The arrays are replaced, never changed in place,
        // so a copied component never shares edits with its original.
        Vector2[][] _paths = { Pentagon() };

        static Vector2[] Pentagon()
        {
            Vector2[] p = new Vector2[5];
            for (int i = 0; i < 5; i++)
            {
                float a = Mathf.PI * 0.5f + i * Mathf.PI * 2f / 5f;
                p[i] = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 0.5f;
            }
            return p;
        }

        public int pathCount
        {
            get { return _paths.Length; }
            set
            {
                Vector2[][] paths = new Vector2[Math.Max(0, value)][];
                for (int i = 0; i < paths.Length; i++)
                {
                    paths[i] = i < _paths.Length ? _paths[i] : new Vector2[0];
                }
                _paths = paths;
            }
        }

        // Path 0; setting it leaves a single path, as in Unity.
        public Vector2[] points
        {
            get { return _paths.Length > 0 ? (Vector2[])_paths[0].Clone() : new Vector2[0]; }
            set { _paths = new[] { value != null ? (Vector2[])value.Clone() : new Vector2[0] }; }
        }

        public Vector2[] GetPath(int index)
        {
            if (index < 0 || index >= _paths.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index), "Path " + index + " does not exist.");
            }
            return (Vector2[])_paths[index].Clone();
        }

        public void SetPath(int index, Vector2[] points)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            if (index >= _paths.Length)
            {
                pathCount = index + 1;
            }
            Vector2[][] paths = (Vector2[][])_paths.Clone();
            paths[index] = points != null ? (Vector2[])points.Clone() : new Vector2[0];
            _paths = paths;
        }

        public void SetPath(int index, List<Vector2> points)
        {
            SetPath(index, points != null ? points.ToArray() : null);
        }

        internal override void AddWorldShapes(List<Shape2D> shapes)
        {
            foreach (Vector2[] p in _paths)
            {
                AddWorldPolygon(shapes, p);
            }
        }
    }

    public class CompositeCollider2D : Collider2D
    {
        public enum GeometryType { Outlines = 0, Polygons = 1 }
        public enum GenerationType { Synchronous = 0, Manual = 1 }

        /// <summary>
        /// geometryType is never read: the generated paths are always treated as filled polygons.
        /// Unity's Outlines mode builds hollow edge shapes, so there a point or cast start inside
        /// the outline hits nothing. Here it counts as contained and is hit at distance 0.
        /// </summary>
        public GeometryType geometryType = GeometryType.Outlines;
        public GenerationType generationType = GenerationType.Synchronous;
        // Generated paths in this collider's local space (offset excluded); replaced, never changed in place.
        List<Vector2[]> _paths = new List<Vector2[]>();

        public int pathCount
        {
            get { return _paths.Count; }
        }

        // Copies the shapes of the colliders on the same body marked usedByComposite (circles become polygons);
        // overlapping pieces are kept side by side rather than merged into one outline.
        public void GenerateGeometry()
        {
            List<Vector2[]> paths = new List<Vector2[]>();
            Rigidbody2D body = attachedRigidbody;
            List<Shape2D> shapes = new List<Shape2D>();
            foreach (Collider2D c in gameObject.GetComponentsInChildren<Collider2D>())
            {
                if (c == this || !c.usedByComposite || !c.enabled || c.attachedRigidbody != body)
                {
                    continue;
                }
                c.AddWorldShapes(shapes);
            }
            foreach (Shape2D s in shapes)
            {
                Vector2[] w = s.poly ?? Geometry2D.CircleToPolygon(s.center, s.radius);
                Vector2[] local = new Vector2[w.Length];
                for (int i = 0; i < w.Length; i++)
                {
                    Vector3 l = transform.InverseTransformPoint(new Vector3(w[i].x, w[i].y, transform.position.z));
                    local[i] = new Vector2(l.x, l.y) - offset;
                }
                paths.Add(local);
            }
            _paths = paths;
        }

        internal override void AddWorldShapes(List<Shape2D> shapes)
        {
            if (generationType == GenerationType.Synchronous)
            {
                GenerateGeometry();
            }
            foreach (Vector2[] p in _paths)
            {
                AddWorldPolygon(shapes, p);
            }
        }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers = true;
        public static int velocityIterations = 8;
        public static int positionIterations = 3;
        public static float linearSleepTolerance = 0.01f;
        public static float angularSleepTolerance = 2f;
        public static float timeToSleep = 0.5f;

        static readonly HashSet<(Collider2D, Collider2D)> ignoredPairs = new HashSet<(Collider2D, Collider2D)>();

        // Kept as state only: there is no contact solver for it to affect.
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignoredPairs.Add((collider1, collider2));
                ignoredPairs.Add((collider2, collider1));
            }
            else
            {
                ignoredPairs.Remove((collider1, collider2));
                ignoredPairs.Remove((collider2, collider1));
            }
        }

        // ---- ray and circle casts ----

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return First(Cast(origin, direction, 0f, distance, layerMask));
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, 0f, distance, layerMask).ToArray();
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Copy(Cast(origin, direction, 0f, distance, layerMask), results);
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Copy(Cast(origin, direction, radius, distance, layerMask), results);
        }

        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Copy(RayIntersection(ray, distance, layerMask), results);
        }

        // ---- overlaps ----

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            return Copy(Overlap(s => Geometry2D.OverlapsCircle(s, point, radius), layerMask), results);
        }

        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            Vector2[] box = Geometry2D.Box(point, size, angle);
            return Copy(Overlap(s => Geometry2D.OverlapsPolygon(s, box), layerMask), results);
        }

        // ---- internals ----

        static List<Collider2D> Candidates(int layerMask)
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c.IsQueryable && (layerMask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger))
                {
                    list.Add(c);
                }
            }
            return list;
        }

        static List<Collider2D> Overlap(Func<Shape2D, bool> test, int layerMask)
        {
            List<Collider2D> result = new List<Collider2D>();
            List<Shape2D> shapes = new List<Shape2D>();
            foreach (Collider2D c in Candidates(layerMask))
            {
                shapes.Clear();
                c.AddWorldShapes(shapes);
                foreach (Shape2D s in shapes)
                {
                    if (test(s))
                    {
                        result.Add(c);
                        break;
                    }
                }
            }
            return result;
        }

        // Hits sorted by distance; a shape containing the start is hit at distance 0 with the normal against the ray.
        static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float radius, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            List<Shape2D> shapes = new List<Shape2D>();
            foreach (Collider2D c in Candidates(layerMask))
            {
                shapes.Clear();
                c.AddWorldShapes(shapes);
                bool found = false;
                RaycastHit2D best = new RaycastHit2D();
                foreach (Shape2D s in shapes)
                {
                    float t;
                    Vector2 point, normal;
                    if (!Geometry2D.Cast(s, origin, dir, radius, distance, out t, out point, out normal))
                    {
                        continue;
                    }
                    if (!found || t < best.distance)
                    {
                        found = true;
                        best.m_Collider = c;
                        best.distance = t;
                        best.point = point;
                        best.normal = normal;
                        best.centroid = origin + dir * t;
                        best.fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance;
                    }
                }
                if (found)
                {
                    hits.Add(best);
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static List<RaycastHit2D> RayIntersection(Ray ray, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            Vector3 dir = ray.direction.normalized;
            if (Mathf.Abs(dir.z) < 1e-9f)
            {
                return hits;
            }
            List<Shape2D> shapes = new List<Shape2D>();
            foreach (Collider2D c in Candidates(layerMask))
            {
                float t = (c.transform.position.z - ray.origin.z) / dir.z;
                if (t < 0f || t > distance)
                {
                    continue;
                }
                Vector3 p = ray.origin + dir * t;
                Vector2 p2 = new Vector2(p.x, p.y);
                shapes.Clear();
                c.AddWorldShapes(shapes);
                foreach (Shape2D s in shapes)
                {
                    if (Geometry2D.Contains(s, p2))
                    {
                        RaycastHit2D hit = new RaycastHit2D();
                        hit.m_Collider = c;
                        hit.point = p2;
                        hit.centroid = p2;
                        hit.distance = t;
                        hit.fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance;
                        hits.Add(hit);
                        break;
                    }
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static RaycastHit2D First(List<RaycastHit2D> hits)
        {
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        static Collider2D First(List<Collider2D> list)
        {
            return list.Count > 0 ? list[0] : null;
        }

        static int Copy<T>(List<T> list, T[] results)
        {
            int n = Math.Min(list.Count, results.Length);
            list.CopyTo(0, results, 0, n);
            return n;
        }
    }

    static class Geometry2D
    {
        static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }

        internal static Vector2[] Box(Vector2 center, Vector2 size, float angle)
        {
            float r = angle * Mathf.Deg2Rad, cos = Mathf.Cos(r), sin = Mathf.Sin(r);
            Vector2 e = size * 0.5f;
            Vector2[] p = { new Vector2(-e.x, -e.y), new Vector2(e.x, -e.y), new Vector2(e.x, e.y), new Vector2(-e.x, e.y) };
            for (int i = 0; i < 4; i++)
            {
                p[i] = center + new Vector2(p[i].x * cos - p[i].y * sin, p[i].x * sin + p[i].y * cos);
            }
            return p;
        }

        internal static Vector2[] CircleToPolygon(Vector2 c, float r)
        {
            Vector2[] p = new Vector2[32];
            for (int i = 0; i < p.Length; i++)
            {
                float a = i * Mathf.PI * 2f / p.Length;
                p[i] = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
            }
            return p;
        }

        static bool InPolygon(Vector2[] poly, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                Vector2 a = poly[i], b = poly[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        internal static Vector2 ClosestOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 e = b - a;
            float ee = e.sqrMagnitude;
            float s = ee > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, e) / ee) : 0f;
            return a + e * s;
        }

        internal static float Area(Shape2D s)
        {
            if (s.poly == null)
            {
                return Mathf.PI * s.radius * s.radius;
            }
            float a = 0f;
            for (int i = 0, j = s.poly.Length - 1; i < s.poly.Length; j = i++)
            {
                a += Cross(s.poly[j], s.poly[i]);
            }
            return Mathf.Abs(a) * 0.5f;
        }

        internal static bool Contains(Shape2D s, Vector2 p)
        {
            if (s.poly == null)
            {
                return (p - s.center).sqrMagnitude <= s.radius * s.radius;
            }
            return InPolygon(s.poly, p);
        }

        static float SqrDistanceToEdges(Vector2[] poly, Vector2 p)
        {
            float best = float.PositiveInfinity;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                best = Mathf.Min(best, (ClosestOnSegment(p, poly[j], poly[i]) - p).sqrMagnitude);
            }
            return best;
        }

        internal static bool OverlapsCircle(Shape2D s, Vector2 c, float r)
        {
            if (s.poly == null)
            {
                float rr = s.radius + r;
                return (c - s.center).sqrMagnitude <= rr * rr;
            }
            return InPolygon(s.poly, c) || SqrDistanceToEdges(s.poly, c) <= r * r;
        }

        static bool SegmentsIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            float d1 = Cross(d - c, a - c), d2 = Cross(d - c, b - c), d3 = Cross(b - a, c - a), d4 = Cross(b - a, d - a);
            if (((d1 > 0f && d2 < 0f) || (d1 < 0f && d2 > 0f)) && ((d3 > 0f && d4 < 0f) || (d3 < 0f && d4 > 0f)))
            {
                return true;
            }
            return (d1 == 0f && OnSegment(c, d, a)) || (d2 == 0f && OnSegment(c, d, b)) || (d3 == 0f && OnSegment(a, b, c)) || (d4 == 0f && OnSegment(a, b, d));
        }

        static bool OnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            return Mathf.Min(a.x, b.x) <= p.x && p.x <= Mathf.Max(a.x, b.x) && Mathf.Min(a.y, b.y) <= p.y && p.y <= Mathf.Max(a.y, b.y);
        }

        internal static bool OverlapsPolygon(Shape2D s, Vector2[] poly)
        {
            if (s.poly == null)
            {
                return InPolygon(poly, s.center) || SqrDistanceToEdges(poly, s.center) <= s.radius * s.radius;
            }
            if (InPolygon(poly, s.poly[0]) || InPolygon(s.poly, poly[0]))
            {
                return true;
            }
            for (int i = 0, j = s.poly.Length - 1; i < s.poly.Length; j = i++)
            {
                for (int k = 0, l = poly.Length - 1; k < poly.Length; l = k++)
                {
                    if (SegmentsIntersect(s.poly[j], s.poly[i], poly[l], poly[k]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t)
        {
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d);
            float disc = b * b - (m.sqrMagnitude - r * r);
            t = disc < 0f ? 0f : -b - Mathf.Sqrt(disc);
            return disc >= 0f && t >= 0f;
        }

        static bool RaySegment(Vector2 o, Vector2 d, Vector2 a, Vector2 b, out float t)
        {
            Vector2 e = b - a;
            float denom = Cross(d, e);
            t = 0f;
            if (Mathf.Abs(denom) < 1e-12f)
            {
                return false;
            }
            t = Cross(a - o, e) / denom;
            float u = Cross(a - o, d) / denom;
            return t >= 0f && u >= 0f && u <= 1f;
        }

        // Casts a circle of radius r (0 = ray) along the unit direction d (zero = overlap test at the origin only).
        internal static bool Cast(Shape2D s, Vector2 o, Vector2 d, float r, float maxDistance, out float t, out Vector2 point, out Vector2 normal)
        {
            t = 0f;
            point = o;
            normal = -d;
            if (r > 0f ? OverlapsCircle(s, o, r) : Contains(s, o))
            {
                return true;
            }
            if (d == Vector2.zero)
            {
                return false;
            }
            float best = maxDistance;
            bool found = false;
            if (s.poly == null)
            {
                float tc;
                if (RayCircle(o, d, s.center, s.radius + r, out tc) && tc <= best)
                {
                    t = tc;
                    normal = (o + d * tc - s.center).normalized;
                    point = s.center + normal * s.radius;
                    return true;
                }
                return false;
            }
            Vector2[] poly = s.poly;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                Vector2 a = poly[j], b = poly[i];
                Vector2 e = b - a;
                if (e.sqrMagnitude < 1e-20f)
                {
                    continue;
                }
                Vector2 n = new Vector2(e.y, -e.x).normalized;
                float te;
                if (r == 0f)
                {
                    if (RaySegment(o, d, a, b, out te) && te <= best)
                    {
                        best = te;
                        found = true;
                        point = o + d * te;
                        normal = Vector2.Dot(n, d) > 0f ? -n : n;
                    }
                    continue;
                }
                for (int side = -1; side <= 1; side += 2)
                {
                    Vector2 off = n * (r * side);
                    if (RaySegment(o, d, a + off, b + off, out te) && te <= best)
                    {
                        best = te;
                        found = true;
                    }
                }
                if (RayCircle(o, d, a, r, out te) && te <= best)
                {
                    best = te;
                    found = true;
                }
            }
            if (!found)
            {
                return false;
            }
            t = best;
            if (r > 0f)
            {
                // The contact is the shape point nearest the circle's centre at the moment of touching.
                Vector2 c = o + d * best;
                float bestSqr = float.PositiveInfinity;
                for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                {
                    Vector2 q = ClosestOnSegment(c, poly[j], poly[i]);
                    float sqr = (q - c).sqrMagnitude;
                    if (sqr < bestSqr)
                    {
                        bestSqr = sqr;
                        point = q;
                    }
                }
                normal = (c - point).sqrMagnitude > 0f ? (c - point).normalized : -d;
            }
            return true;
        }
    }
}
