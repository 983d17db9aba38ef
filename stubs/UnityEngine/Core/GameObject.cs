// Stand-in for Unity's GameObject: active state, tag, layer, components, Find by name/tag, SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;
namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_ActiveInHierarchy;   // cached, kept by Host.RefreshActive
        internal bool m_IsAsset;             // part of a prefab: in no scene, gets no messages
        internal bool m_DontDestroyOnLoad;   // read on root objects
        string m_Tag = "Untagged";
        int m_Layer;

        public GameObject() : this("New Game Object") {}

        public GameObject(string name) : this(name, true)
        {
            m_ActiveInHierarchy = true;
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            for (int i = 0; i < components.Length; i++)
                AddComponent(components[i]);
        }

        // Not yet active in the hierarchy: the caller (Instantiate) activates it with Host.RefreshActive.
        internal GameObject(string name, bool activeSelf)
        {
            m_Name = name;
            m_ActiveSelf = activeSelf;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Host.RegisterObject(this);
            Host.RegisterComponent(m_Transform);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_Transform; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy { get { return m_ActiveInHierarchy; } }
        /// <summary>
        /// Any string is stored as the tag in this stub. Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        /// <summary>
        /// Any int is stored as the layer here. Unity logs an error and rejects values outside 0 to
        /// 31.
        /// </summary>
        public int layer { get { return m_Layer; } set { m_Layer = value; } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
                return;
            m_ActiveSelf = value;
            Host.RefreshActive(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return AddComponent(componentType, true);
        }

        internal Component AddComponent(Type componentType, bool activate)
        {
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                AddRequired(rc.m_Type0, activate);
                AddRequired(rc.m_Type1, activate);
            }
            // No check for DisallowMultipleComponent is made, so a second such component is added.
            // Unity refuses the add and returns null.
            Component c = (Component)ObjectCopier.New(componentType);
            c.m_GameObject = this;
            m_Components.Add(c);
            Host.RegisterComponent(c);
            if (c is MonoBehaviour)
                ObjectCopier.ApplyDefaults(c);
            if (activate && m_ActiveInHierarchy)
                Host.ActivateComponents(new List<Component> { c });
            return c;
        }

        // Unity cannot add its abstract native kinds (Collider, Renderer...), so a requirement of one is only checked.
        void AddRequired(Type t, bool activate)
        {
            if (t == null || t.IsAbstract || GetComponent(t) != null)
                return;
            if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(Collider) || t == typeof(Collider2D) || t == typeof(Renderer))
                return;
            AddComponent(t, activate);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            for (int i = 0; i < m_Components.Count; i++)
                if (type.IsInstanceOfType(m_Components[i]) && !m_Components[i].m_Destroyed)
                    return m_Components[i];
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            for (int i = 0; i < m_Components.Count; i++)
                if (m_Components[i] is T && !m_Components[i].m_Destroyed)
                    list.Add((T)(object)m_Components[i]);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            Collect(type, list, includeInactive, true, false);
            return list.Count > 0 ? list[0] : null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<Component> list = new List<Component>();
            Collect(typeof(T), list, includeInactive, true, true);
            T[] result = new T[list.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = (T)(object)list[i];
            return result;
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
                if (t.gameObject.m_ActiveInHierarchy)
                {
                    Component c = t.gameObject.GetComponent(type);
                    if (c != null)
                        return c;
                }
            return null;
        }

        // Depth-first, this object first.
        internal void Collect(Type type, List<Component> list, bool includeInactive, bool recurse, bool all)
        {
            if (includeInactive || m_ActiveInHierarchy)
            {
                for (int i = 0; i < m_Components.Count; i++)
                {
                    if (type.IsInstanceOfType(m_Components[i]) && !m_Components[i].m_Destroyed)
                    {
                        list.Add(m_Components[i]);
                        if (!all)
                            return;
                    }
                }
            }
            if (!recurse)
                return;
            List<Transform> children = m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++)
            {
                children[i].gameObject.Collect(type, list, includeInactive, true, all);
                if (!all && list.Count > 0)
                    return;
            }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in Host.LiveGameObjects())
                {
                    if (root.m_Transform.parent != null || root.name != first)
                        continue;
                    Transform t = slash < 0 ? root.m_Transform : root.m_Transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.m_ActiveInHierarchy)
                        return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Host.LiveGameObjects())
                if (go.m_ActiveInHierarchy && go.m_Name == name)
                    return go;
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that no object carries gives null here, even when it is not a defined tag.
            // Unity throws for a tag that is not defined.
            foreach (GameObject go in Host.LiveGameObjects())
                if (go.m_ActiveInHierarchy && go.m_Tag == tag)
                    return go;
            return null;
        }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // Calls the named method (public or not, no parameter or one that accepts value) on every script here.
        bool Deliver(string methodName, object value)
        {
            if (!m_ActiveInHierarchy)
                return false;
            bool received = false;
            foreach (Component c in m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed)
                    continue;
                MethodInfo m = ScriptInfo.FindMethod(mb.GetType(), methodName, value);
                if (m == null)
                    continue;
                received = true;
                ParameterInfo[] ps = m.GetParameters();
                Host.Call(mb, m, ps.Length == 0 ? null : new object[] { value });
            }
            return received;
        }
    }
}
