/*
 * Builds Unity UI hierarchies in code. Each maker creates a child RectTransform under the given
 * parent through Rect, adds Image, TextMeshPro or Selectable components, and sizes the result with
 * a LayoutElement through Size so that the parent's layout group can place it. Sprites and fonts
 * are looked up by name in PixelTheme. When a lookup returns null, frames fall back to flat tinted
 * rectangles and buttons fall back to colour tint. The composite makers (button, bar, slider,
 * toggle, scroll view) call the primitives in a fixed order and wire click handlers that play
 * UISound.Click before the caller's action. PixelBar eases a fill toward a clamped target, and
 * ResponsiveGrid recomputes its column count from the available width on each horizontal layout
 * pass.
 */
using System;
using LucillesJourney.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>
    /// Builds every piece of UI programmatically - pixel frames, buttons, sliders, toggles,
    /// text, bars.
    ///
    /// Everything here is created at its final size - rects, text, borders. Text uses
    /// TextMeshPro, sized from UIFactory.SizeOf below.
    /// </summary>
    public static class UIFactory
    {
        public const int S = 3;   // integer pixel-art scale for icons and borders

        /// <summary>Font size for a style.</summary>
        public static float SizeOf(TextStyle style)
        {
            // The sizes do not follow the order of the styles: Body (44) is larger than Title (48)
            // is only slightly, and both are larger than Heading (32). Any style not listed here
            // gets 32.
            switch (style)
            {
                case TextStyle.Title:     return 48f;   // screen titles, dialogue speaker names
                case TextStyle.Heading:   return 32f;   // section headers, card titles
                case TextStyle.Body:      return 44f;   // dialogue, panel body copy
                case TextStyle.BodySmall: return 38f;   // captions, stat values, card descriptions
                case TextStyle.Label:     return 24f;   // small uppercase tags
                case TextStyle.Button:    return 24f;   // button / tab labels
                default:                  return 32f;
            }
        }

        public static bool UsesHeadingFont(TextStyle style)
        {
            // These four styles get the heading font and, in Text, an extra 18 of line spacing.
            // Every other style gets the body font.
            return style == TextStyle.Title || style == TextStyle.Heading
                || style == TextStyle.Label || style == TextStyle.Button;
        }

        // ----- component reuse (safe if Awake/OnEnable runs more than once) -----
        private static T GetOrAdd<T>(GameObject go) where T : Component
        {
            // Returning the existing component means repeated calls do not stack duplicates. The
            // caller then overwrites its settings.
            var c = go.GetComponent<T>();
            return c != null ? c : go.AddComponent<T>();
        }

        /// <summary>
        /// Any existing GridLayoutGroup is returned, including a ResponsiveGrid, so the responsive
        /// flag only matters when the object has no grid yet.
        /// </summary>
        private static GridLayoutGroup GetOrAddGrid(GameObject go, bool responsive)
        {
            var existing = go.GetComponent<GridLayoutGroup>();
            if (existing != null) return existing;
            // ResponsiveGrid derives from GridLayoutGroup, so it can be returned wherever a plain
            // grid is expected.
            return responsive ? go.AddComponent<ResponsiveGrid>()
                              : go.AddComponent<GridLayoutGroup>();
        }

        // ----- primitives -----
        public static RectTransform Rect(Transform parent, string name)
        {
            // The object is created with a RectTransform from the start. Passing false to
            // SetParent keeps local values, so the object is not offset by the parent's world
            // transform.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        public static void Stretch(RectTransform rt, float padding = 0)
        {
            // With the anchors at opposite corners, the offsets become insets. For example,
            // padding 9 keeps each edge 9 units inside the parent.
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(padding, padding);
            rt.offsetMax = new Vector2(-padding, -padding);
        }

        public static void Anchor(RectTransform rt, Vector2 anchor, Vector2 pivot, Vector2 position, Vector2 size)
        {
            // Both anchors collapse to one point. The size is then exactly sizeDelta, and the
            // position is measured from that point.
            rt.anchorMin = rt.anchorMax = anchor;
            rt.pivot = pivot;
            rt.anchoredPosition = position;
            rt.sizeDelta = size;
        }

        /// <summary>Add a LayoutElement with preferred/flex/min sizes (negative = leave unset).</summary>
        public static LayoutElement Size(GameObject go, float width = -1, float height = -1,
                                         float flexWidth = -1, float flexHeight = -1,
                                         float minWidth = -1, float minHeight = -1)
        {
            var le = GetOrAdd<LayoutElement>(go);
            // Giving a preferred width resets the flexible width to 0 unless flexWidth is also
            // given, so a fixed-size element does not stretch. For example, Size(go, 48, 48) gives
            // 48x48 with flex 0. Because the LayoutElement is reused, any value not passed keeps
            // whatever it had before.
            if (width >= 0) { le.preferredWidth = width; le.flexibleWidth = flexWidth >= 0 ? flexWidth : 0f; }
            else if (flexWidth >= 0) le.flexibleWidth = flexWidth;
            if (height >= 0) { le.preferredHeight = height; le.flexibleHeight = flexHeight >= 0 ? flexHeight : 0f; }
            else if (flexHeight >= 0) le.flexibleHeight = flexHeight;
            if (minWidth >= 0) le.minWidth = minWidth;
            if (minHeight >= 0) le.minHeight = minHeight;
            return le;
        }

        public static VerticalLayoutGroup VBox(GameObject go, float spacing = 0, int padding = 0,
                                               TextAnchor align = TextAnchor.UpperLeft,
                                               bool expandWidth = true, bool expandHeight = false)
        {
            var v = GetOrAdd<VerticalLayoutGroup>(go);
            v.spacing = spacing;
            v.padding = new RectOffset(padding, padding, padding, padding);
            v.childAlignment = align;
            // The group drives each child's size from that child's LayoutElement or preferred
            // size. The padding is the same on all four sides.
            v.childControlWidth = true; v.childControlHeight = true;
            v.childForceExpandWidth = expandWidth; v.childForceExpandHeight = expandHeight;
            return v;
        }

        public static HorizontalLayoutGroup HBox(GameObject go, float spacing = 0, int padding = 0,
                                                 TextAnchor align = TextAnchor.MiddleLeft,
                                                 bool expandWidth = false, bool expandHeight = true)
        {
            var h = GetOrAdd<HorizontalLayoutGroup>(go);
            h.spacing = spacing;
            h.padding = new RectOffset(padding, padding, padding, padding);
            h.childAlignment = align;
            h.childControlWidth = true; h.childControlHeight = true;
            h.childForceExpandWidth = expandWidth; h.childForceExpandHeight = expandHeight;
            return h;
        }

        public static GridLayoutGroup Grid(GameObject go, Vector2 cell, Vector2 spacing, int columns, bool responsive = false)
        {
            var g = GetOrAddGrid(go, responsive);
            g.cellSize = cell;
            g.spacing = spacing;
            // The column count is fixed here. For a ResponsiveGrid, it is replaced on every
            // horizontal layout pass.
            g.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            g.constraintCount = columns;
            g.childAlignment = TextAnchor.UpperLeft;
            return g;
        }

        public static void FitHeight(GameObject go)
        {
            var f = GetOrAdd<ContentSizeFitter>(go);
            // Height follows the preferred height of the content, such as the total of a VBox's
            // children. Width is left to the anchors or the parent.
            f.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            f.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        }

        public static void Spacer(Transform parent, float height = 0, float flexible = 0)
        {
            var rt = Rect(parent, "Spacer");
            // With height 0 and flexible 1, the spacer absorbs leftover space. With a height and
            // no flex, it is a fixed gap.
            Size(rt.gameObject, height: height, flexHeight: flexible);
        }

        /// <summary>Create an Image showing a named sprite at integer scale, centred.</summary>
        public static Image Icon(Transform parent, string name, string spriteName, int scale = S, Color? tint = null)
        {
            var rt = Rect(parent, name);
            var img = rt.gameObject.AddComponent<Image>();
            var sprite = PixelTheme.Sprite(spriteName);
            img.sprite = sprite;
            img.color = tint ?? Color.white;
            img.preserveAspect = true;
            img.raycastTarget = false;
            if (sprite != null)
            {
                // Size is the sprite rect times the scale. For example, a 16x16 sprite at S=3
                // becomes 48x48.
                Size(rt.gameObject, sprite.rect.width * scale, sprite.rect.height * scale);
            }
            else
            {
                // When the sprite is missing, a square of 16*scale is still reserved, so the
                // layout does not collapse.
                Size(rt.gameObject, 16 * scale, 16 * scale);
            }
            return img;
        }

        // ----- 9-sliced pixel containers -----
        public static Image Panel(Transform parent, string name, string spriteName = "ui_panel",
                                  Color? tint = null, bool raycast = false)
        {
            var rt = Rect(parent, name);
            var img = rt.gameObject.AddComponent<Image>();
            ApplyFrame(img, spriteName, tint ?? Color.white);
            // Panels ignore pointer input unless raycast is requested, so clicks pass through to
            // whatever is behind them.
            img.raycastTarget = raycast;
            return img;
        }

        public static void ApplyFrame(Image img, string spriteName, Color tint, int scale = S)
        {
            var sprite = PixelTheme.Sprite(spriteName);
            img.sprite = sprite;
            if (sprite != null)
            {
                // Sliced mode keeps the sprite's borders unscaled and stretches only the middle.
                img.type = Image.Type.Sliced;
                // pixels-per-unit multiplier so borders render at a constant physical size
                // regardless of the source art's PPU.
                img.pixelsPerUnitMultiplier = 4f / scale;
                img.color = tint;
            }
            else
            {
                img.type = Image.Type.Simple;
                // With no sprite, the Image is a plain rectangle. A white tint is swapped for
                // PixelTheme.Brown, and any other tint is kept.
                img.color = tint == Color.white ? PixelTheme.Brown : tint;
            }
        }

        /// <summary>A flat filled rectangle (used for bars fills, rows).</summary>
        public static Image Solid(Transform parent, string name, Color color)
        {
            var rt = Rect(parent, name);
            var img = rt.gameObject.AddComponent<Image>();
            img.color = color;
            img.raycastTarget = false;
            return img;
        }

        // ----- text -----
        public static TextMeshProUGUI Text(Transform parent, string name, string text,
                                           TextStyle style = TextStyle.Body, Color? color = null,
                                           TextAlignmentOptions align = TextAlignmentOptions.TopLeft)
        {
            var rt = Rect(parent, name);
            var t = rt.gameObject.AddComponent<TextMeshProUGUI>();
            t.font = UsesHeadingFont(style) ? PixelTheme.HeadingFont : PixelTheme.BodyFont;
            t.fontSize = SizeOf(style);
            t.color = color ?? PixelTheme.Cream;
            t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;   // word wrap, like Unity's UI Text did
            t.overflowMode = TextOverflowModes.Overflow;
            t.raycastTarget = false;
            // With rich text off, tag-like text in labels is shown literally.
            t.richText = false;
            t.text = text;
            // Heading-style text -> a larger line height, so subtitles wrapping onto a
            // second line don't overlap the line above. Left unset for body text.
            if (UsesHeadingFont(style)) t.lineSpacing = 18f;
            // A ScalableText is added to every text this factory makes, after its font size is
            // set.
            rt.gameObject.AddComponent<LucillesJourney.UI.ScalableText>();
            return t;
        }

        /// <summary>A 9-sliced pixel button. Optional icon sprite + label.</summary>
        public static Button MakeButton(Transform parent, string name, string label, Action onClick,
                                        ButtonKind kind = ButtonKind.Secondary,
                                        string iconName = null, float width = -1, float height = 54,
                                        TextAlignmentOptions align = TextAlignmentOptions.Center)
        {
            var rt = Rect(parent, name);
            var img = rt.gameObject.AddComponent<Image>();
            // Secondary, and any kind not listed below, keeps these two frames. Primary rests on
            // the hover frame.
            string normal = "ui_button", hover = "ui_button_hover";
            switch (kind)
            {
                case ButtonKind.Primary:   normal = "ui_button_hover"; hover = "ui_button_selected"; break;
                case ButtonKind.Tab:       normal = "ui_tab";          hover = "ui_button_hover";    break;
                case ButtonKind.TabActive: normal = "ui_tab_active";   hover = "ui_tab_active";      break;
                case ButtonKind.Card:      normal = "ui_slot_open";    hover = "ui_button_selected"; break;
            }
            ApplyFrame(img, normal, Color.white);

            var btn = rt.gameObject.AddComponent<Button>();
            btn.targetGraphic = img;
            btn.transition = Selectable.Transition.SpriteSwap;
            btn.spriteState = new SpriteState
            {
                highlightedSprite = PixelTheme.Sprite(hover),
                selectedSprite = PixelTheme.Sprite("ui_button_selected"),
                pressedSprite = PixelTheme.Sprite("ui_button_pressed"),
                disabledSprite = PixelTheme.Sprite("ui_button_disabled")
            };
            // Only the highlighted frame is checked. If it is missing, the button switches to
            // colour tint.
            if (btn.spriteState.highlightedSprite == null)
                btn.transition = Selectable.Transition.ColorTint; // fallback if frames not loaded

            // With a null onClick, no listener is added at all, so the button plays no click
            // sound. HoverSound is still added.
            if (onClick != null)
            {
                btn.onClick.AddListener(() => UISound.Click());
                btn.onClick.AddListener(() => onClick());
            }
            rt.gameObject.AddComponent<HoverSound>();

            var layoutEl = rt.gameObject.AddComponent<LayoutElement>();
            // Without a width, the button gets flexibleWidth 1, so buttons share a row's spare
            // width. Height is a minimum rather than a preferred size, so the button can grow.
            if (width >= 0) layoutEl.preferredWidth = width; else layoutEl.flexibleWidth = 1;
            layoutEl.minHeight = height;

            // icon + label row
            var row = HBox(rt.gameObject, spacing: 6, padding: S * 3, align: TextAnchor.MiddleCenter, expandHeight: false);

            if (!string.IsNullOrEmpty(iconName))
            {
                Icon(rt, "Icon", iconName);
            }
            if (!string.IsNullOrEmpty(label))
            {
                // dark text on active tab (cream would disappear on the brown frame)
                Color labelColor = kind == ButtonKind.TabActive ? PixelTheme.DeepBrown : PixelTheme.Cream;
                var txt = Text(rt, "Label", label, TextStyle.Button, labelColor, align);
                // The label takes all remaining width, so the align argument applies across the
                // whole button.
                Size(txt.gameObject, flexWidth: 1);
            }
            return btn;
        }

        public static void SetTabActive(Button button, bool active)
        {
            // This mirrors the frames MakeButton picks for Tab and TabActive, so a tab can change
            // state without being rebuilt. The target graphic must be an Image, as MakeButton sets
            // it; otherwise the cast throws.
            var img = (Image)button.targetGraphic;
            var frame = PixelTheme.Sprite(active ? "ui_tab_active" : "ui_tab");
            if (frame != null) img.sprite = frame;
            // SpriteState is a struct, so it is copied, edited, then assigned back. Editing it in
            // place would not reach the button.
            var ss = button.spriteState;
            ss.highlightedSprite = PixelTheme.Sprite(active ? "ui_tab_active" : "ui_button_hover");
            button.spriteState = ss;
            // The first TMP_Text found is taken as the label. In MakeButton, the label is the only
            // text child.
            var label = button.GetComponentInChildren<TMP_Text>();
            if (label != null) label.color = active ? PixelTheme.DeepBrown : PixelTheme.Cream;
        }

        // ----- bars -----
        /// <summary>A pixel bar: bordered track with a stretched fill image. Animated via PixelBar.</summary>
        public static PixelBar Bar(Transform parent, string name, Color fillColor, float height = 24f)
        {
            var track = Panel(parent, name, "ui_bar_frame");
            Size(track.gameObject, height: height, flexWidth: 1);

            var fillRT = Rect(track.transform, "Fill");
            // The fill is inset 9 on every side so it sits inside the frame's border.
            Stretch(fillRT, 9);
            var fill = fillRT.gameObject.AddComponent<Image>();
            fill.sprite = PixelTheme.Sprite("ui_bar_fill");
            fill.color = fillColor;
            fill.raycastTarget = false;
            // A horizontal fill from the left edge that starts empty. PixelBar then moves
            // fillAmount.
            fill.type = Image.Type.Filled;
            fill.fillMethod = Image.FillMethod.Horizontal;
            fill.fillOrigin = 0;
            fill.fillAmount = 0;

            var bar = track.gameObject.AddComponent<PixelBar>();
            // Wiring the fill here lets callers drive the bar only through SetValue.
            bar.Init(fill);
            return bar;
        }

        public static Slider MakeSlider(Transform parent, string name, float min, float max, float value,
                                        Action<float> onChanged)
        {
            var track = Rect(parent, name);
            Size(track.gameObject, height: 42, flexWidth: 1);

            var bg = Panel(track, "Background", "ui_slider_bg");
            Stretch(bg.rectTransform);

            // Fill area
            var fillArea = Rect(track, "Fill Area");
            // The fill area is inset 15, so the gold fill stays inside the background's border.
            Stretch(fillArea, 15);
            var fill = Rect(fillArea, "Fill");
            var fillImg = fill.gameObject.AddComponent<Image>();
            fillImg.sprite = PixelTheme.Sprite("ui_bar_fill");
            fillImg.color = PixelTheme.Gold;
            fillImg.raycastTarget = false;
            // The fill is anchored to the left edge with zero size. The Slider moves its right
            // anchor to the normalised value, so its width tracks the value.
            fill.anchorMin = Vector2.zero; fill.anchorMax = new Vector2(0, 1);
            fill.sizeDelta = Vector2.zero;

            // Handle area
            var handleArea = Rect(track, "Handle Slide Area");
            Stretch(handleArea);
            // The handle range is inset 24 horizontally, so the centre of the 42-wide knob stops
            // 24 units in from each end.
            handleArea.offsetMin = new Vector2(24, 0); handleArea.offsetMax = new Vector2(-24, 0);
            var handle = Rect(handleArea, "Handle");
            var handleImg = handle.gameObject.AddComponent<Image>();
            handleImg.sprite = PixelTheme.Sprite("ui_knob");
            handleImg.color = Color.white;
            handle.sizeDelta = new Vector2(42, 42);
            if (handleImg.sprite == null) handleImg.color = PixelTheme.Gold;

            var slider = track.gameObject.AddComponent<Slider>();
            slider.fillRect = fill;
            slider.handleRect = handle;
            slider.targetGraphic = handleImg;
            slider.direction = Slider.Direction.LeftToRight;
            // Min and max are set before value so the value is clamped to the new range. For
            // example, value 50 set first would clamp to 1 under the default 0..1 range.
            slider.minValue = min; slider.maxValue = max; slider.value = value;
            var colors = slider.colors;
            colors.highlightedColor = PixelTheme.Gold;
            colors.selectedColor = PixelTheme.Gold;
            colors.pressedColor = PixelTheme.Orange;
            slider.colors = colors;
            // The listener is added after the initial value, so building the slider does not call
            // onChanged.
            slider.onValueChanged.AddListener(v => onChanged?.Invoke(v));
            return slider;
        }

        public static Toggle MakeToggle(Transform parent, string name, string label, bool value, Action<bool> onChanged)
        {
            var row = Rect(parent, name);
            Size(row.gameObject, height: 42, flexWidth: 1);
            HBox(row.gameObject, spacing: 12, align: TextAnchor.MiddleLeft, expandHeight: false);

            var box = Panel(row, "Box", null);
            // The frame set by Panel is replaced with the toggle box sprite, drawn unsliced.
            box.sprite = PixelTheme.Sprite("ui_toggle_box");
            box.type = Image.Type.Simple;
            // preserve the bordered frame's own proportions (it's not square)
            box.color = box.sprite != null ? Color.white : PixelTheme.Brown;
            box.preserveAspect = true;
            box.raycastTarget = true;
            Size(box.gameObject, 48, 48);

            // the tick graphic is a child of the box, stretched to fill it
            var check = Icon(box.transform, "Check", "ui_toggle_check");
            Stretch(check.rectTransform);
            // Icon added a LayoutElement. The check is sized by stretching instead, so that
            // element is removed; Destroy takes effect at the end of the frame.
            Destroy(check.GetComponent<LayoutElement>());

            Text(row, "Label", label, TextStyle.Body, PixelTheme.Cream, TextAlignmentOptions.MidlineLeft);

            // The Toggle sits on the whole row. The box is its tint target, and the check is the
            // graphic shown while it is on.
            var toggle = row.gameObject.AddComponent<Toggle>();
            toggle.targetGraphic = box;
            toggle.graphic = check;
            toggle.isOn = value;
            var colors = toggle.colors;
            colors.highlightedColor = PixelTheme.Gold;
            colors.selectedColor = PixelTheme.Gold;
            toggle.colors = colors;
            // isOn was set before this listener, so the initial value plays no sound and does not
            // call onChanged. Later changes do both.
            toggle.onValueChanged.AddListener(v => { UISound.Click(); onChanged?.Invoke(v); });
            return toggle;
        }

        private static void Destroy(UnityEngine.Object o)
        {
            // A null check around Object.Destroy, which does not remove the object until the end
            // of the frame.
            if (o != null) UnityEngine.Object.Destroy(o);
        }

        /// <summary>Vertical scroll container (with a chunky scrollbar). Returns the content transform.</summary>
        public static RectTransform ScrollView(Transform parent, string name, out ScrollRect scroll)
        {
            var root = Rect(parent, name);
            scroll = root.gameObject.AddComponent<ScrollRect>();
            Size(root.gameObject, flexWidth: 1, flexHeight: 1);

            var viewport = Rect(root, "Viewport");
            // The scroll rect resizes the viewport while the scrollbar shows (see
            // verticalScrollbarVisibility); a top-left pivot keeps that shrink on the right side.
            viewport.pivot = new Vector2(0, 1);
            Stretch(viewport);
            viewport.offsetMax = new Vector2(-30, 0); // make room for the scrollbar
            viewport.gameObject.AddComponent<RectMask2D>();

            var content = Rect(viewport, "Content");
            content.anchorMin = new Vector2(0, 1); content.anchorMax = new Vector2(1, 1); content.pivot = new Vector2(0.5f, 1);
            // The content spans the viewport width minus 9 and hangs from the top edge. Its height
            // starts at 0, so something must size it before it can scroll.
            content.sizeDelta = new Vector2(-9, 0);

            // Chunky vertical scrollbar (right edge): track image + a draggable handle.
            var bar = Rect(root, "Scrollbar");
            // A 24-wide strip pinned to the right edge at full height. The viewport's 30-unit
            // right inset leaves a 6-unit gap, matching verticalScrollbarSpacing.
            bar.anchorMin = new Vector2(1, 0); bar.anchorMax = new Vector2(1, 1); bar.pivot = new Vector2(1, 0.5f);
            bar.sizeDelta = new Vector2(24, 0);
            ApplyFrame(bar.gameObject.AddComponent<Image>(), "ui_slider_bg", Color.white);

            var slidingArea = Rect(bar, "Sliding Area");
            Stretch(slidingArea, 3);
            var handleRT = Rect(slidingArea, "Handle");
            // The handle is stretched over the sliding area. The Scrollbar then drives its anchors
            // from its size and value.
            Stretch(handleRT, 0);
            var handleImg = handleRT.gameObject.AddComponent<Image>();
            ApplyFrame(handleImg, "ui_button_hover", Color.white);

            var scrollbar = bar.gameObject.AddComponent<Scrollbar>();
            scrollbar.handleRect = handleRT;
            scrollbar.targetGraphic = handleImg;
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            // Navigation is off, so D-pad or keyboard focus skips the scrollbar.
            scrollbar.navigation = new Navigation { mode = Navigation.Mode.None };

            scroll.viewport = viewport;
            scroll.content = content;
            scroll.horizontal = false; scroll.vertical = true;
            // Clamped stops scrolling at the ends, with no elastic overshoot.
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 40;
            scroll.verticalScrollbar = scrollbar;
            // This hides the bar when the content fits and widens the viewport to match. The
            // ScrollRect then controls the viewport's size.
            scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;
            scroll.verticalScrollbarSpacing = 6;

            // Auto-scroll to whichever focusable element is currently selected, so a gamepad D-pad
            // or keyboard arrow-key navigation keeps highlighted options in view.
            var follow = root.gameObject.AddComponent<ScrollFollowSelection>();
            follow.Init(scroll);

            // Callers add their rows to the returned content. The ScrollRect is available through
            // the out parameter.
            return content;
        }

        /// <summary>A tappable card: 9-sliced frame with a Button. Returns the button.</summary>
        public static Button MakeCardButton(Transform parent, string name, Action onClick,
                                            string spriteName = PixelTheme.SlotOpen)
        {
            // Raycast is enabled so the card frame itself receives taps.
            var img = Panel(parent, name, spriteName, raycast: true);
            var btn = img.gameObject.AddComponent<Button>();
            btn.targetGraphic = img;
            btn.transition = Selectable.Transition.ColorTint;
            var colors = btn.colors;
            // Colour tint multiplies the frame's colour: near-white warm when highlighted, deeper
            // gold when selected or pressed.
            colors.highlightedColor = new Color(1f, 0.96f, 0.8f);
            colors.selectedColor = new Color(1f, 0.9f, 0.55f);
            colors.pressedColor = new Color(0.9f, 0.8f, 0.5f);
            btn.colors = colors;
            if (onClick != null)
            {
                btn.onClick.AddListener(() => { UISound.Click(); onClick(); });
            }
            img.gameObject.AddComponent<HoverSound>();
            return btn;
        }

        /// <summary>Make any graphic a focusable Selectable (for non-button rows in scroll lists).</summary>
        public static Selectable MakeFocusable(Graphic graphic)
        {
            var sel = graphic.gameObject.AddComponent<Selectable>();
            sel.targetGraphic = graphic;
            sel.transition = Selectable.Transition.ColorTint;
            var colors = sel.colors;
            colors.highlightedColor = new Color(1f, 0.96f, 0.8f);
            colors.selectedColor = new Color(1f, 0.93f, 0.62f);
            // Pressed reuses the selected colour, so there is no separate press flash.
            colors.pressedColor = colors.selectedColor;
            sel.colors = colors;
            // Raycasting is switched on here because Solid and the other factory graphics turn it
            // off, and the row must be able to take pointer focus.
            graphic.raycastTarget = true;
            return sel;
        }

        public static void ClearChildren(Transform parent)
        {
            // Children are walked from the end. Each one is deactivated first so layout groups
            // ignore it at once, since Destroy removes it only at the end of the frame.
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                var go = parent.GetChild(i).gameObject;
                go.SetActive(false);
                UnityEngine.Object.Destroy(go);
            }
        }
    }

    /// <summary>Animates toward a 0..1 target at a steady, game-feel-friendly speed.</summary>
    public class PixelBar : MonoBehaviour
    {
        private Image fill;
        /// <summary>
        /// The target is kept in 0..1. fill.fillAmount lags behind it while the bar animates.
        /// </summary>
        private float target;

        public void Init(Image fillImage) { fill = fillImage; }

        public void SetValue(float value, bool animate = true)
        {
            target = Mathf.Clamp01(value);
            // The value is applied instantly when animation is off, when reduced motion is on, or
            // when the component is inactive. Update does not run on a disabled component, so an
            // animation would stall there.
            if (!animate || SettingsManager.ReducedMotion || !isActiveAndEnabled)
                fill.fillAmount = target;
        }

        private void Update()
        {
            if (fill == null) return;
            // Once the fill is within floating-point tolerance of the target, the bar stops
            // writing.
            if (Mathf.Approximately(fill.fillAmount, target)) return;
            // The fill moves 1.5 units per second of unscaled time, so a full 0-to-1 fill takes
            // about 0.67 s and still runs while timeScale is 0.
            fill.fillAmount = Mathf.MoveTowards(fill.fillAmount, target, Time.unscaledDeltaTime * 1.5f);
        }
    }

    /// <summary>Grid that picks column count from available width (touch-first list layouts).</summary>
    public class ResponsiveGrid : GridLayoutGroup
    {
        public override void SetLayoutHorizontal()
        {
            // This is the usable width inside the padding. It is zero or negative before the first
            // layout, and then the previous column count is kept.
            float w = rectTransform.rect.width - padding.horizontal;
            if (w > 0f)
            {
                // Columns that fit, counting one spacing per cell beyond the first. For example,
                // with w=700, cell 200 and spacing 20: 720/220 = 3.27, giving 3 columns (3*200 +
                // 2*20 = 640). The result is at least 1 even when w is narrower than a cell.
                int cols = Mathf.Max(1, Mathf.FloorToInt((w + spacing.x) / (cellSize.x + spacing.x)));
                constraint = Constraint.FixedColumnCount;
                constraintCount = cols;
            }
            // The base grid then places the children using the column count just set.
            base.SetLayoutHorizontal();
        }
    }
}
