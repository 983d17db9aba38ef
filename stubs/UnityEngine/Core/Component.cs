// Stand-in for Unity's Component, Behaviour and MonoBehaviour (messages found by name, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.m_Transform; } }
        /// <summary>
        /// Assigning a tag goes straight through to the GameObject, so any string is accepted here.
        /// Unity throws when the tag is not defined in the project.
        /// </summary>
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

        // Called by the frame loop for every enabled component of an active object:
        // EngineUpdate after all Update messages and before LateUpdate; EngineFixedUpdate after FixedUpdate messages.
        internal virtual void EngineUpdate() {}
        internal virtual void EngineFixedUpdate() {}
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null)
                {
                    if (value)
                        Host.EnableScript(mb);
                    else
                        Host.DisableScript(mb);
                }
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject.m_ActiveInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal ScriptInfo m_Info;
        internal int m_Order;
        internal long m_Seq;          // creation order, breaks ties of execution order
        internal bool m_Awoken;
        internal bool m_EnableCalled;  // OnEnable ran and OnDisable has not yet
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = ScriptInfo.FindMethod(GetType(), methodName, value);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value });
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, routine, null, null); }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, null, routine, null); }
        public void StopCoroutine(string methodName) { Coroutines.Stop(this, null, null, methodName); }
        public void StopAllCoroutines() { Coroutines.StopAll(this); }

        /// <summary>
        /// Only a one-shot Invoke is offered on this stub. Unity's MonoBehaviour also has
        /// InvokeRepeating, CancelInvoke and IsInvoking.
        /// </summary>
        public void Invoke(string methodName, float time) { Coroutines.AddInvoke(this, methodName, time, -1f); }
    }

    // The messages a script type declares (public or not, on the class or a base class), found once per type.
    internal sealed class ScriptInfo
    {
        static readonly Dictionary<Type, ScriptInfo> s_Cache = new Dictionary<Type, ScriptInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public int order;
        public MethodInfo awake, onEnable, start, fixedUpdate, update, lateUpdate, onGUI, onDisable, onDestroy;
        public MethodInfo onApplicationPause, onApplicationQuit;
        public bool engineUpdate, engineFixedUpdate;

        public static ScriptInfo Get(Type type)
        {
            ScriptInfo info;
            if (s_Cache.TryGetValue(type, out info))
                return info;
            info = new ScriptInfo();
            DefaultExecutionOrder attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
            info.order = attr != null ? attr.order : 0;
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                info.awake = Message(type, "Awake", null);
                info.onEnable = Message(type, "OnEnable", null);
                info.start = Message(type, "Start", null);
                info.fixedUpdate = Message(type, "FixedUpdate", null);
                info.update = Message(type, "Update", null);
                info.lateUpdate = Message(type, "LateUpdate", null);
                info.onGUI = Message(type, "OnGUI", null);
                info.onDisable = Message(type, "OnDisable", null);
                info.onDestroy = Message(type, "OnDestroy", null);
                info.onApplicationPause = Message(type, "OnApplicationPause", typeof(bool));
                info.onApplicationQuit = Message(type, "OnApplicationQuit", null);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                BindingFlags nonPublic = BindingFlags.Instance | BindingFlags.NonPublic;
                info.engineUpdate = type.GetMethod("EngineUpdate", nonPublic).DeclaringType != typeof(Component);
                info.engineFixedUpdate = type.GetMethod("EngineFixedUpdate", nonPublic).DeclaringType != typeof(Component);
            }
            s_Cache[type] = info;
            return info;
        }

        // The most derived script method of that name taking no parameter (or the one given).
        static MethodInfo Message(Type type, string name, Type arg)
        {
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                        continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (arg == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType == arg)
                        return m;
                }
            }
            return null;
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object);
        }

        // For SendMessage, StartCoroutine(string) and Invoke: a method taking nothing, or one parameter that accepts value.
        public static MethodInfo FindMethod(Type type, string name, object value)
        {
            MethodInfo none = null;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                        continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && value != null && ps[0].ParameterType.IsInstanceOfType(value))
                        return m;
                    if (ps.Length == 1 && value == null && !ps[0].ParameterType.IsValueType)
                        return m;
                    if (ps.Length == 0 && none == null)
                        none = m;
                }
            }
            return none;
        }
    }
}
