// Stand-in for TextMeshPro (TMPro) and UnityEngine.TextCore.LowLevel: TMP_Text and TextMeshProUGUI
// hold their text, font, size, colour and settings; font assets are plain named objects.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.UI;

namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { SDFAA = 4133 }
}

namespace TMPro
{
    public enum AtlasPopulationMode { Dynamic = 1 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Center = 514,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
    }

    public enum TextWrappingModes { Normal = 1 }

    public enum TextOverflowModes { Overflow = 0 }

    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1 }

    public class TMP_FontAsset : ScriptableObject
    {
        public List<TMP_FontAsset> fallbackFontAssetTable { get; set; } = new List<TMP_FontAsset>();

        /// <summary>A named asset for the font (nothing is rasterized in the stand-in).</summary>
        public static TMP_FontAsset CreateFontAsset(Font font, int samplingPointSize, int atlasPadding, GlyphRenderMode renderMode,
            int atlasWidth, int atlasHeight, AtlasPopulationMode atlasPopulationMode = AtlasPopulationMode.Dynamic, bool enableMultiAtlasSupport = true)
        {
            if (font == null) return null;
            var asset = CreateInstance<TMP_FontAsset>();
            asset.name = font.name;
            return asset;
        }
    }

    public static class TMP_Settings
    {
        private static TMP_FontAsset defaultFont;

        /// <summary>
        /// Here it is made on first use, as an empty asset with a fixed name. TextMeshPro instead
        /// reads it from its TMP Settings asset.
        /// </summary>
        public static TMP_FontAsset defaultFontAsset
        {
            get
            {
                if (defaultFont == null)
                {
                    defaultFont = ScriptableObject.CreateInstance<TMP_FontAsset>();
                    defaultFont.name = "LiberationSans SDF";
                }
                return defaultFont;
            }
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] private float m_fontSize = 36f;

        /// <summary>
        /// The setter only stores the string. TextMeshPro's setter also marks the text so its mesh
        /// is rebuilt.
        /// </summary>
        public virtual string text { get => m_text; set => m_text = value; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }
        public bool richText { get; set; } = true;
        public float lineSpacing { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
        protected override void Awake()
        {
            base.Awake();
            if (font == null) font = TMP_Settings.defaultFontAsset;
        }
    }
}
