// Stand-in for the Unity engine (not the real engine): renderers, materials, shaders and textures as plain stand-ins (nothing is drawn, no shader value is kept).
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

        public Material(Shader shader) { this.shader = shader; }

        public void SetFloat(string name, float value) { }
        public void SetTexture(string name, Texture value) { }
    }

    public class Renderer : Component
    {
        // Every renderer uses the engine's default sprite material: no material keeps a value, so none is copied.
        static Material defaultMaterial;

        public bool enabled = true;
        public string sortingLayerName = "Default";

        public Material sharedMaterial
        {
            get { return defaultMaterial ?? (defaultMaterial = new Material(Shader.Find("Sprites/Default"))); }
        }

        public Material material
        {
            get { return sharedMaterial; }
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
