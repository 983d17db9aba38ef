// Stand-in for Unity's Resources: Load returns what the start program registered under the path.
// Stand-in API: Resources.Register(string path, Object asset).
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset)
        {
            assets[path] = asset;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (assets.TryGetValue(path, out asset) && asset != null && systemTypeInstance.IsInstanceOfType(asset))
                return asset;
            return null;
        }

        // The registered asset stays available: Unity loads an unloaded asset again on the next Load.
        public static void UnloadAsset(Object assetToUnload) {}

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }
}
