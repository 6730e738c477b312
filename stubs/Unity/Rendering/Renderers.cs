// Stand-in for Unity's renderers and what they draw with (Renderer, SpriteRenderer, MeshRenderer,
// Sprite, Material, Shader, primitives): settings holders only, since the stand-in draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Quad = 5 }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Rect rect { get; private set; }
        public Texture2D texture { get; private set; }

        /// <summary>The stand-in draws nothing, so the pivot and pixels per unit are not kept.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> builtIn = new Dictionary<string, Shader>();
        private static readonly string[] BuiltInNames = { "Sprites/Default", "Unlit/Texture", "Unlit/Color", "UI/Default", "Standard" };

        /// <summary>The built-in shaders the stand-in knows by name; null for any other name, as in Unity.</summary>
        public static Shader Find(string name)
        {
            if (System.Array.IndexOf(BuiltInNames, name) < 0) return null;
            if (!builtIn.TryGetValue(name, out Shader s) || !s) builtIn[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        public Material(Shader shader) { }

        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
