using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>
    /// Shared TextMeshPro font assets that render at the chunky pixel art scale.
    /// </summary>
    /// <remarks>
    /// Font assets are created once at runtime from the font files in Resources,
    /// when first needed.
    /// </remarks>
    public static class PixelFonts
    {
        private static TMP_FontAsset heading;

        private static TMP_FontAsset body;

        /// <summary>Press Start 2P: big chunky display type for headings.</summary>
        public static TMP_FontAsset Heading => heading != null ? heading : (heading = Create("Fonts/PressStart2P-Regular", 8));

        /// <summary>VT323: crisp pixel terminal type for everything that has to be read quickly.</summary>
        public static TMP_FontAsset Body => body != null ? body : (body = Create("Fonts/VT323-Regular", 5));

        private static TMP_FontAsset Create(string resourcePath, int padding)
        {
            var font = Resources.Load<Font>(resourcePath);
            // A missing font file is not fatal. The default TMP font is returned and cached in the
            // pixel font's place.
            if (font == null)
            {
                Debug.LogWarning("PixelFonts: font '" + resourcePath + "' not found in Resources; falling back to the default TMP font.");
                return TMP_Settings.defaultFontAsset;
            }

            // Glyphs are sampled at 64 points into 1024×1024 atlases that fill on demand, with
            // more atlases added when one is full.
            var asset = TMP_FontAsset.CreateFontAsset(font, 64, padding,
                UnityEngine.TextCore.LowLevel.GlyphRenderMode.SDFAA, 1024, 1024,
                AtlasPopulationMode.Dynamic, true);
            if (asset == null)
            {
                Debug.LogWarning("PixelFonts: could not create a font asset from '" + resourcePath + "'.");
                return TMP_Settings.defaultFontAsset;
            }

            asset.name = font.name + " SDF (runtime)";

            // The default TMP font is registered as a fallback for glyphs the
            // pixel font lacks.
            var fallback = TMP_Settings.defaultFontAsset;
            // The check stops the default font from being listed as its own fallback when it was
            // also the one returned.
            if (fallback != null && fallback != asset)
            {
                asset.fallbackFontAssetTable = new List<TMP_FontAsset> { fallback };
            }
            return asset;
        }
    }
}
