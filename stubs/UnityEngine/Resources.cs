// Stand-in for the Unity engine (not the real engine): Resources.Load (data files, blank placeholders) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out var o) && o) return o;
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path)) : null;
            // Any found file loads as a TextAsset, unlike Unity, which imports images and other
            // assets as their own types.
            if (file != null) o = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            else
            {
                // Missing art: a blank prefab.
                var g = new GameObject(Path.GetFileName(path));
                g.transform.SetParent(Engine.PrefabRoot.transform, false);
                o = g;
            }
            return cache[path] = o;
        }
    }
}
