// Stand-in for the Unity player's frame loop and object registry: the host API the start program and tests use.
//
//   Host.RegisterScene(string name, Action build)  adds a scene; its build index is the registration order. The
//       builder creates the scene's objects; Awake/OnEnable of everything it creates run after it returns, ordered by
//       [DefaultExecutionOrder] (then creation order), as when Unity loads a scene. Load one with SceneManager.LoadScene;
//       it is loaded at the end of the next RunFrame.
//   Host.RunFrame()            runs one frame of 1/60 s: Input.BeginFrame, Time, fixed steps (FixedUpdate messages, then
//       Component.EngineFixedUpdate), Start of new scripts, Update, due Invokes and coroutines, Component.EngineUpdate,
//       LateUpdate, OnGUI, WaitForEndOfFrame coroutines, end-of-frame Destroy, pending scene loads. Destroy also runs
//       after the Update phase (coroutines included), so what Update destroyed gets no LateUpdate.
//   Host.MakePrefab(GameObject root)  turns a tree into a prefab asset: in no scene (not found by Find or
//       FindObjectsOfType, never destroyed by scene loads), gets no messages; Instantiate copies it into the scene.
//       Build it inside a scene builder, or add components only after MakePrefab, so no Awake runs on it.
//   Host.SendApplicationPause(bool) / Host.SendApplicationQuit()  send OnApplicationPause / OnApplicationQuit to the
//       scripts of active objects.
//   Host.quitRequested         true once the game called Application.Quit.
//   Host.Reset()               destroys everything (DontDestroyOnLoad and prefabs too), forgets the scenes, resets Time and Input.
// Exceptions thrown by scripts' messages and coroutines are logged (Debug.LogException) and the frame goes on, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
namespace UnityEngine
{
    /// <summary>
    /// Keeps creation-ordered lists of every object and game object, plus a list of scripts kept
    /// sorted by execution order through an upper-bound binary insert, so scripts with equal orders
    /// stay in creation order. RunFrame walks array snapshots of these lists, which are rebuilt
    /// after a script or engine component registers, after Compact removes destroyed entries, or
    /// after Reset, so objects made mid-phase join at the next rebuild. Per-script flags (awoken,
    /// enable called, started, destroyed) decide which messages each script gets, and activation,
    /// destroy and scene building all read and set them. While BuildScene runs, activations wait in
    /// a deferred list and are replayed once the outermost builder returns. Messages go through
    /// Call, which skips absent methods and logs exceptions instead of letting them escape.
    /// </summary>
    public static class Host
    {
        struct PendingDestroy
        {
            public Object obj;
            public double due;
        }

        static readonly List<Object> s_Objects = new List<Object>();               // GameObjects, components, ScriptableObjects, creation order
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Scripts = new List<MonoBehaviour>(); // by execution order, then creation
        static readonly List<Component> s_EngineComponents = new List<Component>(); // those overriding EngineUpdate/EngineFixedUpdate
        static readonly List<PendingDestroy> s_DestroyQueue = new List<PendingDestroy>();
        static readonly List<Component> s_Deferred = new List<Component>();         // activations held while a scene is built
        static MonoBehaviour[] s_ScriptSnapshot;
        static Component[] s_EngineSnapshot;
        static long s_Seq;
        static int s_BuildDepth;
        static bool s_NeedsCompact;

        public static bool quitRequested { get { return Application.quitRequested; } }

        public static void RegisterScene(string name, Action build)
        {
            SceneManager.Register(name, build);
        }

        public static GameObject MakePrefab(GameObject root)
        {
            if (root.m_Transform.m_Parent != null)
                root.m_Transform.SetParent(null, true);
            SetAsset(root, true);
            return root;
        }

        public static void RunFrame()
        {
            Input.BeginFrame();
            Time.BeginFrame();
            RunStarts();
            while (Time.BeginFixedStep())
            {
                foreach (MonoBehaviour mb in Scripts())
                    if (Runs(mb))
                        Call(mb, mb.m_Info.fixedUpdate, null);
                foreach (Component c in EngineComponents())
                {
                    if (EngineRuns(c) && ScriptInfo.Get(c.GetType()).engineFixedUpdate)
                    {
                        try { c.EngineFixedUpdate(); }
                        catch (Exception e) { Debug.LogException(e); }
                    }
                }
                Time.EndFixedStep();
            }
            RunStarts();
            foreach (MonoBehaviour mb in Scripts())
                if (Runs(mb))
                    Call(mb, mb.m_Info.update, null);
            Coroutines.RunUpdatePhase();
            // As in Unity, objects destroyed during Update go after the Update phase, before LateUpdate.
            ProcessDestroys();
            foreach (Component c in EngineComponents())
            {
                if (EngineRuns(c) && ScriptInfo.Get(c.GetType()).engineUpdate)
                {
                    try { c.EngineUpdate(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            foreach (MonoBehaviour mb in Scripts())
                if (Runs(mb))
                    Call(mb, mb.m_Info.lateUpdate, null);
            // OnGUI is sent exactly once per frame here, after GUI.labelsDrawn is emptied, whereas
            // Unity calls OnGUI several times per frame, once for each GUI event such as layout
            // and repaint.
            GUI.labelsDrawn.Clear();
            foreach (MonoBehaviour mb in Scripts())
                if (Runs(mb))
                    Call(mb, mb.m_Info.onGUI, null);
            Coroutines.RunEndOfFramePhase();
            ProcessDestroys();
            SceneManager.ProcessPending();
            Compact();
        }

        // Start once, before the script's first FixedUpdate/Update; scripts made later wait for the next pass.
        static void RunStarts()
        {
            foreach (MonoBehaviour mb in Scripts())
            {
                if (!mb.m_Destroyed && mb.m_EnableCalled && !mb.m_Started)
                {
                    mb.m_Started = true;
                    Call(mb, mb.m_Info.start, null);
                }
            }
        }

        static bool Runs(MonoBehaviour mb)
        {
            return mb.m_Started && mb.m_EnableCalled && !mb.m_Destroyed;
        }

        static bool EngineRuns(Component c)
        {
            Behaviour b = c as Behaviour;
            return !c.m_Destroyed && c.m_GameObject.m_ActiveInHierarchy && (b == null || b.m_Enabled);
        }

        static MonoBehaviour[] Scripts()
        {
            if (s_ScriptSnapshot == null)
                s_ScriptSnapshot = s_Scripts.ToArray();
            return s_ScriptSnapshot;
        }

        static Component[] EngineComponents()
        {
            if (s_EngineSnapshot == null)
                s_EngineSnapshot = s_EngineComponents.ToArray();
            return s_EngineSnapshot;
        }

        public static void SendApplicationPause(bool pauseStatus)
        {
            foreach (MonoBehaviour mb in Scripts())
                if (!mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.m_ActiveInHierarchy)
                    Call(mb, mb.m_Info.onApplicationPause, new object[] { pauseStatus });
        }

        public static void SendApplicationQuit()
        {
            foreach (MonoBehaviour mb in Scripts())
                if (!mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.m_ActiveInHierarchy)
                    Call(mb, mb.m_Info.onApplicationQuit, null);
        }

        public static void Reset()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (go.m_Transform.m_Parent == null)
                    DestroyNow(go);
            foreach (Object o in s_Objects.ToArray())
                DestroyNow(o);
            s_Objects.Clear();
            s_GameObjects.Clear();
            s_Scripts.Clear();
            s_EngineComponents.Clear();
            s_DestroyQueue.Clear();
            s_Deferred.Clear();
            s_ScriptSnapshot = null;
            s_EngineSnapshot = null;
            s_BuildDepth = 0;
            Coroutines.Reset();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            Application.quitRequested = false;
        }

        internal static void Call(Object target, MethodInfo method, object[] args)
        {
            if (method == null)
                return;
            try
            {
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // ---- registry ----

        internal static void RegisterObject(GameObject go)
        {
            s_Objects.Add(go);
            s_GameObjects.Add(go);
        }

        internal static void RegisterComponent(Component c)
        {
            s_Objects.Add(c);
            ScriptInfo info = ScriptInfo.Get(c.GetType());
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                mb.m_Info = info;
                mb.m_Order = info.order;
                mb.m_Seq = ++s_Seq;
                int lo = 0, hi = s_Scripts.Count;
                while (lo < hi)
                {
                    int mid = (lo + hi) / 2;
                    if (s_Scripts[mid].m_Order <= mb.m_Order)
                        lo = mid + 1;
                    else
                        hi = mid;
                }
                s_Scripts.Insert(lo, mb);
                s_ScriptSnapshot = null;
            }
            if (info.engineUpdate || info.engineFixedUpdate)
            {
                s_EngineComponents.Add(c);
                s_EngineSnapshot = null;
            }
        }

        internal static void RegisterScriptableObject(ScriptableObject so)
        {
            s_Objects.Add(so);
            ScriptInfo info = ScriptInfo.Get(so.GetType());
            so.m_Awoken = true;
            Call(so, info.awake, null);
            if (!so.m_Destroyed)
                Call(so, info.onEnable, null);
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive, bool firstOnly)
        {
            List<Object> found = new List<Object>();
            foreach (Object o in s_Objects)
            {
                if (o.m_Destroyed || !type.IsInstanceOfType(o))
                    continue;
                GameObject go = o as GameObject;
                if (go == null && o is Component)
                    go = ((Component)o).m_GameObject;
                if (go != null && (go.m_IsAsset || !includeInactive && !go.m_ActiveInHierarchy))
                    continue;
                found.Add(o);
                if (firstOnly)
                    break;
            }
            return found;
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            for (int i = 0; i < s_GameObjects.Count; i++)
            {
                GameObject go = s_GameObjects[i];
                if (!go.m_Destroyed && !go.m_IsAsset)
                    yield return go;
            }
        }

        // ---- activation ----

        // Recomputes activeInHierarchy below go after SetActive/SetParent; OnDisable or Awake/OnEnable follow.
        internal static void RefreshActive(GameObject go)
        {
            List<Component> enabling = new List<Component>();
            List<Component> disabling = new List<Component>();
            Refresh(go, enabling, disabling);
            foreach (Component c in disabling)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    DisableScript(mb);
                    Coroutines.StopAll(mb);
                }
            }
            if (enabling.Count > 0)
                ActivateComponents(enabling);
        }

        static void Refresh(GameObject go, List<Component> enabling, List<Component> disabling)
        {
            Transform parent = go.m_Transform.m_Parent;
            bool active = go.m_ActiveSelf && !go.m_IsAsset && !go.m_Destroyed && (parent == null || parent.m_GameObject.m_ActiveInHierarchy);
            if (active == go.m_ActiveInHierarchy)
                return;
            go.m_ActiveInHierarchy = active;
            (active ? enabling : disabling).AddRange(go.m_Components);
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                Refresh(child.m_GameObject, enabling, disabling);
        }

        // Awake (first time) then OnEnable for each script, by execution order; held back while a scene is built.
        internal static void ActivateComponents(List<Component> components)
        {
            if (s_BuildDepth > 0)
            {
                s_Deferred.AddRange(components);
                return;
            }
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().OrderBy(m => m.m_Order).ToList())
            {
                if (mb.m_Destroyed || !mb.m_GameObject.m_ActiveInHierarchy)
                    continue;
                if (!mb.m_Awoken)
                {
                    mb.m_Awoken = true;
                    Call(mb, mb.m_Info.awake, null);
                }
                EnableScript(mb);
            }
        }

        internal static void EnableScript(MonoBehaviour mb)
        {
            if (mb.m_Awoken && !mb.m_EnableCalled && mb.m_Enabled && !mb.m_Destroyed && mb.m_GameObject.m_ActiveInHierarchy)
            {
                mb.m_EnableCalled = true;
                Call(mb, mb.m_Info.onEnable, null);
            }
        }

        internal static void DisableScript(MonoBehaviour mb)
        {
            if (mb.m_EnableCalled)
            {
                mb.m_EnableCalled = false;
                Call(mb, mb.m_Info.onDisable, null);
            }
        }

        internal static void ParentChanged(Transform t)
        {
            GameObject go = t.m_GameObject;
            if (t.m_Parent != null && t.m_Parent.m_GameObject.m_IsAsset != go.m_IsAsset)
                SetAsset(go, t.m_Parent.m_GameObject.m_IsAsset);
            else
                RefreshActive(go);
        }

        internal static void SetAsset(GameObject root, bool asset)
        {
            foreach (GameObject go in Tree(root))
                go.m_IsAsset = asset;
            RefreshActive(root);
        }

        static List<GameObject> Tree(GameObject root)
        {
            List<GameObject> list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
                foreach (Transform child in list[i].m_Transform.m_Children)
                    list.Add(child.m_GameObject);
            return list;
        }

        // ---- scenes ----

        internal static void BuildScene(Action build)
        {
            s_BuildDepth++;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_BuildDepth--;
            }
            if (s_BuildDepth == 0)
            {
                List<Component> held = new List<Component>(s_Deferred);
                s_Deferred.Clear();
                ActivateComponents(held);
            }
        }

        internal static void UnloadScene()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && !go.m_IsAsset && go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad)
                    DestroyNow(go);
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            PendingDestroy p;
            p.obj = obj;
            p.due = Time.timeAsDouble + delay;
            s_DestroyQueue.Add(p);
        }

        static void ProcessDestroys()
        {
            int i = 0;
            while (i < s_DestroyQueue.Count)
            {
                PendingDestroy p = s_DestroyQueue[i];
                if (p.due <= Time.timeAsDouble)
                {
                    s_DestroyQueue.RemoveAt(i);
                    DestroyNow(p.obj);
                }
                else
                {
                    i++;
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed)
                return;
            s_NeedsCompact = true;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    DisableScript(mb);
                    if (mb.m_Awoken)
                        Call(mb, mb.m_Info.onDestroy, null);
                    Forget(mb);
                }
                c.m_Destroyed = true;
                c.m_GameObject.m_Components.Remove(c);
                return;
            }
            ScriptableObject so = obj as ScriptableObject;
            if (so != null && so.m_Awoken)
            {
                ScriptInfo info = ScriptInfo.Get(so.GetType());
                so.m_Awoken = false;
                Call(so, info.onDisable, null);
                Call(so, info.onDestroy, null);
            }
            obj.m_Destroyed = true;
        }

        // OnDisable for the whole tree, then OnDestroy, then everything counts as destroyed and leaves its parent.
        static void DestroyGameObject(GameObject root)
        {
            List<GameObject> tree = Tree(root);
            foreach (GameObject go in tree)
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour)
                        DisableScript((MonoBehaviour)c);
            foreach (GameObject go in tree)
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour && !c.m_Destroyed && ((MonoBehaviour)c).m_Awoken)
                        Call(c, ((MonoBehaviour)c).m_Info.onDestroy, null);
            foreach (GameObject go in tree)
            {
                go.m_Destroyed = true;
                go.m_ActiveInHierarchy = false;
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                    if (c is MonoBehaviour)
                        Forget((MonoBehaviour)c);
                }
            }
            Transform parent = root.m_Transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(root.m_Transform);
                root.m_Transform.m_Parent = null;
            }
        }

        static void Forget(MonoBehaviour mb)
        {
            Coroutines.StopAll(mb);
            Coroutines.CancelInvoke(mb, null);
        }

        static void Compact()
        {
            Coroutines.Compact();
            if (!s_NeedsCompact)
                return;
            s_NeedsCompact = false;
            s_Objects.RemoveAll(o => o.m_Destroyed);
            s_GameObjects.RemoveAll(o => o.m_Destroyed);
            s_Scripts.RemoveAll(o => o.m_Destroyed);
            s_EngineComponents.RemoveAll(o => o.m_Destroyed);
            s_ScriptSnapshot = null;
            s_EngineSnapshot = null;
        }
    }
}
