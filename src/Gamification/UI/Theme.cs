using TMPro;
using UnityEngine;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>Semantic text styles, chosen by intent rather than raw size.</summary>
    public enum TextStyle
    {
        /// <summary>
        /// Values follow declaration order from zero, and Unity stores enum fields as integers, so
        /// append new styles rather than reorder.
        /// </summary>
        Title,
        Heading,
        Label,
        Button,
        Body,
        BodySmall,
        Meta,
    }

    /// <summary>
    /// The warm pixel-art palette, the UI sprites and the fonts shared by every screen.
    /// </summary>
    public static class PixelTheme
    {
        public static readonly Color Gold = Hex("E8B54A");
        public static readonly Color Cream = Hex("F4E6C8");
        public static readonly Color DeepBrown = Hex("3B2416");
        public static readonly Color Sand = Hex("D8C39A");
        public static readonly Color Muted = Hex("8C7F6E");
        public static readonly Color MidBrown = Hex("6B4A30");
        public static readonly Color Orange = Hex("D9822B");
        public static readonly Color Blue = Hex("4A7BA6");
        public static readonly Color Tan = Hex("B0895A");
        public static readonly Color Terracotta = Hex("B5553A");
        public static readonly Color Teal = Hex("3F8A86");
        public static readonly Color Brown = Hex("5A3A24");
        public static readonly Color Ink = Hex("2A1C14");
        public static readonly Color Green = Hex("5E9B4F");

        /// <summary>The open parchment slot frame.</summary>
        public const string SlotOpen = "ui_slot_open";

        public static TMP_FontAsset HeadingFont => PixelFonts.Heading;

        public static TMP_FontAsset BodyFont => PixelFonts.Body;

        /// <summary>
        /// Sprites are cached by key, misses included, so Resources.Load runs once per key.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, Sprite> Sprites =
            new System.Collections.Generic.Dictionary<string, Sprite>();

        /// <summary>Six hex digits without '#', e.g. "3E5A6E", as an opaque colour.</summary>
        public static Color Hex(string hex)
        {
            int rgb = System.Convert.ToInt32(hex, 16);
            return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, 1f);
        }

        /// <summary>
        /// Loads the sprite under Resources/UI/ with the key's name. A null or empty key, or one
        /// with no sprite, gives null.
        /// </summary>
        public static Sprite Sprite(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            if (!Sprites.TryGetValue(key, out Sprite sprite))
            {
                sprite = Resources.Load<Sprite>("UI/" + key);
                Sprites[key] = sprite;
            }
            return sprite;
        }
    }

    /// <summary>Sprite keys of the icons shared by several screens.</summary>
    public static class IconKeys
    {
        public const string Scroll = "icon_scroll";
        public const string Album = "icon_album";
        public const string Keepsake = "icon_keepsake";
        public const string Trophy = "icon_trophy";
        public const string Journey = "icon_journey";
        public const string Stats = "icon_stats";
        public const string Journal = "icon_journal";
        public const string ArrowLeft = "icon_arrow_left";
        public const string ArrowRight = "icon_arrow_right";
        public const string Check = "icon_check";
    }
}

namespace LucillesJourney.UI
{
    /// <summary>Backdrop kinds, chosen per presentation.</summary>
    public enum BackdropKind
    {
        Menu,
        Ending,
    }
}
