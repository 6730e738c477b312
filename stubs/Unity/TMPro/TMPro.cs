// Stand-in for TextMeshPro (TMPro) and UnityEngine.TextCore.LowLevel: TMP_Text and TextMeshProUGUI
// hold their text, font, size, colour and settings; font assets are plain named objects.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.UI;

namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode
    {
        SMOOTH_HINTED = 4121, SMOOTH = 4117, RASTER_HINTED = 4169, RASTER = 4165,
        SDF = 4134, SDF8 = 8230, SDF16 = 16422, SDF32 = 32806, SDFAA_HINTED = 4137, SDFAA = 4133,
    }
}

namespace TMPro
{
    public enum AtlasPopulationMode { Static = 0, Dynamic = 1, DynamicOS = 2 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
    }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    [System.Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16,
        SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512,
    }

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
