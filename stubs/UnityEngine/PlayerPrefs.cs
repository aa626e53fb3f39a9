// Stand-in for the Unity engine (not the real engine): PlayerPrefs, kept in persistentDataPath/prefs.json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string loadedPath;
        static Dictionary<string, object> values;

        // Loaded on first use and again whenever persistentDataPath points somewhere else.
        static Dictionary<string, object> Values
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "prefs.json");
                if (path != loadedPath)
                {
                    loadedPath = path;
                    values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : new Dictionary<string, object>();
                }
                return values;
            }
        }

        /// <summary>
        /// Each set writes the whole file at once through Save, unlike Unity, which keeps changes
        /// in memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }

        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value); }
        // A key holding another type reads as the default, as in Unity.
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && (v is long || v is int) ? System.Convert.ToInt32(v) : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            var json = JsonConvert.SerializeObject(Values, Formatting.Indented);
            Directory.CreateDirectory(Path.GetDirectoryName(loadedPath));
            File.WriteAllText(loadedPath, json);
        }
    }
}
