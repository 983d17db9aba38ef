// Stand-in for Unity's Rigidbody2D and 2D joints (owner: physics): bodies move by velocity, forces and gravity each fixed step; joints act as soft constraints. No contact solver.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public bool simulated = true;
        public bool useAutoMass;
        public float drag;
        public float angularDrag = 0.05f;
        public float gravityScale = 1f;
        /// <summary>
        /// Stored only: nothing in this stub reads it, whereas Unity uses Continuous to keep fast
        /// bodies from passing through colliders between steps.
        /// </summary>
        public CollisionDetectionMode2D collisionDetectionMode = CollisionDetectionMode2D.Discrete;
        Vector2 _velocity;
        float _angularVelocity;
        Vector2 _force;
        float _torque;
        bool _sleeping;
        float _sleepTime;

        float _mass = 1f;

        // With useAutoMass the mass is the attached shapes' areas times their colliders' density, always current
        // (Box2D gives a dynamic body without area a mass of 1); otherwise the mass set by hand.
        public float mass
        {
            get
            {
                if (!useAutoMass)
                {
                    return _mass;
                }
                float m = 0f;
                List<Shape2D> shapes = new List<Shape2D>();
                foreach (Collider2D c in AttachedColliders())
                {
                    if (!c.usedByComposite)
                    {
                        shapes.Clear();
                        c.AddWorldShapes(shapes);
                        foreach (Shape2D s in shapes)
                        {
                            m += Geometry2D.Area(s) * c.density;
                        }
                    }
                }
                return m > 0f ? m : 1f;
            }
            set { _mass = value; }
        }

        public bool isKinematic
        {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public Vector2 velocity
        {
            get { return _velocity; }
            set { _velocity = value; WakeUp(); }
        }

        // Degrees per second, as in Unity.
        public float angularVelocity
        {
            get { return _angularVelocity; }
            set { _angularVelocity = value; WakeUp(); }
        }

        /// <summary>
        /// Reads and writes the transform at once; in Unity, setting the position moves the body
        /// and the transform is only updated after the next physics simulation step.
        /// </summary>
        public Vector2 position
        {
            get { Vector3 p = transform.position; return new Vector2(p.x, p.y); }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        // Z rotation in degrees; setting it turns the transform about world z only.
        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set { Rotate(Mathf.DeltaAngle(transform.eulerAngles.z, value)); }
        }

        // Local centre of mass: the area-weighted centroid of the attached collider shapes.
        public Vector2 centerOfMass
        {
            get { Vector3 l = transform.InverseTransformPoint(WorldCenterOfMass()); return new Vector2(l.x, l.y); }
        }

        public Vector2 worldCenterOfMass
        {
            get { return WorldCenterOfMass(); }
        }

        public void Sleep()
        {
            _sleeping = true;
            _velocity = Vector2.zero;
            _angularVelocity = 0f;
        }

        public void WakeUp()
        {
            _sleeping = false;
            _sleepTime = 0f;
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic)
            {
                return;
            }
            if (mode == ForceMode2D.Impulse)
            {
                _velocity += force / mass;
            }
            else
            {
                _force += force;
            }
            WakeUp();
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic)
            {
                return;
            }
            float inertia = Inertia();
            if (mode == ForceMode2D.Impulse)
            {
                _angularVelocity += inertia > 0f ? torque / inertia * Mathf.Rad2Deg : 0f;
            }
            else
            {
                _torque += torque;
            }
            WakeUp();
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            Vector2 r = position - WorldCenterOfMass();
            AddForce(force, mode);
            AddTorque(r.x * force.y - r.y * force.x, mode);
        }

        // Enabled colliders on this body's object and children that belong to this body.
        public int GetAttachedColliders(Collider2D[] results)
        {
            List<Collider2D> list = AttachedColliders();
            int n = Math.Min(list.Count, results.Length);
            list.CopyTo(0, results, 0, n);
            return n;
        }

        public int GetAttachedColliders(List<Collider2D> results)
        {
            results.Clear();
            results.AddRange(AttachedColliders());
            return results.Count;
        }

        List<Collider2D> AttachedColliders()
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (Collider2D c in gameObject.GetComponentsInChildren<Collider2D>())
            {
                if (c.enabled && c.gameObject.activeInHierarchy && c.attachedRigidbody == this)
                {
                    list.Add(c);
                }
            }
            return list;
        }

        // Area, first moment and second moment (about the world origin) of the attached shapes.
        void MassData(out float area, out Vector2 centroid, out float secondMoment)
        {
            area = 0f;
            Vector2 first = Vector2.zero;
            secondMoment = 0f;
            List<Shape2D> shapes = new List<Shape2D>();
            foreach (Collider2D c in AttachedColliders())
            {
                if (!c.usedByComposite)
                {
                    c.AddWorldShapes(shapes);
                }
            }
            foreach (Shape2D s in shapes)
            {
                if (s.poly == null)
                {
                    float a = Mathf.PI * s.radius * s.radius;
                    area += a;
                    first += s.center * a;
                    secondMoment += a * (0.5f * s.radius * s.radius + s.center.sqrMagnitude);
                    continue;
                }
                float pa = 0f, pi = 0f;
                Vector2 pc = Vector2.zero;
                Vector2[] p = s.poly;
                for (int i = 0; i < p.Length; i++)
                {
                    Vector2 a = p[i], b = p[(i + 1) % p.Length];
                    float cr = a.x * b.y - a.y * b.x;
                    pa += cr * 0.5f;
                    pc += (a + b) * (cr / 6f);
                    pi += cr * (Vector2.Dot(a, a) + Vector2.Dot(a, b) + Vector2.Dot(b, b)) / 12f;
                }
                float sign = pa < 0f ? -1f : 1f;
                area += pa * sign;
                first += pc * sign;
                secondMoment += pi * sign;
            }
            centroid = area > 0f ? first / area : position;
        }

        Vector2 WorldCenterOfMass()
        {
            float area, second;
            Vector2 c;
            MassData(out area, out c, out second);
            return c;
        }

        // Rotational inertia about the centre of mass for the body's mass spread evenly over its shapes (0 without shapes).
        internal float Inertia()
        {
            float area, second;
            Vector2 c;
            MassData(out area, out c, out second);
            if (area <= 0f)
            {
                return 0f;
            }
            return mass * Mathf.Max(0f, second / area - c.sqrMagnitude);
        }

        internal float InverseMass
        {
            get { return bodyType == RigidbodyType2D.Dynamic && simulated && mass > 0f ? 1f / mass : 0f; }
        }

        internal float InverseInertia
        {
            get
            {
                if (bodyType != RigidbodyType2D.Dynamic || !simulated)
                {
                    return 0f;
                }
                float i = Inertia();
                return i > 0f ? 1f / i : 0f;
            }
        }

        internal void ApplyImpulse(Vector2 impulse, Vector2 r, float invMass, float invInertia)
        {
            if (impulse.sqrMagnitude > 1e-12f)
            {
                _sleeping = false;
            }
            _velocity += impulse * invMass;
            _angularVelocity += invInertia * (r.x * impulse.y - r.y * impulse.x) * Mathf.Rad2Deg;
        }

        internal Vector2 PointVelocity(Vector2 r)
        {
            float w = _angularVelocity * Mathf.Deg2Rad;
            return _velocity + new Vector2(-w * r.y, w * r.x);
        }

        void Rotate(float degrees)
        {
            if (degrees != 0f)
            {
                transform.rotation = Quaternion.AngleAxis(degrees, Vector3.forward) * transform.rotation;
            }
        }

        // Box2D order: integrate velocities, solve this body's joints, integrate the pose (turning about the centre of mass).
        internal override void EngineFixedUpdate()
        {
            if (!simulated || bodyType == RigidbodyType2D.Static)
            {
                _force = Vector2.zero;
                _torque = 0f;
                return;
            }
            float dt = Time.fixedDeltaTime;
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                if (_sleeping)
                {
                    _force = Vector2.zero;
                    _torque = 0f;
                    return;
                }
                float inertia = Inertia();
                _velocity += (Physics2D.gravity * gravityScale + _force / mass) * dt;
                _angularVelocity += inertia > 0f ? _torque / inertia * Mathf.Rad2Deg * dt : 0f;
                _velocity *= 1f / (1f + dt * drag);
                _angularVelocity *= 1f / (1f + dt * angularDrag);
                foreach (Joint2D joint in GetComponents<Joint2D>())
                {
                    if (joint.enabled && gameObject.activeInHierarchy)
                    {
                        // Each joint gets one velocity pass per fixed step here, while Box2D under
                        // Unity runs its constraint solver over several velocity iterations per
                        // step (Physics2D.velocityIterations).
                        joint.Solve(this, dt);
                    }
                }
            }
            _force = Vector2.zero;
            _torque = 0f;
            float turn = _angularVelocity * dt;
            Vector2 com = WorldCenterOfMass();
            Vector2 arm = position - com;
            float cos = Mathf.Cos(turn * Mathf.Deg2Rad), sin = Mathf.Sin(turn * Mathf.Deg2Rad);
            Vector2 moved = com + _velocity * dt + new Vector2(arm.x * cos - arm.y * sin, arm.x * sin + arm.y * cos);
            transform.position = new Vector3(moved.x, moved.y, transform.position.z);
            Rotate(turn);
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                bool resting = _velocity.sqrMagnitude <= Physics2D.linearSleepTolerance * Physics2D.linearSleepTolerance
                    && Mathf.Abs(_angularVelocity) <= Physics2D.angularSleepTolerance;
                _sleepTime = resting ? _sleepTime + dt : 0f;
                if (_sleepTime >= Physics2D.timeToSleep)
                {
                    Sleep();
                }
            }
        }
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;

        public Rigidbody2D attachedRigidbody
        {
            get { return GetComponent<Rigidbody2D>(); }
        }

        internal virtual void Solve(Rigidbody2D body, float dt)
        {
        }

        // Spring stiffness and damping of Box2D's soft constraints: returns gamma and beta for the given effective mass.
        internal static void Soft(float mass, float frequency, float dampingRatio, float dt, out float gamma, out float beta)
        {
            if (frequency <= 0f)
            {
                gamma = 0f;
                beta = 1f / dt;
                return;
            }
            float omega = 2f * Mathf.PI * frequency;
            float k = mass * omega * omega;
            float c = 2f * mass * dampingRatio * omega;
            float g = dt * (c + dt * k);
            gamma = g > 0f ? 1f / g : 0f;
            beta = dt * k * gamma;
        }

        internal Vector2 WorldPoint(Vector2 local)
        {
            Vector3 w = transform.TransformPoint(new Vector3(local.x, local.y, 0f));
            return new Vector2(w.x, w.y);
        }
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor;
        public Vector2 connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
    }

    // Pulls the body's anchor toward a world target like a spring of the given frequency (Box2D's mouse joint).
    public class TargetJoint2D : Joint2D
    {
        public Vector2 anchor;
        public float maxForce = 1000f;
        float _dampingRatio = 1f;
        float _frequency = 5f;
        bool _autoConfigureTarget = true;
        Vector2 _target;
        bool _targetSet;

        // Unity clamps the damping ratio to 0..1.
        public float dampingRatio
        {
            get { return _dampingRatio; }
            set { _dampingRatio = Mathf.Clamp01(value); }
        }

        public float frequency
        {
            get { return _frequency; }
            set { _frequency = Mathf.Max(0f, value); }
        }

        // Setting the target by hand turns automatic configuration off.
        public Vector2 target
        {
            get { return _targetSet ? _target : WorldPoint(anchor); }
            set { _target = value; _targetSet = true; _autoConfigureTarget = false; }
        }

        internal override void Solve(Rigidbody2D body, float dt)
        {
            if (_autoConfigureTarget)
            {
                _target = WorldPoint(anchor);
                _targetSet = true;
                return;
            }
            float invM = body.InverseMass, invI = body.InverseInertia;
            if (invM == 0f)
            {
                return;
            }
            float gamma, beta;
            Soft(body.mass, _frequency, _dampingRatio, dt, out gamma, out beta);
            Vector2 anchorWorld = WorldPoint(anchor);
            Vector2 r = anchorWorld - body.worldCenterOfMass;
            float k11 = invM + invI * r.y * r.y + gamma;
            float k12 = -invI * r.x * r.y;
            float k22 = invM + invI * r.x * r.x + gamma;
            float det = k11 * k22 - k12 * k12;
            if (Mathf.Abs(det) < 1e-12f)
            {
                return;
            }
            Vector2 rhs = -(body.PointVelocity(r) + (anchorWorld - target) * beta);
            Vector2 impulse = new Vector2(k22 * rhs.x - k12 * rhs.y, k11 * rhs.y - k12 * rhs.x) / det;
            float maxImpulse = maxForce * dt;
            if (impulse.sqrMagnitude > maxImpulse * maxImpulse)
            {
                impulse = impulse.normalized * maxImpulse;
            }
            body.ApplyImpulse(impulse, r, invM, invI);
            body.angularVelocity *= 0.98f;
        }
    }

    // Keeps the anchors at 'distance' like a spring of the given frequency (Box2D's soft distance joint).
    public class SpringJoint2D : AnchoredJoint2D
    {
        public bool autoConfigureDistance = true;
        public float distance = 1f;
        public float dampingRatio;
        public float frequency = 1f;
        bool _configured;

        internal override void Solve(Rigidbody2D body, float dt)
        {
            Vector2 pA = WorldPoint(anchor);
            if (!_configured)
            {
                _configured = true;
                if (autoConfigureConnectedAnchor)
                {
                    if (connectedBody != null)
                    {
                        Vector3 l = connectedBody.transform.InverseTransformPoint(new Vector3(pA.x, pA.y, 0f));
                        connectedAnchor = new Vector2(l.x, l.y);
                    }
                    else
                    {
                        connectedAnchor = pA;
                    }
                }
            }
            Vector2 pB = connectedAnchor;
            if (connectedBody != null)
            {
                Vector3 w = connectedBody.transform.TransformPoint(new Vector3(connectedAnchor.x, connectedAnchor.y, 0f));
                pB = new Vector2(w.x, w.y);
            }
            Vector2 u = pB - pA;
            float length = u.magnitude;
            if (autoConfigureDistance)
            {
                distance = length;
                autoConfigureDistance = false;
            }
            if (length < 0.005f)
            {
                return;
            }
            u /= length;
            Vector2 rA = pA - body.worldCenterOfMass;
            Vector2 rB = connectedBody != null ? pB - connectedBody.worldCenterOfMass : Vector2.zero;
            float invMA = body.InverseMass, invIA = body.InverseInertia;
            float invMB = connectedBody != null ? connectedBody.InverseMass : 0f;
            float invIB = connectedBody != null ? connectedBody.InverseInertia : 0f;
            float crA = rA.x * u.y - rA.y * u.x, crB = rB.x * u.y - rB.y * u.x;
            float invMass = invMA + invIA * crA * crA + invMB + invIB * crB * crB;
            if (invMass == 0f)
            {
                return;
            }
            float gamma, beta;
            Soft(1f / invMass, frequency, dampingRatio, dt, out gamma, out beta);
            if (frequency <= 0f)
            {
                beta = 0.2f / dt;
            }
            float effective = 1f / (invMass + gamma);
            Vector2 vB = connectedBody != null ? connectedBody.PointVelocity(rB) : Vector2.zero;
            float cdot = Vector2.Dot(u, vB - body.PointVelocity(rA));
            float impulse = -effective * (cdot + beta * (length - distance));
            Vector2 p = u * impulse;
            body.ApplyImpulse(-p, rA, invMA, invIA);
            if (connectedBody != null)
            {
                connectedBody.ApplyImpulse(p, rB, invMB, invIB);
            }
        }
    }
}
