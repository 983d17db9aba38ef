// Stand-in for Unity's legacy Animation: clips play for their length (no curves), and their events are sent to the GameObject.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; } = "";
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; } = "";
        public Object objectReferenceParameter { get; set; }
    }

    public class AnimationClip : Object
    {
        List<AnimationEvent> _events = new List<AnimationEvent>();

        // Settable in this stand-in: its clips carry no curves to measure the length from.
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }

        public AnimationEvent[] events
        {
            get { return _events.ToArray(); }
            set
            {
                _events = new List<AnimationEvent>(value);
                _events.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        internal List<AnimationEvent> eventList { get { return _events; } }
    }

    public class AnimationState
    {
        internal bool fresh;

        public string name { get; set; }
        public AnimationClip clip { get; internal set; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip.length; } }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
    }

    public class Animation : Behaviour
    {
        // The clips are what a copy keeps; the play states are built from them by the instance that plays
        // (an Instantiate copy has another instance id, so it builds fresh states, as in Unity).
        List<AnimationClip> m_Clips = new List<AnimationClip>();
        List<string> m_ClipNames = new List<string>();
        List<AnimationState> _stateList;
        List<string> _queue;
        int _builtBy;
        bool _started;

        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode = WrapMode.Default;

        List<AnimationState> States
        {
            get
            {
                if (_stateList == null || _builtBy != GetInstanceID())
                {
                    _builtBy = GetInstanceID();
                    _started = false;
                    _stateList = new List<AnimationState>();
                    _queue = new List<string>();
                    for (int i = 0; i < m_Clips.Count; i++)
                    {
                        _stateList.Add(new AnimationState { name = m_ClipNames[i], clip = m_Clips[i], wrapMode = m_Clips[i].wrapMode });
                    }
                }
                return _stateList;
            }
        }

        public AnimationState this[string name] { get { return States.Find(s => s.name == name); } }

        public bool isPlaying { get { return States.Exists(s => s.enabled); } }

        public void AddClip(AnimationClip clip, string newName)
        {
            int index = m_ClipNames.IndexOf(newName);
            if (index >= 0)
            {
                m_ClipNames.RemoveAt(index);
                m_Clips.RemoveAt(index);
            }
            m_ClipNames.Add(newName);
            m_Clips.Add(clip);
            States.RemoveAll(s => s.name == newName);
            States.Add(new AnimationState { name = newName, clip = clip, wrapMode = clip.wrapMode });
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState state = this[name];
            return state == null ? null : state.clip;
        }

        // Plays the default clip.
        public bool Play()
        {
            if (clip == null)
            {
                return false;
            }
            if (this[clip.name] == null)
            {
                AddClip(clip, clip.name);
            }
            return Play(clip.name);
        }

        // A state that is already playing goes on from its current time; the others of its layer (or all) stop.
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            _queue.Clear();
            Begin(state, mode);
            return true;
        }

        // Fades are instant in this stand-in.
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
        {
            Play(animation, mode);
        }

        // CompleteOthers starts the clip from its beginning once nothing else plays; PlayNow restarts it at once.
        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer)
        {
            // In this stub, PlayQueued hands back and queues the clip's own state. Unity instead
            // plays a duplicate of the state and destroys that copy once it finishes.
            AnimationState state = this[animation];
            if (state == null)
            {
                return null;
            }
            if (queue == QueueMode.PlayNow || !isPlaying)
            {
                StopState(state);
                Begin(state, mode);
            }
            else
            {
                _queue.Add(state.name);
            }
            return state;
        }

        /// <summary>
        /// The fadeLength argument is ignored here, so the queued clip switches in at once. Unity
        /// blends it in over fadeLength.
        /// </summary>
        public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer)
        {
            return PlayQueued(animation, queue, mode);
        }

        public void Stop()
        {
            States.ForEach(StopState);
            _queue.Clear();
        }

        void Begin(AnimationState state, PlayMode mode)
        {
            _started = true;
            foreach (AnimationState other in States)
            {
                if (other != state && (mode == PlayMode.StopAll || other.layer == state.layer))
                {
                    StopState(other);
                }
            }
            if (!state.enabled)
            {
                state.enabled = true;
                state.fresh = true;
            }
        }

        static void StopState(AnimationState state)
        {
            state.enabled = false;
            state.time = 0f;
        }

        // playAutomatically is applied on the component's first frame (there is no enable hook).
        internal override void EngineUpdate()
        {
            List<AnimationState> states = States;
            if (!_started)
            {
                _started = true;
                if (playAutomatically && !isPlaying)
                {
                    Play();
                }
            }
            float dt = Time.deltaTime;
            foreach (AnimationState state in states.ToArray())
            {
                if (!state.enabled)
                {
                    continue;
                }
                WrapMode mode = state.wrapMode != WrapMode.Default ? state.wrapMode : wrapMode;
                bool loop = mode == WrapMode.Loop || mode == WrapMode.PingPong;
                float from = state.time;
                state.time += dt * state.speed;
                AnimationEvents.Fire(gameObject, state.clip.eventList, from, state.time, state.length, loop, state.fresh, state.name);
                state.fresh = false;
                // Once/Default clips stop and rewind at their end; ClampForever ones stay playing.
                if (!loop && mode != WrapMode.ClampForever && state.time >= state.length)
                {
                    StopState(state);
                }
            }
            if (_queue.Count > 0 && !isPlaying)
            {
                AnimationState next = this[_queue[0]];
                _queue.RemoveAt(0);
                // A state taken from the queue always begins with StopSameLayer, because the mode
                // given to PlayQueued is not kept with it. Unity applies the PlayMode that was
                // passed in.
                Begin(next, PlayMode.StopSameLayer);
            }
        }
    }

    // Sends animation events to the MonoBehaviours of a GameObject, the way Unity's AnimationEvent calls its function.
    internal static class AnimationEvents
    {
        // Fires the events whose time lies in (from, to] ([from, to] when the playback just started),
        // counting every pass through a looping playback of the given length.
        internal static void Fire(GameObject target, IList<AnimationEvent> events, float from, float to, float length, bool loop, bool inclusive, string source)
        {
            if (events == null || events.Count == 0 || to < from)
            {
                return;
            }
            int first = loop && length > 0f ? Mathf.FloorToInt(from / length) : 0;
            int last = loop && length > 0f ? Mathf.FloorToInt(to / length) : 0;
            for (int k = first; k <= last; k++)
            {
                foreach (AnimationEvent e in new List<AnimationEvent>(events))
                {
                    float t = e.time + k * length;
                    if ((t > from || (inclusive && t == from)) && t <= to)
                    {
                        Send(target, e, source);
                    }
                }
            }
        }

        static void Send(GameObject target, AnimationEvent e, string source)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = FindMethod(behaviour.GetType(), e.functionName);
                if (method == null)
                {
                    continue;
                }
                ParameterInfo[] ps = method.GetParameters();
                object[] args = ps.Length == 0 ? null : new object[] { Argument(ps[0].ParameterType, e) };
                received = true;
                try
                {
                    method.Invoke(behaviour, args);
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
            if (!received)
            {
                Debug.LogError("'" + target.name + "' AnimationEvent '" + e.functionName + "' on animation '" + source + "' has no receiver! Are you missing a component?");
            }
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        static object Argument(Type type, AnimationEvent e)
        {
            if (type == typeof(float)) return e.floatParameter;
            if (type == typeof(int)) return e.intParameter;
            if (type.IsEnum) return Enum.ToObject(type, e.intParameter);
            if (type == typeof(string)) return e.stringParameter;
            if (type == typeof(AnimationEvent)) return e;
            if (typeof(Object).IsAssignableFrom(type) && type.IsInstanceOfType(e.objectReferenceParameter)) return e.objectReferenceParameter;
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
