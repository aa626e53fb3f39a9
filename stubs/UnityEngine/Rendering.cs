// Stand-in for the Unity engine (not the real engine): renderers, materials, shaders and textures as plain value holders (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        static readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        static readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        static readonly HashSet<string> keywords = new HashSet<string>();

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var shader)) shaders[name] = shader = new Shader { name = name };
            return shader;
        }
        public static void SetGlobalFloat(string name, float value) { floats[name] = value; }
        public static void SetGlobalColor(string name, Color value) { colors[name] = value; }
        public static void SetGlobalTexture(string name, Texture value) { textures[name] = value; }
        public static void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { keywords.Remove(keyword); }
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetColor(string name, Color value) { values[name] = value; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values;
        public Shader shader;
        internal Renderer owner;

        public Material(Shader shader) { this.shader = shader; values = new Dictionary<string, object>(); }
        public Material(Material source) { shader = source.shader; name = source.name; values = new Dictionary<string, object>(source.values); }

        public void SetFloat(string name, float value) { values[name] = value; }
        public float GetFloat(string name) { return values.TryGetValue(name, out var v) ? (float)v : 0; }
        public void SetTexture(string name, Texture value) { values[name] = value; }
    }

    public class Renderer : Component
    {
        // A renderer given no material uses the engine's default sprite material, shared by all.
        static Material defaultMaterial;
        Material shared;
        MaterialPropertyBlock block = new MaterialPropertyBlock();

        public bool enabled = true;
        public string sortingLayerName = "Default";

        public Material sharedMaterial
        {
            get { return shared ?? (defaultMaterial ?? (defaultMaterial = new Material(Shader.Find("Sprites/Default")))); }
        }

        // The first read makes this renderer its own copy of the shared material, as in Unity.
        public Material material
        {
            get
            {
                if (sharedMaterial.owner != this) shared = new Material(sharedMaterial) { owner = this };
                return shared;
            }
        }

        // A 1x1 quad at the transform, scaled by its world scale.
        public Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), 0));
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = new MaterialPropertyBlock { values = new Dictionary<string, object>(properties.values) }; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            pixels = new Color[width * height];
        }
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class Sprite : Object
    {
    }
}
