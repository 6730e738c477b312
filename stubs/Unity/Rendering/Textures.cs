// Stand-in for Unity's textures (Texture, Texture2D, RenderTexture), Graphics.Blit and
// Unity.Collections.NativeArray: plain CPU pixel buffers of Color32, bottom row first as in Unity.
using System;
using Unity.Collections;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        internal int w, h;
        private Color32[] data;

        public virtual int width => w;
        public virtual int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        /// <summary>w x h pixels, row y at y * w, row 0 at the bottom; transparent black until written.</summary>
        internal Color32[] Pixels
        {
            get { if (data == null || data.Length != w * h) data = new Color32[w * h]; return data; }
            set => data = value;
        }
        internal void FreePixels() => data = null;

        /// <summary>The texel at (x, y), with the wrap mode applied.</summary>
        internal Color32 Texel(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % w) + w) % w; y = ((y % h) + h) % h; }
            else { x = Mathf.Clamp(x, 0, w - 1); y = Mathf.Clamp(y, 0, h - 1); }
            return Pixels[y * w + x];
        }

        /// <summary>Samples at texture coordinates (u, v), bilinear unless the filter mode is Point.</summary>
        internal Color Sample(float u, float v)
        {
            if (w <= 0 || h <= 0) return Color.clear;
            float sx = u * w - 0.5f, sy = v * h - 0.5f;
            if (filterMode == FilterMode.Point) return Texel(Mathf.RoundToInt(sx), Mathf.RoundToInt(sy));
            int x0 = Mathf.FloorToInt(sx), y0 = Mathf.FloorToInt(sy);
            float fx = sx - x0, fy = sy - y0;
            Color bottom = Color.LerpUnclamped(Texel(x0, y0), Texel(x0 + 1, y0), fx);
            Color top = Color.LerpUnclamped(Texel(x0, y0 + 1), Texel(x0 + 1, y0 + 1), fx);
            return Color.LerpUnclamped(bottom, top, fy);
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = Math.Max(1, width);
            h = Math.Max(1, height);
        }

        public void SetPixels32(Color32[] colors) => Array.Copy(colors, Pixels, Math.Min(colors.Length, w * h));

        /// <summary>Takes RGBA bytes with the top row first (as image files hold them), so row 0 ends up at the bottom.</summary>
        internal void SetRgbaTopFirst(byte[] rgba)
        {
            Color32[] p = Pixels;
            for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                int i = ((h - 1 - y) * w + x) * 4;
                p[y * w + x] = new Color32(rgba[i], rgba[i + 1], rgba[i + 2], rgba[i + 3]);
            }
        }

        /// <summary>The CPU buffer is the texture, so there is nothing to upload.</summary>
        public void Apply() { }

        /// <summary>Copies a rectangle of RenderTexture.active (the screen, black, when none) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture from = RenderTexture.active;
            int sx = Mathf.RoundToInt(source.x), sy = Mathf.RoundToInt(source.y);
            int sw = Mathf.RoundToInt(source.width), sh = Mathf.RoundToInt(source.height);
            Color32[] p = Pixels;
            for (int y = 0; y < sh; y++)
            for (int x = 0; x < sw; x++)
            {
                int dx = destX + x, dy = destY + y, fx = sx + x, fy = sy + y;
                if (dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                bool inside = from != null && fx >= 0 && fy >= 0 && fx < from.w && fy < from.h;
                p[dy * w + dx] = inside ? from.Pixels[fy * from.w + fx] : new Color32(0, 0, 0, 255);
            }
        }

        /// <summary>A view on the Color32 pixels (changes show in the texture).</summary>
        public NativeArray<T> GetRawTextureData<T>() where T : struct => new NativeArray<T>((T[])(object)Pixels);
    }

    public class RenderTexture : Texture
    {
        /// <summary>What ReadPixels reads from; Graphics.Blit sets it to its destination.</summary>
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            w = Math.Max(1, width);
            h = Math.Max(1, height);
        }

        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }

        public bool Create() { _ = Pixels; return true; }
        /// <summary>Frees the buffer; the next use starts from transparent black, as released GPU memory does.</summary>
        public void Release() => FreePixels();

        internal override void OnDestroyedInternal()
        {
            if (active == this) active = null;
            FreePixels();
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, Vector2.one, Vector2.zero);

        /// <summary>
        /// Each destination pixel samples the source at uv * scale + offset (bilinear as the source's
        /// filter mode says). A null destination is the screen, which the stand-in does not draw.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            RenderTexture.active = dest;
            if (dest != null && source != null) Rendering.CpuBlit.Run(source, dest, scale, offset);
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>The stand-in's only renderer work: copying between CPU pixel buffers.</summary>
    internal static class CpuBlit
    {
        internal static void Run(Texture source, Texture dest, Vector2 scale, Vector2 offset)
        {
            Color32[] p = dest.Pixels;
            for (int y = 0; y < dest.h; y++)
            {
                float v = (y + 0.5f) / dest.h * scale.y + offset.y;
                for (int x = 0; x < dest.w; x++)
                    p[y * dest.w + x] = source.Sample((x + 0.5f) / dest.w * scale.x + offset.x, v);
            }
        }
    }
}

namespace Unity.Collections
{
    /// <summary>A plain managed array in the stand-in.</summary>
    public struct NativeArray<T> where T : struct
    {
        private T[] items;
        internal NativeArray(T[] array) { items = array; }

        public T this[int index] { get => items[index]; set => items[index] = value; }
    }
}
