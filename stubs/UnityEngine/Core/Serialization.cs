// Stand-in for Unity's serializer as Instantiate, AddComponent and CreateInstance use it: deep copy and serialized defaults.
//
// Script classes (outside the UnityEngine namespaces) are copied the way Unity serializes them: public or
// [SerializeField] instance fields, not [NonSerialized] or readonly, of serializable kinds (primitives, enums, strings,
// UnityEngine structs, Object references, AnimationCurve/Gradient/GUIStyle/UnityEvent, [Serializable] classes and
// structs, 1-D arrays and List<T> of those), by their declared type, nesting at most 10 deep; null arrays, lists,
// strings and [Serializable] class values come out empty/new. The stand-in engine's own classes (components, Mesh,
// Material...) keep their state in ordinary fields, so all their fields are copied: Object references remapped,
// arrays, lists, dictionaries, sets, curves and [Serializable] values copied, other class instances shared.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
namespace UnityEngine
{
    internal static class ObjectCopier
    {
        const int MaxDepth = 10;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        struct Field
        {
            public FieldInfo info;
            public bool engine;   // declared by an engine type: copied whole
        }

        static readonly Dictionary<Type, Field[]> s_Fields = new Dictionary<Type, Field[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_AllFields = new Dictionary<Type, FieldInfo[]>();
        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        static bool IsEngine(Type t)
        {
            string ns = t.Namespace;
            return ns != null && (ns == "UnityEngine" || ns.StartsWith("UnityEngine.", StringComparison.Ordinal));
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        static Type ElementType(Type t)
        {
            return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        }

        static bool IsEngineSerializableClass(Type t)
        {
            return t == typeof(AnimationCurve) || t == typeof(Gradient) || t == typeof(GUIStyle)
                || (t.Namespace == "UnityEngine.Events" && t.Name.StartsWith("UnityEvent", StringComparison.Ordinal))
                || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray || IsList(t))
            {
                if (t.IsArray && t.GetArrayRank() != 1)
                    return false;
                Type e = ElementType(t);
                return !e.IsArray && !IsList(e) && IsSerializableType(e);
            }
            // Abstract and interface field types are never copied. This stub has no
            // [SerializeReference], with which Unity copies such fields too.
            if (t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition || t.IsPointer || typeof(Delegate).IsAssignableFrom(t))
                return false;
            if (IsEngine(t))
                return t.IsValueType || IsEngineSerializableClass(t);
            string ns = t.Namespace;
            if (ns != null && (ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal)))
                return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsStop(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
                || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform);
        }

        // The fields Instantiate copies for a component, ScriptableObject or serializable value of this type.
        static Field[] Fields(Type type)
        {
            Field[] fields;
            if (s_Fields.TryGetValue(type, out fields))
                return fields;
            List<Field> list = new List<Field>();
            for (Type t = type; !IsStop(t); t = t.BaseType)
            {
                bool engine = IsEngine(t);
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (engine || (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly && IsSerializableType(f.FieldType))
                        list.Add(new Field { info = f, engine = engine });
                }
            }
            fields = list.ToArray();
            s_Fields[type] = fields;
            return fields;
        }

        // Every instance field below `stop` (for engine classes and assets copied whole).
        static FieldInfo[] AllFields(Type type, Type stop)
        {
            FieldInfo[] fields;
            if (s_AllFields.TryGetValue(type, out fields))
                return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetFields(Declared));
            fields = list.ToArray();
            s_AllFields[type] = fields;
            return fields;
        }

        // ---- serialized defaults (AddComponent, CreateInstance) ----

        public static void ApplyDefaults(object obj)
        {
            ApplyDefaults(obj, obj.GetType(), 0);
        }

        static void ApplyDefaults(object obj, Type type, int depth)
        {
            foreach (Field f in Fields(type))
            {
                if (f.engine)
                    continue;
                object v = f.info.GetValue(obj);
                object nv = Default(v, f.info.FieldType, depth);
                if (!ReferenceEquals(v, nv) || f.info.FieldType.IsValueType)
                    f.info.SetValue(obj, nv);
            }
        }

        static object Default(object v, Type t, int depth)
        {
            if (t == typeof(string))
                return v ?? "";
            if (t.IsPrimitive || t.IsEnum || typeof(Object).IsAssignableFrom(t))
                return v;
            if (t.IsArray || IsList(t))
            {
                Type e = ElementType(t);
                if (v == null)
                    return t.IsArray ? Array.CreateInstance(e, 0) : New(t);
                IList list = (IList)v;
                for (int i = 0; i < list.Count; i++)
                    list[i] = Default(list[i], e, depth);
                return v;
            }
            if (IsEngine(t))
                return v == null && !t.IsValueType ? New(t) : v;
            if (v == null)
            {
                if (depth >= MaxDepth)
                    return null;
                v = New(t);
            }
            ApplyDefaults(v, t, depth + 1);
            return v;
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original, Transform parent, bool worldSpace, bool setPose, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (go == null && comp == null)
                return CloneAsset(original);

            GameObject srcRoot = go != null ? go : comp.m_GameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> sources = new List<Component>();
            GameObject root = CloneTree(srcRoot, parent, map, sources);
            root.m_Name = srcRoot.m_Name + "(Clone)";

            Transform src = srcRoot.m_Transform, dst = root.m_Transform;
            if (setPose)
            {
                dst.position = position;
                dst.rotation = rotation;
            }
            else if (parent == null || worldSpace)
            {
                dst.position = src.position;
                dst.rotation = src.rotation;
                if (parent == null)
                    dst.m_LocalScale = src.lossyScale;
            }

            foreach (Component c in sources)
                CopyFields(c, map[c], c.GetType(), map, 0);
            if (parent != null && parent.m_GameObject.m_IsAsset)
                Host.SetAsset(root, true);
            else
                Host.RefreshActive(root);
            return go != null ? root : map[comp];
        }

        // Objects and components first (no fields yet), so references inside the tree can be remapped.
        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> sources)
        {
            GameObject dst = new GameObject(src.m_Name, src.m_ActiveSelf);
            dst.tag = src.tag;
            dst.layer = src.layer;
            Transform st = src.m_Transform, dt = dst.m_Transform;
            dt.m_LocalPosition = st.m_LocalPosition;
            dt.m_LocalRotation = st.m_LocalRotation;
            dt.m_LocalScale = st.m_LocalScale;
            if (parent != null)
            {
                dt.m_Parent = parent;
                parent.m_Children.Add(dt);
            }
            map[src] = dst;
            map[st] = dt;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                    continue;
                Component copy = (Component)New(c.GetType());
                copy.m_GameObject = dst;
                if (c is Behaviour)
                    ((Behaviour)copy).m_Enabled = ((Behaviour)c).m_Enabled;
                dst.m_Components.Add(copy);
                Host.RegisterComponent(copy);
                map[c] = copy;
                sources.Add(c);
            }
            foreach (Transform child in st.m_Children)
                CloneTree(child.m_GameObject, dt, map, sources);
            return dst;
        }

        static Object CloneAsset(Object original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            Type t = original.GetType();
            ScriptableObject so = original as ScriptableObject;
            if (so != null)
            {
                ScriptableObject copy = (ScriptableObject)New(t);
                map[so] = copy;
                CopyFields(so, copy, t, map, 0);
                copy.m_Name = so.m_Name + "(Clone)";
                Host.RegisterScriptableObject(copy);
                return copy;
            }
            Object clone = (Object)s_MemberwiseClone.Invoke(original, null);
            clone.m_InstanceID = Object.NextInstanceID();
            clone.m_Destroyed = false;
            clone.m_DestroyQueued = false;
            clone.m_Name = original.m_Name + "(Clone)";
            map[original] = clone;
            foreach (FieldInfo f in AllFields(t, typeof(Object)))
                f.SetValue(clone, CopyEngine(f.GetValue(original), map, 0));
            return clone;
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (Field f in Fields(type))
            {
                object v = f.info.GetValue(src);
                f.info.SetValue(dst, f.engine ? CopyEngine(v, map, depth) : CopyScript(v, f.info.FieldType, map, depth));
            }
        }

        static object Remap(Object o, Dictionary<Object, Object> map)
        {
            Object r;
            return (object)o != null && map.TryGetValue(o, out r) ? r : o;
        }

        // A serialized value of declared type t, as Unity's serializer would copy it.
        static object CopyScript(object v, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
                return Remap(v as Object, map);
            if (t == typeof(string))
                return v ?? "";
            if (t.IsPrimitive || t.IsEnum)
                return v;
            if (t.IsArray || IsList(t))
            {
                Type e = ElementType(t);
                IList source = v as IList;
                int n = source == null ? 0 : source.Count;
                IList copy = t.IsArray ? (IList)Array.CreateInstance(e, n) : (IList)New(t);
                for (int i = 0; i < n; i++)
                {
                    object item = CopyScript(source[i], e, map, depth);
                    if (t.IsArray)
                        copy[i] = item;
                    else
                        copy.Add(item);
                }
                return copy;
            }
            if (IsEngine(t))
            {
                if (t.IsValueType)
                    return v;
                return v == null ? New(t) : CopyEngine(v, map, depth);
            }
            if (depth >= MaxDepth)
                return t.IsValueType ? New(t) : null;
            object result = New(t);
            if (v == null)
                ApplyDefaults(result, t, depth + 1);
            else
                CopyFields(v, result, t, map, depth + 1);
            return result;
        }

        // A field value of an engine class, copied by its runtime type.
        static object CopyEngine(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null)
                return null;
            if (v is Object)
                return Remap((Object)v, map);
            Type t = v.GetType();
            if (t.IsValueType || v is string || v is Delegate || v is Type)
                return v;
            if (t.IsArray)
            {
                Array copy = (Array)((Array)v).Clone();
                if (!t.GetElementType().IsValueType && copy.Rank == 1)
                    for (int i = 0; i < copy.Length; i++)
                        copy.SetValue(CopyEngine(copy.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (IsList(t))
            {
                IList copy = (IList)New(t);
                foreach (object item in (IList)v)
                    copy.Add(CopyEngine(item, map, depth + 1));
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary copy = (IDictionary)New(t);
                foreach (DictionaryEntry e in (IDictionary)v)
                    copy[e.Key] = e.Value;
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(HashSet<>))
                return t.GetConstructor(new Type[] { typeof(IEnumerable<>).MakeGenericType(t.GetGenericArguments()) }).Invoke(new object[] { v });
            if (depth >= MaxDepth)
                return v;
            if (IsEngine(t) && IsEngineSerializableClass(t))
            {
                object copy = s_MemberwiseClone.Invoke(v, null);
                foreach (FieldInfo f in AllFields(t, typeof(object)))
                    f.SetValue(copy, CopyEngine(f.GetValue(v), map, depth + 1));
                return copy;
            }
            if (!IsEngine(t) && IsSerializableType(t))
                return CopyScript(v, t, map, depth);
            return v;
        }
    }
}
