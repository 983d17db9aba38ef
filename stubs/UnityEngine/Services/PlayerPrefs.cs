// Stand-in for Unity's PlayerPrefs: int, float and string values kept in a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        // Loaded on first use, and again if persistentDataPath has changed since.
        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (values != null && path == loadedFrom) return values;
                values = new Dictionary<string, object>();
                loadedFrom = path;
                if (!File.Exists(path)) return values;
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] parts = line.Split('\t');
                    if (parts.Length != 3) continue;
                    string key = Uri.UnescapeDataString(parts[1]);
                    if (parts[0] == "i") values[key] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                    else if (parts[0] == "f") values[key] = float.Parse(parts[2], CultureInfo.InvariantCulture);
                    else if (parts[0] == "s") values[key] = Uri.UnescapeDataString(parts[2]);
                }
                return values;
            }
        }

        public static void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                string key = Uri.EscapeDataString(pair.Key);
                if (pair.Value is int) text.Append("i\t").Append(key).Append('\t').Append(((int)pair.Value).ToString(CultureInfo.InvariantCulture));
                else if (pair.Value is float) text.Append("f\t").Append(key).Append('\t').Append(((float)pair.Value).ToString("R", CultureInfo.InvariantCulture));
                else text.Append("s\t").Append(key).Append('\t').Append(Uri.EscapeDataString((string)pair.Value));
                text.Append('\n');
            }
            File.WriteAllText(FilePath, text.ToString());
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            // Unlike Unity, which writes preferences to disk only on Save or when the application
            // quits, every SetInt and SetFloat here rewrites the whole file at once, and so does
            // DeleteKey when the key existed.
            Save();
        }

        // A key holding another type reads as the default, as in Unity.
        static T Get<T>(string key, T defaultValue)
        {
            object value;
            if (Values.TryGetValue(key, out value) && value is T) return (T)value;
            return defaultValue;
        }

        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }
    }
}
