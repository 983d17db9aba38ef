// Stand-in for Unity's 3D physics (owner: physics): layers, colliders with real ray/sphere casts, Rigidbody state. No contact solver.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public struct LayerMask
    {
        // Fixed layer table: Unity's built-in layers plus the names the game asks for (20 and 31 are used raw by the game).
        static readonly string[] names = new string[32];

        static LayerMask()
        {
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
            names[8] = "Food"; names[9] = "Floor"; names[10] = "FoodBox"; names[11] = "Plate"; names[12] = "PlateShadow";
            names[13] = "DoNotShowOnPhoto"; names[14] = "PlatingFood"; names[15] = "DraggedPlatingFood";
            names[16] = "PlatingFoodOnPhoto"; names[17] = "Accessory"; names[18] = "Tray"; names[19] = "TrayPlates";
            names[21] = "TrayCondiments"; names[22] = "ToolGUI";
        }

        int mask;

        public int value
        {
            get { return mask; }
            set { mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m;
            m.mask = intVal;
            return m;
        }

        public static int NameToLayer(string layerName)
        {
            if (layerName == null)
            {
                return -1;
            }
            return Array.IndexOf(names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int result = 0;
            if (layerNames == null)
            {
                return 0;
            }
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1)
                {
                    result |= 1 << layer;
                }
            }
            return result;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex { get; internal set; }
        public Vector3 barycentricCoordinate { get; set; }
        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }

        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null)
                {
                    return body.transform;
                }
                return m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal bool IsQueryable
        {
            get { return this != null && enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        // World-space AABB; a disabled collider (or one on an inactive object) has empty bounds, as in Unity.
        public Bounds bounds
        {
            get
            {
                if (!IsQueryable)
                {
                    return new Bounds();
                }
                return WorldBounds();
            }
        }

        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!IsQueryable)
            {
                return false;
            }
            Vector3 dir = ray.direction.normalized;
            if (dir == Vector3.zero || !CastShape(ray.origin, dir, 0f, maxDistance, ref hitInfo))
            {
                return false;
            }
            hitInfo.m_Collider = this;
            return true;
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            return ClosestPointOnShape(position);
        }

        // Casts a sphere of the given radius (0 = ray) along the unit direction; hits where the ray starts inside are ignored.
        internal virtual bool CastShape(Vector3 origin, Vector3 dir, float radius, float maxDistance, ref RaycastHit hit)
        {
            return false;
        }

        internal virtual Vector3 ClosestPointOnShape(Vector3 position)
        {
            return position;
        }

        internal static Bounds TransformBounds(Matrix4x4 m, Vector3 center, Vector3 extents)
        {
            Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Vector3 max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + new Vector3((i & 1) == 0 ? -extents.x : extents.x, (i & 2) == 0 ? -extents.y : extents.y, (i & 4) == 0 ? -extents.z : extents.z);
                Vector3 w = m.MultiplyPoint3x4(corner);
                min = Vector3.Min(min, w);
                max = Vector3.Max(max, w);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Bounds WorldBounds()
        {
            return TransformBounds(transform.localToWorldMatrix, center, size * 0.5f);
        }

        internal override bool CastShape(Vector3 origin, Vector3 dir, float radius, float maxDistance, ref RaycastHit hit)
        {
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 lo = toLocal.MultiplyPoint3x4(origin) - center;
            Vector3 ext = size * 0.5f;
            if (Mathf.Abs(lo.x) <= Mathf.Abs(ext.x) && Mathf.Abs(lo.y) <= Mathf.Abs(ext.y) && Mathf.Abs(lo.z) <= Mathf.Abs(ext.z))
            {
                return false;
            }
            if (radius > 0f)
            {
                Vector3[] c = new Vector3[8];
                Matrix4x4 toWorld = transform.localToWorldMatrix;
                for (int i = 0; i < 8; i++)
                {
                    c[i] = toWorld.MultiplyPoint3x4(center + new Vector3((i & 1) == 0 ? -ext.x : ext.x, (i & 2) == 0 ? -ext.y : ext.y, (i & 4) == 0 ? -ext.z : ext.z));
                }
                Vector3 mid = toWorld.MultiplyPoint3x4(center);
                int[] faces = { 0, 1, 3, 2, 4, 5, 7, 6, 0, 1, 5, 4, 2, 3, 7, 6, 0, 2, 6, 4, 1, 3, 7, 5 };
                bool found = false;
                float best = maxDistance;
                for (int f = 0; f < 6; f++)
                {
                    Vector3 a = c[faces[f * 4]], b = c[faces[f * 4 + 1]], cc = c[faces[f * 4 + 2]], d = c[faces[f * 4 + 3]];
                    found |= Geometry3D.SweepSphereTriangle(origin, dir, radius, a, b, cc, mid, -1, ref best, ref hit);
                    found |= Geometry3D.SweepSphereTriangle(origin, dir, radius, a, cc, d, mid, -1, ref best, ref hit);
                }
                return found;
            }
            Vector3 ld = toLocal.MultiplyVector(dir);
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float e = Mathf.Abs(ext[i]);
                if (Mathf.Abs(ld[i]) < 1e-12f)
                {
                    if (lo[i] < -e || lo[i] > e)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-e - lo[i]) / ld[i], t2 = (e - lo[i]) / ld[i];
                float s = -1f;
                if (t1 > t2)
                {
                    float tmp = t1; t1 = t2; t2 = tmp; s = 1f;
                }
                if (t1 > tmin)
                {
                    tmin = t1; axis = i; sign = s;
                }
                tmax = Mathf.Min(tmax, t2);
            }
            if (axis < 0 || tmin > tmax || tmin < 0f || tmin > maxDistance)
            {
                return false;
            }
            // The world normal of a local face is the matching row of the world-to-local matrix.
            Vector3 n = new Vector3(toLocal[axis, 0], toLocal[axis, 1], toLocal[axis, 2]) * sign;
            hit.point = origin + dir * tmin;
            hit.normal = n.normalized;
            hit.distance = tmin;
            return true;
        }

        internal override Vector3 ClosestPointOnShape(Vector3 position)
        {
            Vector3 lp = transform.InverseTransformPoint(position) - center;
            Vector3 ext = size * 0.5f;
            for (int i = 0; i < 3; i++)
            {
                float e = Mathf.Abs(ext[i]);
                lp[i] = Mathf.Clamp(lp[i], -e, e);
            }
            return transform.TransformPoint(lp + center);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Mathf.Abs(radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        internal override Bounds WorldBounds()
        {
            float r = WorldRadius;
            return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
        }

        internal override bool CastShape(Vector3 origin, Vector3 dir, float castRadius, float maxDistance, ref RaycastHit hit)
        {
            Vector3 c = transform.TransformPoint(center);
            float r = WorldRadius;
            if ((origin - c).sqrMagnitude <= r * r)
            {
                return false;
            }
            float t;
            if (!Geometry3D.RaySphere(origin, dir, c, r + castRadius, out t) || t > maxDistance)
            {
                return false;
            }
            Vector3 n = (origin + dir * t - c).normalized;
            hit.point = c + n * r;
            hit.normal = n;
            hit.distance = t;
            return true;
        }

        internal override Vector3 ClosestPointOnShape(Vector3 position)
        {
            Vector3 c = transform.TransformPoint(center);
            float r = WorldRadius;
            Vector3 d = position - c;
            return d.magnitude <= r ? position : c + d.normalized * r;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        internal override Bounds WorldBounds()
        {
            if (sharedMesh == null)
            {
                return new Bounds(transform.position, Vector3.zero);
            }
            Bounds local = sharedMesh.bounds;
            return TransformBounds(transform.localToWorldMatrix, local.center, local.extents);
        }

        internal override bool CastShape(Vector3 origin, Vector3 dir, float radius, float maxDistance, ref RaycastHit hit)
        {
            if (sharedMesh == null)
            {
                return false;
            }
            Vector3[] verts = sharedMesh.vertices;
            int[] tris = sharedMesh.triangles;
            if (verts == null || tris == null || tris.Length < 3)
            {
                return false;
            }
            Matrix4x4 toWorld = transform.localToWorldMatrix;
            Vector3[] w = new Vector3[verts.Length];
            for (int i = 0; i < verts.Length; i++)
            {
                w[i] = toWorld.MultiplyPoint3x4(verts[i]);
            }
            // A negative scale mirrors the mesh, which flips its front faces.
            float flip = toWorld.determinant < 0f ? -1f : 1f;
            if (convex && IsInside(w, tris, origin, flip))
            {
                return false;
            }
            bool found = false;
            float best = maxDistance;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = w[tris[i]], b = w[tris[i + 1]], c = w[tris[i + 2]];
                if (flip < 0f)
                {
                    Vector3 tmp = b; b = c; c = tmp;
                }
                if (radius > 0f)
                {
                    found |= Geometry3D.SweepSphereTriangle(origin, dir, radius, a, b, c, Vector3.zero, i / 3, ref best, ref hit);
                }
                else
                {
                    found |= Geometry3D.RayTriangle(origin, dir, a, b, c, i / 3, ref best, ref hit);
                }
            }
            return found;
        }

        /// <summary>
        /// Unity's ClosestPoint supports mesh colliders only when they are convex. This stub never
        /// checks convex and clamps the point to any mesh it is given.
        /// </summary>
        internal override Vector3 ClosestPointOnShape(Vector3 position)
        {
            if (sharedMesh == null)
            {
                return position;
            }
            Vector3[] verts = sharedMesh.vertices;
            int[] tris = sharedMesh.triangles;
            Matrix4x4 toWorld = transform.localToWorldMatrix;
            Vector3[] w = new Vector3[verts.Length];
            for (int i = 0; i < verts.Length; i++)
            {
                w[i] = toWorld.MultiplyPoint3x4(verts[i]);
            }
            if (tris.Length < 3 || IsInside(w, tris, position, toWorld.determinant < 0f ? -1f : 1f))
            {
                return position;
            }
            Vector3 best = position;
            float bestSqr = float.PositiveInfinity;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 p = Geometry3D.ClosestPointOnTriangle(position, w[tris[i]], w[tris[i + 1]], w[tris[i + 2]]);
                float sqr = (p - position).sqrMagnitude;
                if (sqr < bestSqr)
                {
                    bestSqr = sqr;
                    best = p;
                }
            }
            return best;
        }

        // Inside a convex (closed) mesh: behind every face plane.
        static bool IsInside(Vector3[] w, int[] tris, Vector3 p, float flip)
        {
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = w[tris[i]];
                Vector3 n = Vector3.Cross(w[tris[i + 1]] - a, w[tris[i + 2]] - a) * flip;
                if (Vector3.Dot(p - a, n) > 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public int solverIterations = 6;
        Vector3 _acceleration;

        /// <summary>
        /// This setter and the rotation setter below write the Transform at once. In Unity, setting
        /// Rigidbody.position or rotation moves the body in the physics scene, and the Transform
        /// follows only after the next simulation step.
        /// </summary>
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            switch (mode)
            {
                case ForceMode.Force: _acceleration += force / mass; break;
                case ForceMode.Acceleration: _acceleration += force; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }

        internal override void EngineFixedUpdate()
        {
            if (isKinematic)
            {
                _acceleration = Vector3.zero;
                return;
            }
            float dt = Time.fixedDeltaTime;
            Vector3 acc = _acceleration + (useGravity ? Physics.gravity : Vector3.zero);
            _acceleration = Vector3.zero;
            velocity = (velocity + acc * dt) * (1f / (1f + dt * drag));
            angularVelocity *= 1f / (1f + dt * angularDrag);
            transform.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 0f)
            {
                transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
            }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Closest(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        /// <summary>
        /// Hits are sorted nearest first here, but Unity's RaycastAll promises no order. Code that
        /// takes the first element as the closest hit works only against this stub.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        /// <summary>
        /// The hits copied here are nearest first because they come from RaycastAll above. Unity's
        /// RaycastNonAlloc does not promise any order.
        /// </summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            int n = Math.Min(hits.Length, results.Length);
            Array.Copy(hits, results, n);
            return n;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Closest(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return SphereCast(ray.origin, radius, ray.direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        static bool Closest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (RaycastHit h in hits)
            {
                if (!found || h.distance < hitInfo.distance)
                {
                    hitInfo = h;
                    found = true;
                }
            }
            return found;
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
            {
                return hits;
            }
            bool hitTriggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.IsQueryable || (layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !hitTriggers))
                {
                    continue;
                }
                RaycastHit hit = new RaycastHit();
                if (c.CastShape(origin, dir, radius, maxDistance, ref hit))
                {
                    hit.m_Collider = c;
                    hits.Add(hit);
                }
            }
            return hits;
        }
    }

    static class Geometry3D
    {
        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d);
            float disc = b * b - (m.sqrMagnitude - r * r);
            t = 0f;
            if (disc < 0f)
            {
                return false;
            }
            t = -b - Mathf.Sqrt(disc);
            return t >= 0f;
        }

        // Single-sided (Unity's clockwise front faces, normal = Cross(b - a, c - a)).
        internal static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, int index, ref float best, ref RaycastHit hit)
        {
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 n = Vector3.Cross(e1, e2);
            if (Vector3.Dot(n, d) >= 0f)
            {
                return false;
            }
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-12f)
            {
                return false;
            }
            float inv = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f)
            {
                return false;
            }
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < 0f || u + v > 1f)
            {
                return false;
            }
            float t = Vector3.Dot(e2, q) * inv;
            if (t < 0f || t > best)
            {
                return false;
            }
            best = t;
            hit.point = o + d * t;
            hit.normal = n.normalized;
            hit.distance = t;
            hit.triangleIndex = index;
            hit.barycentricCoordinate = new Vector3(1f - u - v, u, v);
            return true;
        }

        // Sweeps a sphere against a triangle's face, edges and corners; a triangle facing away from the sweep is not
        // hit at all (back faces culled, as Unity does). When index < 0 the face normal is oriented away from 'inside'
        // instead of by winding.
        internal static bool SweepSphereTriangle(Vector3 o, Vector3 d, float r, Vector3 a, Vector3 b, Vector3 c, Vector3 inside, int index, ref float best, ref RaycastHit hit)
        {
            bool found = false;
            Vector3 n = Vector3.Cross(b - a, c - a).normalized;
            if (index < 0 && Vector3.Dot(n, a - inside) < 0f)
            {
                n = -n;
            }
            float dn = Vector3.Dot(d, n);
            if (dn >= 0f)
            {
                return false;
            }
            float dist0 = Vector3.Dot(o - a, n);
            if (dist0 >= r)
            {
                float t = (dist0 - r) / -dn;
                Vector3 contact = o + d * t - n * r;
                if (t <= best && PointInTriangle(contact, a, b, c, n))
                {
                    found = Record(o, d, t, contact, index, ref best, ref hit);
                }
            }
            Vector3[] v = { a, b, c };
            for (int i = 0; i < 3; i++)
            {
                Vector3 p = v[i], q = v[(i + 1) % 3];
                float t;
                if (RaySphere(o, d, p, r, out t) && t <= best)
                {
                    found |= Record(o, d, t, p, index, ref best, ref hit);
                }
                Vector3 e = q - p, m = o - p;
                float ee = Vector3.Dot(e, e), md = Vector3.Dot(m, e), nd = Vector3.Dot(d, e);
                float qa = ee - nd * nd;
                if (ee < 1e-12f || Mathf.Abs(qa) < 1e-12f)
                {
                    continue;
                }
                float qb = ee * Vector3.Dot(m, d) - nd * md;
                float qc = ee * (m.sqrMagnitude - r * r) - md * md;
                float disc = qb * qb - qa * qc;
                if (disc < 0f)
                {
                    continue;
                }
                t = (-qb - Mathf.Sqrt(disc)) / qa;
                float s = (md + t * nd) / ee;
                if (t >= 0f && t <= best && s >= 0f && s <= 1f)
                {
                    found |= Record(o, d, t, p + e * s, index, ref best, ref hit);
                }
            }
            return found;
        }

        static bool Record(Vector3 o, Vector3 d, float t, Vector3 contact, int index, ref float best, ref RaycastHit hit)
        {
            best = t;
            hit.point = contact;
            hit.normal = (o + d * t - contact).normalized;
            hit.distance = t;
            hit.triangleIndex = index;
            return true;
        }

        static bool PointInTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c, Vector3 n)
        {
            return Vector3.Dot(Vector3.Cross(b - a, p - a), n) >= 0f
                && Vector3.Dot(Vector3.Cross(c - b, p - b), n) >= 0f
                && Vector3.Dot(Vector3.Cross(a - c, p - c), n) >= 0f;
        }

        internal static Vector3 ClosestPointOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 n = Vector3.Cross(b - a, c - a);
            if (n.sqrMagnitude > 1e-20f)
            {
                Vector3 un = n.normalized;
                Vector3 proj = p - un * Vector3.Dot(p - a, un);
                if (PointInTriangle(proj, a, b, c, un))
                {
                    return proj;
                }
            }
            Vector3 best = ClosestOnSegment(p, a, b);
            Vector3 other = ClosestOnSegment(p, b, c);
            if ((other - p).sqrMagnitude < (best - p).sqrMagnitude)
            {
                best = other;
            }
            other = ClosestOnSegment(p, c, a);
            if ((other - p).sqrMagnitude < (best - p).sqrMagnitude)
            {
                best = other;
            }
            return best;
        }

        static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 e = b - a;
            float ee = e.sqrMagnitude;
            float s = ee > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, e) / ee) : 0f;
            return a + e * s;
        }
    }
}
