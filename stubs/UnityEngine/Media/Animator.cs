// Stand-in for Unity's Animator: runs a controller given as plain data (states with a length, transitions, events).
//
// How scene builders describe a controller (no editor assets; transitions are instant):
//   var c = new RuntimeAnimatorController { name = "Sheet" };
//   c.parameters.Add(new AnimatorControllerParameter { name = "switchSheetTrigger", type = AnimatorControllerParameterType.Trigger });
//   c.parameters.Add(new AnimatorControllerParameter { name = "isPullingOut", type = AnimatorControllerParameterType.Bool });
//   var layer = new RuntimeAnimatorController.Layer { name = "Base Layer", defaultState = "idle" };
//   layer.states.Add(new RuntimeAnimatorController.State { name = "idle", length = 2f, loop = true });
//   layer.states.Add(new RuntimeAnimatorController.State { name = "switch_sheet", length = 0.5f,
//       events = { new AnimationEvent { time = 0.25f, functionName = "SwitchSheet" } },
//       behaviours = { ScriptableObject.CreateInstance<SomeStateMachineBehaviour>() } });
//   layer.transitions.Add(new RuntimeAnimatorController.Transition { from = "Any", to = "switch_sheet",
//       conditions = { new RuntimeAnimatorController.Condition { parameter = "switchSheetTrigger" } } });   // mode If
//   layer.transitions.Add(new RuntimeAnimatorController.Transition { from = "switch_sheet", to = "idle", hasExitTime = true, exitTime = 1f });
//   c.layers.Add(layer);
//   animator.runtimeAnimatorController = c;
// Any-state transitions are checked first, then the current state's, in list order; one transition per layer and frame;
// the triggers a transition tests are consumed. Events (time in seconds into the state) call the function by name on the
// Animator's GameObject. Each Animator gets its own copies of the state's behaviours. State curves (Transform local
// position/scale) are sampled each frame before LateUpdate; as with Write Defaults, a property the current state does not
// animate returns to its value when the Animator was bound.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name = "";
        public AnimatorControllerParameterType type = AnimatorControllerParameterType.Float;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;
        public int nameHash { get { return Animator.StringToHash(name); } }
    }

    public class RuntimeAnimatorController : Object
    {
        public enum ConditionMode { If = 1, IfNot = 2, Greater = 3, Less = 4, Equals = 6, NotEqual = 7 }

        public class Condition
        {
            public string parameter = "";
            public ConditionMode mode = ConditionMode.If;
            public float threshold;
        }

        public class Transition
        {
            public string from = "Any";
            public string to = "";
            public bool hasExitTime;
            public float exitTime = 1f;                 // normalized time of the source state
            public bool canTransitionToSelf = true;     // for "Any" transitions, as in Unity
            public List<Condition> conditions = new List<Condition>();
        }

        public class State
        {
            public string name = "";
            public float length = 1f;                   // seconds at speed 1
            public bool loop;
            public float speed = 1f;
            public string speedParameter;               // optional float parameter multiplying the speed
            public List<AnimationEvent> events = new List<AnimationEvent>();
            public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
            public List<CurveBinding> curves = new List<CurveBinding>();
        }

        // A clip curve: path of the Transform below the Animator ("" for its own), property as Unity serializes it
        // ("m_LocalPosition.x", "m_LocalScale.z"), the value over seconds into the state.
        public class CurveBinding
        {
            public string path = "";
            public string propertyName = "";
            public AnimationCurve curve;
        }

        public class Layer
        {
            public string name = "Base Layer";
            public string defaultState = "";
            public List<State> states = new List<State>();
            public List<Transition> transitions = new List<Transition>();
        }

        public List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
        public List<Layer> layers = new List<Layer>();
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop { get; internal set; }

        public bool IsName(string name) { return Animator.StringToHash(name) == fullPathHash || Animator.StringToHash(name) == shortNameHash; }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {}
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {}
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {}
    }

    public class Animator : Behaviour
    {
        class LayerRun
        {
            public RuntimeAnimatorController.Layer data;
            public RuntimeAnimatorController.State state;
            public float time;
            public bool entered, fresh;
        }

        static readonly Dictionary<string, int> _hashes = new Dictionary<string, int>();
        static readonly Dictionary<int, string> _hashNames = new Dictionary<int, string>();

        // The run state is built from the controller by the instance that runs it (Bind): an Instantiate copy has
        // another instance id, so it starts afresh with its own behaviours, as in Unity.
        RuntimeAnimatorController m_Controller;
        Dictionary<int, AnimatorControllerParameter> _paramDefs;
        Dictionary<int, float> _values;
        Dictionary<RuntimeAnimatorController.State, List<StateMachineBehaviour>> _behaviours;
        LayerRun[] _layers;
        int _boundBy;
        Dictionary<string, float> _curveDefaults;

        public float speed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; _layers = null; } }

        // CRC-32 of the UTF-8 name: stable across runs.
        public static int StringToHash(string name)
        {
            int hash;
            if (!_hashes.TryGetValue(name, out hash))
            {
                uint crc = 0xFFFFFFFFu;
                foreach (byte b in Encoding.UTF8.GetBytes(name))
                {
                    crc ^= b;
                    for (int k = 0; k < 8; k++)
                    {
                        crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                    }
                }
                hash = (int)~crc;
                _hashes[name] = hash;
                _hashNames[hash] = name;
            }
            return hash;
        }

        public void SetTrigger(string name) { SetValue(StringToHash(name), 1f); }
        public void SetTrigger(int id) { SetValue(id, 1f); }
        public void ResetTrigger(string name) { SetValue(StringToHash(name), 0f); }
        public void ResetTrigger(int id) { SetValue(id, 0f); }
        public void SetBool(string name, bool value) { SetValue(StringToHash(name), value ? 1f : 0f); }
        public void SetBool(int id, bool value) { SetValue(id, value ? 1f : 0f); }
        /// <summary>
        /// Integer parameters share the float store in this stub, so a value above 16777216 in
        /// magnitude may read back rounded, whereas Unity keeps integer parameters exact.
        /// </summary>
        public void SetInteger(string name, int value) { SetValue(StringToHash(name), value); }
        public void SetInteger(int id, int value) { SetValue(id, value); }
        public int GetInteger(string name) { return (int)GetValue(StringToHash(name)); }
        public int GetInteger(int id) { return (int)GetValue(id); }
        public void SetFloat(string name, float value) { SetValue(StringToHash(name), value); }
        public void SetFloat(int id, float value) { SetValue(id, value); }
        public float GetFloat(string name) { return GetValue(StringToHash(name)); }
        public float GetFloat(int id) { return GetValue(id); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return Bind() && layerIndex < _layers.Length ? Info(_layers[layerIndex]) : new AnimatorStateInfo();
        }

        // Transitions are instant, so there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }

        // normalizedTime -Infinity: start the state from its beginning, or let it go on if it is the current one.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (!Bind())
            {
                return;
            }
            for (int i = 0; i < _layers.Length; i++)
            {
                if (layer != -1 && layer != i)
                {
                    continue;
                }
                LayerRun run = _layers[i];
                RuntimeAnimatorController.State state = run.data.states.Find(s => StringToHash(s.name) == stateNameHash || StringToHash(run.data.name + "." + s.name) == stateNameHash);
                if (state == null)
                {
                    continue;
                }
                if (state != run.state || !float.IsNegativeInfinity(normalizedTime))
                {
                    Enter(i, state, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * state.length);
                }
                return;
            }
            Debug.LogWarning("Animator.GotoState: State could not be found");
        }

        internal override void EngineUpdate()
        {
            if (!Bind())
            {
                return;
            }
            float dt = Time.deltaTime * speed;
            for (int i = 0; i < _layers.Length; i++)
            {
                LayerRun run = _layers[i];
                if (run.state == null)
                {
                    continue;
                }
                if (!run.entered)
                {
                    Enter(i, run.state, run.time);
                }
                RuntimeAnimatorController.State state = run.state;
                float stateSpeed = state.speed * (string.IsNullOrEmpty(state.speedParameter) ? 1f : GetValue(StringToHash(state.speedParameter)));
                float from = run.time;
                run.time += dt * stateSpeed;
                AnimationEvents.Fire(gameObject, state.events, from, run.time, state.length, state.loop, run.fresh, state.name);
                run.fresh = false;
                if (run.state != state)
                {
                    continue;   // an event switched the state
                }
                foreach (StateMachineBehaviour b in Behaviours(state))
                {
                    b.OnStateUpdate(this, Info(run), i);
                }
                RuntimeAnimatorController.Transition t = FindTransition(run, from, run.time);
                if (t != null)
                {
                    foreach (RuntimeAnimatorController.Condition c in t.conditions)
                    {
                        AnimatorControllerParameter def;
                        if (_paramDefs.TryGetValue(StringToHash(c.parameter), out def) && def.type == AnimatorControllerParameterType.Trigger)
                        {
                            _values[def.nameHash] = 0f;     // the transition consumes its triggers
                        }
                    }
                    Enter(i, run.data.states.Find(s => s.name == t.to), 0f);
                }
            }
            SampleCurves();
        }

        // Each curve-bound property takes the value of the first layer whose current state animates it, else its default.
        void SampleCurves()
        {
            if (_curveDefaults == null)
            {
                _curveDefaults = new Dictionary<string, float>();
                foreach (RuntimeAnimatorController.Layer layer in m_Controller.layers)
                {
                    foreach (RuntimeAnimatorController.State state in layer.states)
                    {
                        foreach (RuntimeAnimatorController.CurveBinding c in state.curves)
                        {
                            _curveDefaults[c.path + "|" + c.propertyName] = CurveProperty(c.path, c.propertyName, float.NaN);
                        }
                    }
                }
            }
            foreach (KeyValuePair<string, float> d in _curveDefaults)
            {
                float value = d.Value;
                foreach (LayerRun run in _layers)
                {
                    RuntimeAnimatorController.CurveBinding c = run.state == null ? null : run.state.curves.Find(x => x.path + "|" + x.propertyName == d.Key);
                    if (c != null)
                    {
                        value = c.curve.Evaluate(run.state.loop && run.state.length > 0f ? Mathf.Repeat(run.time, run.state.length) : run.time);
                        break;
                    }
                }
                string[] key = d.Key.Split('|');
                CurveProperty(key[0], key[1], value);
            }
        }

        // Reads (value NaN) or writes a Transform's m_LocalPosition.x/y/z or m_LocalScale.x/y/z; returns the value before.
        float CurveProperty(string path, string propertyName, float value)
        {
            Transform t = path == "" ? transform : transform.Find(path);
            int axis = propertyName.Length > 2 ? "xyz".IndexOf(propertyName[propertyName.Length - 1]) : -1;
            bool scale = propertyName.StartsWith("m_LocalScale.");
            // A curve on any other property, such as local rotation or a material value, is
            // neither read nor written in this stub (its recorded default is 0), whereas Unity's
            // clips animate any bound property.
            if (t == null || axis < 0 || (!scale && !propertyName.StartsWith("m_LocalPosition.")))
            {
                return 0f;
            }
            Vector3 v = scale ? t.localScale : t.localPosition;
            float old = v[axis];
            if (!float.IsNaN(value))
            {
                v[axis] = value;
                if (scale)
                {
                    t.localScale = v;
                }
                else
                {
                    t.localPosition = v;
                }
            }
            return old;
        }

        bool Bind()
        {
            if (m_Controller == null || (_layers != null && _boundBy == GetInstanceID()))
            {
                return m_Controller != null;
            }
            _boundBy = GetInstanceID();
            _paramDefs = new Dictionary<int, AnimatorControllerParameter>();
            _values = new Dictionary<int, float>();
            _behaviours = new Dictionary<RuntimeAnimatorController.State, List<StateMachineBehaviour>>();
            _curveDefaults = null;
            foreach (AnimatorControllerParameter p in m_Controller.parameters)
            {
                _paramDefs[p.nameHash] = p;
                _values[p.nameHash] = p.type == AnimatorControllerParameterType.Float ? p.defaultFloat
                    : p.type == AnimatorControllerParameterType.Int ? p.defaultInt : (p.defaultBool ? 1f : 0f);
            }
            _layers = new LayerRun[m_Controller.layers.Count];
            for (int i = 0; i < _layers.Length; i++)
            {
                RuntimeAnimatorController.Layer data = m_Controller.layers[i];
                _layers[i] = new LayerRun { data = data, state = data.states.Find(s => s.name == data.defaultState), fresh = true };
            }
            return true;
        }

        void Enter(int layerIndex, RuntimeAnimatorController.State state, float time)
        {
            LayerRun run = _layers[layerIndex];
            if (run.entered && run.state != null)
            {
                foreach (StateMachineBehaviour b in Behaviours(run.state))
                {
                    b.OnStateExit(this, Info(run), layerIndex);
                }
            }
            run.state = state;
            run.time = time;
            run.entered = true;
            run.fresh = true;
            if (state != null)
            {
                foreach (StateMachineBehaviour b in Behaviours(state))
                {
                    b.OnStateEnter(this, Info(run), layerIndex);
                }
            }
        }

        RuntimeAnimatorController.Transition FindTransition(LayerRun run, float from, float to)
        {
            float fromN = run.state.length > 0f ? from / run.state.length : 1f, toN = run.state.length > 0f ? to / run.state.length : 1f;
            foreach (string source in new[] { "Any", run.state.name })
            {
                foreach (RuntimeAnimatorController.Transition t in run.data.transitions)
                {
                    if (t.from != source || (source == "Any" && !t.canTransitionToSelf && t.to == run.state.name))
                    {
                        continue;
                    }
                    // Exit time: a looping state offers it once per loop, as the fraction is passed; otherwise once reached.
                    float pass = Mathf.Floor(toN - t.exitTime) + t.exitTime;
                    bool exitReached = run.state.loop && t.exitTime < 1f ? pass >= t.exitTime && pass > fromN : toN >= t.exitTime;
                    if ((!t.hasExitTime || exitReached) && t.conditions.TrueForAll(Holds))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        bool Holds(RuntimeAnimatorController.Condition c)
        {
            float v = GetValue(StringToHash(c.parameter));
            switch (c.mode)
            {
                case RuntimeAnimatorController.ConditionMode.If: return v != 0f;
                case RuntimeAnimatorController.ConditionMode.IfNot: return v == 0f;
                case RuntimeAnimatorController.ConditionMode.Greater: return v > c.threshold;
                case RuntimeAnimatorController.ConditionMode.Less: return v < c.threshold;
                case RuntimeAnimatorController.ConditionMode.Equals: return v == c.threshold;
                default: return v != c.threshold;
            }
        }

        List<StateMachineBehaviour> Behaviours(RuntimeAnimatorController.State state)
        {
            List<StateMachineBehaviour> list;
            if (!_behaviours.TryGetValue(state, out list))
            {
                list = state.behaviours.ConvertAll(b => Object.Instantiate(b));
                _behaviours[state] = list;
            }
            return list;
        }

        AnimatorStateInfo Info(LayerRun run)
        {
            RuntimeAnimatorController.State s = run.state;
            return s == null ? new AnimatorStateInfo() : new AnimatorStateInfo { fullPathHash = StringToHash(run.data.name + "." + s.name),
                shortNameHash = StringToHash(s.name), normalizedTime = s.length > 0f ? run.time / s.length : 1f, length = s.length, speed = s.speed, loop = s.loop };
        }

        void SetValue(int id, float value)
        {
            if (!Bind())
            {
                Debug.LogWarning("Animator is not playing an AnimatorController");
            }
            else if (_paramDefs.ContainsKey(id))
            {
                _values[id] = value;
            }
            else
            {
                string name;
                Debug.LogWarning("Parameter '" + (_hashNames.TryGetValue(id, out name) ? name : "Hash " + id) + "' does not exist.");
            }
        }

        float GetValue(int id) { float value; return Bind() && _values.TryGetValue(id, out value) ? value : 0f; }
    }
}
