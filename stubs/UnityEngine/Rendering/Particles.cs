// Stand-in for Unity's ParticleSystem: keeps its settings, emits, moves and ages real particle records (no drawing).
// World collisions (collision module enabled): each frame a live particle's path (as a point) is cast against the colliders of
// the collidesWith layers that are not triggers, 2D ones with Physics2D in the x,y plane in Collision2D mode, else 3D ones with
// Physics.Raycast. On the first hit the particle loses lifetimeLossMultiplier of its start lifetime (dies at 0), or else is
// reflected off the surface (Unity's default bounce 1, dampen 0). With sendCollisionMessages, the hit is recorded as a
// ParticleCollisionEvent for that collider's GameObject (GetCollisionEvents returns the current frame's ones), and once per
// frame per hit GameObject OnParticleCollision is sent to the system's GameObject (argument: the hit GameObject) and to the
// hit GameObject (argument: the system's GameObject), as in Unity.
// Triggers (trigger module enabled): after the move and collisions, each live particle (a sphere of half its start size) is
// tested against the module's 3-D colliders (Box/Sphere/Mesh shapes, via ClosestPoint); being inside any of them is its
// trigger state. Inside/Outside apply every frame, Enter/Exit on a change; Kill removes the particle, Callback records it
// for GetTriggerParticles (that frame) and sends OnParticleTrigger to the system's GameObject once that frame.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
    public enum ParticleSystemCollisionMode { Collision3D = 0, Collision2D = 1 }
    public enum ParticleSystemTriggerEventType { Inside = 0, Outside = 1, Enter = 2, Exit = 3 }
    public enum ParticleSystemOverlapAction { Ignore = 0, Kill = 1, Callback = 2 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin;
            public Color colorMax;
            public Gradient gradient;

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMax = color; colorMin = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }

            public Color color { get { return colorMax; } set { colorMax = value; } }

            // The colour a new particle gets; lerpFactor picks between the two colours (or the gradient position).
            public Color Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(colorMin, colorMax, lerpFactor);
                    case ParticleSystemGradientMode.Gradient:
                    case ParticleSystemGradientMode.TwoGradients:
                    // TwoGradients and RandomColor both read the single gradient at the normalized
                    // system time here; Unity picks between two gradients for TwoGradients and
                    // takes a random point on the gradient for RandomColor.
                    case ParticleSystemGradientMode.RandomColor: return gradient != null ? gradient.Evaluate(time) : Color.white;
                    default: return colorMax;
                }
            }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            internal bool m_InTrigger;
        }

        // No per-emission overrides are modelled: Emit(EmitParams, n) emits like Emit(n).
        public struct EmitParams {}

        public struct MainModule
        {
            internal ParticleSystem ps;
            public float duration { get { return ps.m_Duration; } set { ps.m_Duration = value; } }
            public bool loop { get { return ps.m_Loop; } set { ps.m_Loop = value; } }
            public bool playOnAwake { get { return ps.m_PlayOnAwake; } set { ps.m_PlayOnAwake = value; } }
            public float startLifetimeMultiplier { get { return ps.m_StartLifetime; } set { ps.m_StartLifetime = value; } }
            public float startSpeedMultiplier { get { return ps.m_StartSpeed; } set { ps.m_StartSpeed = value; } }
            public float startSizeMultiplier { get { return ps.m_StartSize; } set { ps.m_StartSize = value; } }
            public float gravityModifierMultiplier { get { return ps.m_GravityModifier; } set { ps.m_GravityModifier = value; } }
            public MinMaxGradient startColor { get { return ps.m_StartColor; } set { ps.m_StartColor = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return ps.m_SimulationSpace; } set { ps.m_SimulationSpace = value; } }
            public int maxParticles { get { return ps.m_MaxParticles; } set { ps.m_MaxParticles = value; } }
            public ParticleSystemStopAction stopAction { get { return ps.m_StopAction; } set { ps.m_StopAction = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem ps;
            public bool enabled { get { return ps.m_EmissionEnabled; } set { ps.m_EmissionEnabled = value; } }
            public float rateOverTimeMultiplier { get { return ps.m_RateOverTime; } set { ps.m_RateOverTime = value; } }
            public float rateOverDistanceMultiplier { get { return ps.m_RateOverDistance; } set { ps.m_RateOverDistance = value; } }
        }

        public struct ShapeModule
        {
            internal ParticleSystem ps;
            public float radius { get { return ps.m_ShapeRadius; } set { ps.m_ShapeRadius = value; } }
        }

        public struct CollisionModule
        {
            internal ParticleSystem ps;
            public bool enabled { get { return ps.m_CollisionEnabled; } set { ps.m_CollisionEnabled = value; } }
            public ParticleSystemCollisionMode mode { get { return ps.m_CollisionMode; } set { ps.m_CollisionMode = value; } }
            public LayerMask collidesWith { get { return ps.m_CollidesWith; } set { ps.m_CollidesWith = value; } }
            public float lifetimeLossMultiplier { get { return ps.m_LifetimeLoss; } set { ps.m_LifetimeLoss = value; } }
            public bool sendCollisionMessages { get { return ps.m_SendCollisionMessages; } set { ps.m_SendCollisionMessages = value; } }
        }

        public struct TriggerModule
        {
            internal ParticleSystem ps;
            public bool enabled { get { return ps.m_TriggerEnabled; } set { ps.m_TriggerEnabled = value; } }
            // Unity's fixed number of trigger collider slots.
            public int maxColliderCount { get { return 6; } }
            public void SetCollider(int index, Component collider)
            {
                Component[] slots = (Component[])ps.m_TriggerColliders.Clone();
                if (slots.Length < maxColliderCount) System.Array.Resize(ref slots, maxColliderCount);
                slots[index] = collider;
                ps.m_TriggerColliders = slots;
            }
            public ParticleSystemOverlapAction inside { get { return ps.m_TriggerInside; } set { ps.m_TriggerInside = value; } }
            public ParticleSystemOverlapAction outside { get { return ps.m_TriggerOutside; } set { ps.m_TriggerOutside = value; } }
            public ParticleSystemOverlapAction enter { get { return ps.m_TriggerEnter; } set { ps.m_TriggerEnter = value; } }
            public ParticleSystemOverlapAction exit { get { return ps.m_TriggerExit; } set { ps.m_TriggerExit = value; } }
        }

        public struct SubEmittersModule
        {
            internal ParticleSystem ps;
            /// <summary>
            /// Only the flag is stored: no sub-emitter is ever spawned here, while Unity starts its
            /// sub-systems on events such as birth, collision or death.
            /// </summary>
            public bool enabled { get { return ps.m_SubEmittersEnabled; } set { ps.m_SubEmittersEnabled = value; } }
        }

        // Settings (Unity's defaults for a new system).
        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Loop = true;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_StartLifetime = 5f;
        [SerializeField] private float m_StartSpeed = 5f;
        [SerializeField] private float m_StartSize = 1f;
        [SerializeField] private float m_GravityModifier;
        [SerializeField] private MinMaxGradient m_StartColor = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
        [SerializeField] private ParticleSystemSimulationSpace m_SimulationSpace;
        [SerializeField] private int m_MaxParticles = 1000;
        [SerializeField] private ParticleSystemStopAction m_StopAction;
        [SerializeField] private bool m_EmissionEnabled = true;
        [SerializeField] private float m_RateOverTime = 10f;
        [SerializeField] private float m_RateOverDistance;
        [SerializeField] private float m_ShapeRadius = 1f;
        [SerializeField] private bool m_CollisionEnabled;
        [SerializeField] private ParticleSystemCollisionMode m_CollisionMode;
        [SerializeField] private LayerMask m_CollidesWith = -1;
        [SerializeField] private float m_LifetimeLoss;
        [SerializeField] private bool m_SendCollisionMessages;
        [SerializeField] private bool m_TriggerEnabled;
        [SerializeField] private Component[] m_TriggerColliders = new Component[0];
        [SerializeField] private ParticleSystemOverlapAction m_TriggerInside = ParticleSystemOverlapAction.Kill;
        [SerializeField] private ParticleSystemOverlapAction m_TriggerOutside;
        [SerializeField] private ParticleSystemOverlapAction m_TriggerEnter;
        [SerializeField] private ParticleSystemOverlapAction m_TriggerExit;
        [SerializeField] private bool m_SubEmittersEnabled;

        private enum State { Stopped, Playing, Paused }

        // Live state, kept beside the component so copies made by Instantiate start fresh, as in Unity.
        private sealed class Runtime
        {
            internal readonly List<Particle> particles = new List<Particle>();
            internal State state;
            internal float time;
            internal float toEmit;
            internal Vector3 lastPosition;
            internal int lastUpdateFrame = int.MinValue;
            internal bool stopActionPending;
            internal readonly List<ParticleCollisionEvent> collisions = new List<ParticleCollisionEvent>();
            internal readonly List<Particle>[] triggered = { new List<Particle>(), new List<Particle>(), new List<Particle>(), new List<Particle>() };
        }

        private static readonly ConditionalWeakTable<ParticleSystem, Runtime> s_runtime = new ConditionalWeakTable<ParticleSystem, Runtime>();
        private Runtime rt { get { return s_runtime.GetValue(this, _ => new Runtime()); } }

        public MainModule main { get { return new MainModule { ps = this }; } }
        public EmissionModule emission { get { return new EmissionModule { ps = this }; } }
        public ShapeModule shape { get { return new ShapeModule { ps = this }; } }
        public CollisionModule collision { get { return new CollisionModule { ps = this }; } }
        public TriggerModule trigger { get { return new TriggerModule { ps = this }; } }
        public SubEmittersModule subEmitters { get { return new SubEmittersModule { ps = this }; } }

        // Unity's older shortcut to main.startColor.
        public Color startColor { get { return m_StartColor.color; } set { m_StartColor = value; } }

        public bool isPlaying { get { return rt.state == State.Playing; } }
        public bool isEmitting { get { return rt.state == State.Playing && (m_Loop || rt.time < m_Duration); } }
        public int particleCount { get { return rt.particles.Count; } }
        public float time { get { return rt.time; } }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                Runtime r = ps.rt;
                if (r.state == State.Stopped) r.time = 0f;
                if (r.state != State.Playing) r.lastPosition = ps.transform.position;
                r.state = State.Playing;
                r.stopActionPending = false;
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                Runtime r = ps.rt;
                bool wasRunning = r.state != State.Stopped;
                r.state = State.Stopped;
                r.toEmit = 0f;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) r.particles.Clear();
                if (wasRunning) r.stopActionPending = true;
                if (r.particles.Count == 0) ps.FinishStop();
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Family(withChildren)) ps.rt.particles.Clear();
        }

        public void Emit(int count)
        {
            Runtime r = rt;
            bool world = m_SimulationSpace == ParticleSystemSimulationSpace.World;
            Vector3 position = world ? transform.position : Vector3.zero;
            // Every particle starts at one point (the system's position in World space, the origin
            // otherwise) and moves along the forward axis at startSpeed; the shape radius is never
            // read, unlike Unity, which spreads emission positions and directions over the shape.
            Vector3 velocity = (world ? transform.forward : Vector3.forward) * m_StartSpeed;
            for (int i = 0; i < count && r.particles.Count < m_MaxParticles; i++)
            {
                r.particles.Add(new Particle
                {
                    position = position,
                    velocity = velocity,
                    startSize = m_StartSize,
                    startColor = m_StartColor.Evaluate(r.time / Mathf.Max(m_Duration, 0.0001f), Random.value),
                    startLifetime = m_StartLifetime,
                    remainingLifetime = m_StartLifetime,
                });
            }
        }

        public void Emit(EmitParams emitParams, int count) { Emit(count); }

        public int GetParticles(Particle[] particles)
        {
            int n = Mathf.Min(particles.Length, rt.particles.Count);
            rt.particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            rt.particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) rt.particles.Add(particles[i]);
        }

        // The particles of this frame's trigger pass that met the event type, when its action is Callback.
        public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
        {
            particles.Clear();
            particles.AddRange(rt.triggered[(int)type]);
            return particles.Count;
        }

        internal override void EngineUpdate()
        {
            Runtime r = rt;
            // Not updated last frame: the object was (re)activated, which clears the system and plays it on awake. A new
            // system keeps what was emitted into it before its first update.
            if (r.lastUpdateFrame < Time.frameCount - 1)
            {
                if (r.lastUpdateFrame != int.MinValue)
                {
                    r.particles.Clear();
                    r.state = State.Stopped;
                    r.stopActionPending = false;
                }
                if (m_PlayOnAwake) Play(false);
            }
            r.lastUpdateFrame = Time.frameCount;
            if (r.state == State.Paused) return;
            float dt = Time.deltaTime;

            if (r.state == State.Playing)
            {
                r.time += dt;
                if (r.time >= m_Duration && m_Loop && m_Duration > 0f) r.time %= m_Duration;
                if (r.time > m_Duration && !m_Loop) r.time = m_Duration;
                Vector3 position = transform.position;
                if (m_EmissionEnabled && isEmitting)
                {
                    r.toEmit += m_RateOverTime * dt + m_RateOverDistance * Vector3.Distance(position, r.lastPosition);
                    int n = (int)r.toEmit;
                    r.toEmit -= n;
                    Emit(n);
                }
                r.lastPosition = position;
            }

            // Fixed at -9.81 on y; Unity scales the project's Physics.gravity, so a changed
            // gravity setting has no effect on particles in this stub.
            Vector3 gravity = new Vector3(0f, -9.81f, 0f) * m_GravityModifier;
            r.collisions.Clear();
            for (int i = r.particles.Count - 1; i >= 0; i--)
            {
                Particle p = r.particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f)
                {
                    r.particles.RemoveAt(i);
                    continue;
                }
                p.velocity += gravity * dt;
                Vector3 from = p.position;
                p.position += p.velocity * dt;
                if (m_CollisionEnabled && !Collide(from, ref p))
                {
                    r.particles.RemoveAt(i);
                    continue;
                }
                r.particles[i] = p;
            }
            SendCollisionMessages();
            Trigger();

            if (r.state == State.Playing && !m_Loop && r.time >= m_Duration && r.particles.Count == 0)
            {
                r.state = State.Stopped;
                r.stopActionPending = true;
            }
            if (r.state == State.Stopped && r.particles.Count == 0) FinishStop();
        }

        // Casts the particle's step from 'from' to its position; false when the hit ends its life.
        private bool Collide(Vector3 from, ref Particle p)
        {
            bool local = m_SimulationSpace == ParticleSystemSimulationSpace.Local;
            Vector3 a = local ? transform.TransformPoint(from) : from;
            Vector3 b = local ? transform.TransformPoint(p.position) : p.position;
            Vector3 step = b - a;
            Component collider = null;
            Vector3 point = Vector3.zero, normal = Vector3.zero;
            if (m_CollisionMode == ParticleSystemCollisionMode.Collision2D)
            {
                Vector2 step2 = new Vector2(step.x, step.y);
                foreach (RaycastHit2D hit in Physics2D.RaycastAll(new Vector2(a.x, a.y), step2, step2.magnitude, m_CollidesWith))
                {
                    if (hit.collider.isTrigger) continue;
                    collider = hit.collider;
                    // The hit in the x,y plane, at the depth the particle had there.
                    float f = step2.sqrMagnitude > 0f ? hit.distance / step2.magnitude : 0f;
                    point = new Vector3(hit.point.x, hit.point.y, a.z + step.z * f);
                    normal = new Vector3(hit.normal.x, hit.normal.y, 0f);
                    break;
                }
            }
            else if (Physics.Raycast(a, step, out RaycastHit hit3, step.magnitude, m_CollidesWith, QueryTriggerInteraction.Ignore))
            {
                collider = hit3.collider;
                point = hit3.point;
                normal = hit3.normal;
            }
            if (collider == null) return true;
            // A start inside the collider has no surface normal: take the one against the motion.
            if (normal == Vector3.zero) normal = -step.normalized;
            Vector3 velocity = local ? transform.TransformDirection(p.velocity) : p.velocity;
            if (m_SendCollisionMessages)
            {
                rt.collisions.Add(new ParticleCollisionEvent { m_Intersection = point, m_Normal = normal, m_Velocity = velocity, m_ColliderComponent = collider });
            }
            p.remainingLifetime -= p.startLifetime * m_LifetimeLoss;
            if (p.remainingLifetime <= 0f) return false;
            velocity = Vector3.Reflect(velocity, normal);
            p.velocity = local ? transform.InverseTransformDirection(velocity) : velocity;
            p.position = local ? transform.InverseTransformPoint(point) : point;
            return true;
        }

        private void Trigger()
        {
            Runtime r = rt;
            foreach (List<Particle> list in r.triggered) list.Clear();
            if (!m_TriggerEnabled) return;
            bool local = m_SimulationSpace == ParticleSystemSimulationSpace.Local;
            bool callback = false;
            int kept = 0;
            for (int i = 0; i < r.particles.Count; i++)
            {
                Particle p = r.particles[i];
                bool was = p.m_InTrigger;
                p.m_InTrigger = InsideTrigger(local ? transform.TransformPoint(p.position) : p.position, p.startSize * 0.5f);
                bool kill = TriggerAction(p.m_InTrigger ? ParticleSystemTriggerEventType.Inside : ParticleSystemTriggerEventType.Outside, p, ref callback);
                if (p.m_InTrigger != was)
                {
                    kill |= TriggerAction(p.m_InTrigger ? ParticleSystemTriggerEventType.Enter : ParticleSystemTriggerEventType.Exit, p, ref callback);
                }
                if (!kill) r.particles[kept++] = p;
            }
            r.particles.RemoveRange(kept, r.particles.Count - kept);
            if (callback) gameObject.SendMessage("OnParticleTrigger", SendMessageOptions.DontRequireReceiver);
        }

        // Applies the action of the event to the particle; true when it kills it.
        private bool TriggerAction(ParticleSystemTriggerEventType type, Particle p, ref bool callback)
        {
            ParticleSystemOverlapAction action = type == ParticleSystemTriggerEventType.Inside ? m_TriggerInside
                : type == ParticleSystemTriggerEventType.Outside ? m_TriggerOutside : type == ParticleSystemTriggerEventType.Enter ? m_TriggerEnter : m_TriggerExit;
            if (action == ParticleSystemOverlapAction.Callback)
            {
                rt.triggered[(int)type].Add(p);
                callback = true;
            }
            return action == ParticleSystemOverlapAction.Kill;
        }

        private bool InsideTrigger(Vector3 point, float radius)
        {
            foreach (Component c in m_TriggerColliders)
            {
                Collider collider = c as Collider;
                if (collider != null && collider.IsQueryable && (collider.ClosestPoint(point) - point).sqrMagnitude <= radius * radius) return true;
            }
            return false;
        }

        private void SendCollisionMessages()
        {
            List<GameObject> hit = new List<GameObject>();
            foreach (ParticleCollisionEvent e in rt.collisions)
            {
                GameObject other = e.colliderComponent.gameObject;
                if (hit.Contains(other)) continue;
                hit.Add(other);
                gameObject.SendMessage("OnParticleCollision", other, SendMessageOptions.DontRequireReceiver);
                other.SendMessage("OnParticleCollision", gameObject, SendMessageOptions.DontRequireReceiver);
            }
        }

        // The collision events of the current frame against the given GameObject.
        internal int CollisionEvents(GameObject go, List<ParticleCollisionEvent> events)
        {
            events.Clear();
            foreach (ParticleCollisionEvent e in rt.collisions)
            {
                if (e.colliderComponent != null && e.colliderComponent.gameObject == go) events.Add(e);
            }
            return events.Count;
        }

        private void FinishStop()
        {
            Runtime r = rt;
            if (!r.stopActionPending) return;
            r.stopActionPending = false;
            // Callback has no branch, so nothing is sent; Unity calls OnParticleSystemStopped on
            // the scripts of the system's GameObject for that stop action.
            if (m_StopAction == ParticleSystemStopAction.Disable) gameObject.SetActive(false);
            else if (m_StopAction == ParticleSystemStopAction.Destroy) Destroy(gameObject);
        }

        private ParticleSystem[] Family(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }
    }

    public struct ParticleCollisionEvent
    {
        internal Vector3 m_Intersection;
        internal Vector3 m_Normal;
        internal Vector3 m_Velocity;
        internal Component m_ColliderComponent;
        public Vector3 intersection { get { return m_Intersection; } }
        public Vector3 normal { get { return m_Normal; } }
        public Vector3 velocity { get { return m_Velocity; } }
        public Component colliderComponent { get { return m_ColliderComponent; } }
    }

    public static class ParticlePhysicsExtensions
    {
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            return ps.CollisionEvents(go, collisionEvents);
        }
    }
}
