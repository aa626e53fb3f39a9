// Stand-in for the Unity engine (not the real engine): renderers, materials, shaders and textures as plain value holders (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var shader)) shaders[name] = shader = new Shader { name = name };
            return shader;
        }
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalColor(string name, Color value) { }
        public static void SetGlobalTexture(string name, Texture value) { }
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
    }

    public class MaterialPropertyBlock
    {
        public void SetFloat(string name, float value) { }
        public void SetColor(string name, Color value) { }
    }

    public class Material : Object
    {
        public Shader shader;
        internal Renderer owner;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; }

        public void SetFloat(string name, float value) { }
        public void SetTexture(string name, Texture value) { }
    }

    public class Renderer : Component
    {
        // A renderer given no material uses the engine's default sprite material, shared by all.
        static Material defaultMaterial;
        Material shared;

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

        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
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
        public Texture2D(int width, int height) { }
        public void SetPixels(Color[] colors) { }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class Sprite : Object
    {
    }
}
