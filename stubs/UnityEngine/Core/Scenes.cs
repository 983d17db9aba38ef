// Stand-in for Unity's SceneManager: a scene is a builder method the start program registers (Host.RegisterScene);
// loads happen at the end of the frame, destroy what is not DontDestroyOnLoad and run the builder.
using System;
using System.Collections.Generic;
namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Builds Scene values from a registered build index and answers name and isLoaded from
    /// SceneManager's lists, which hold builders in registration order, queue load requests and
    /// track loaded indexes. A load requested by name is first resolved to an index, so an unknown
    /// name fails the same range check and logs an error. Scene handles here come from the build
    /// index, so two additive loads of one scene share a handle, unlike Unity, where each loaded
    /// scene gets its own runtime handle.
    /// </summary>
    public struct Scene
    {
        internal int m_Handle;   // build index + 1; 0 = no scene

        internal Scene(int buildIndex)
        {
            m_Handle = buildIndex + 1;
        }

        public int handle { get { return m_Handle; } }
        public int buildIndex { get { return m_Handle - 1; } }
        public string name { get { return SceneManager.NameOf(buildIndex); } }
        public bool isLoaded { get { return SceneManager.IsLoaded(buildIndex); } }
        public bool IsValid() { return m_Handle != 0; }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
        public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Handle == m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }

    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public static class SceneManager
    {
        sealed class Entry
        {
            public string name;
            public Action build;
        }

        sealed class Pending
        {
            public int index;
            public LoadSceneMode mode;
            public AsyncOperation operation;   // null for LoadScene
        }

        static readonly List<Entry> s_Scenes = new List<Entry>();
        static readonly List<Pending> s_Pending = new List<Pending>();
        static readonly HashSet<int> s_Loaded = new HashSet<int>();
        static int s_Active = -1;

        // UnityAction<Scene, LoadSceneMode> in Unity.
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings { get { return s_Scenes.Count; } }

        public static Scene GetActiveScene()
        {
            // Before any load this returns the invalid scene with handle 0, while a running Unity
            // player always has an active scene.
            return new Scene(s_Active);
        }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(IndexOf(sceneName), mode); }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            Queue(sceneBuildIndex, mode, null);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return LoadSceneAsync(IndexOf(sceneName), mode); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            AsyncOperation operation = new AsyncOperation(false);
            return Queue(sceneBuildIndex, mode, operation) ? operation : null;
        }

        static bool Queue(int index, LoadSceneMode mode, AsyncOperation operation)
        {
            if (index < 0 || index >= s_Scenes.Count)
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
                return false;
            }
            Pending p = new Pending();
            p.index = index;
            p.mode = mode;
            p.operation = operation;
            s_Pending.Add(p);
            return true;
        }

        static int IndexOf(string sceneName)
        {
            return s_Scenes.FindIndex(e => e.name == sceneName);
        }

        internal static string NameOf(int index)
        {
            return index >= 0 && index < s_Scenes.Count ? s_Scenes[index].name : null;
        }

        internal static bool IsLoaded(int index)
        {
            return s_Loaded.Contains(index);
        }

        internal static void Register(string name, Action build)
        {
            Entry e = new Entry();
            e.name = name;
            e.build = build;
            s_Scenes.Add(e);
        }

        // End of frame: a LoadScene happens now; a LoadSceneAsync gains 0.3 progress a frame, stops at 0.9 and
        // is activated at a later frame's end once allowSceneActivation is true. Loads run one after another;
        // one asked for while loading waits for the next frame.
        internal static void ProcessPending()
        {
            for (int n = s_Pending.Count; n > 0 && s_Pending.Count > 0; n--)
            {
                Pending p = s_Pending[0];
                AsyncOperation op = p.operation;
                if (op != null && (op.m_Progress < 0.9f || !op.allowSceneActivation))
                {
                    op.m_Progress = Math.Min(0.9f, op.m_Progress + 0.3f);
                    return;
                }
                s_Pending.RemoveAt(0);
                Load(p.index, p.mode);
                if (op != null)
                {
                    op.m_Progress = 1f;
                    op.m_IsDone = true;
                }
            }
        }

        static void Load(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                Host.UnloadScene();
                s_Loaded.Clear();
                s_Active = index;
                Time.LevelLoaded();
            }
            s_Loaded.Add(index);
            Host.BuildScene(s_Scenes[index].build);
            Action<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler == null)
                return;
            foreach (Action<Scene, LoadSceneMode> h in handler.GetInvocationList())
            {
                try
                {
                    h(new Scene(index), mode);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Pending.Clear();
            s_Loaded.Clear();
            s_Active = -1;
            sceneLoaded = null;
        }
    }

    public static class SceneUtility
    {
        // Scenes have no files here; the path is made from the registered name.
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            string name = SceneManager.NameOf(buildIndex);
            return name == null ? "" : "Assets/Scenes/" + name + ".unity";
        }
    }
}
