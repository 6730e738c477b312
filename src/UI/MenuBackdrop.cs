/*
 * Builds a layered pixel-art backdrop on its own overlay canvas and animates it every frame,
 * either as the main-menu night scene or as the ending sunset scene. Create makes the GameObject
 * and calls Build, which loads the anchor JSON, sets up the canvas and a fixed 1920x1080 stage,
 * and runs the builder for the chosen kind. Each builder fills fields such as starsTop, clouds,
 * fireflyDots or bird and leaves them null when a sprite is missing. Update then refits the stage,
 * eases the parallax offset and animates whichever of those fields exist. Every per-frame effect
 * checks the ReducedMotion setting and falls back to a still pose.
 */
using System;
using System.Collections.Generic;
using LucillesJourney.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace LucillesJourney.UI
{
    /// <summary>
    /// A hand-drawn storybook backdrop behind a UI screen.
    ///
    /// Layers are pixel art scaled by 5 in ONE step (art px * 5). A 320x180 source
    /// becomes 1600x900, and the stage is scaled again so it always covers the
    /// screen. Anchor positions come from menu_anchors.json and are given in the
    /// art's own pixels.
    ///
    /// The backdrop adds a NoInterfaceScale to its own root canvas, so the 5x
    /// rescale here is the one place that factor is applied. Everything animates
    /// in unscaled time. With reduced motion everything holds still.
    /// </summary>
    public class MenuBackdrop : MonoBehaviour
    {
        /// <summary>
        /// Multiplies sprite rect sizes and every art-pixel offset; parallax steps and positions
        /// are whole multiples of it.
        /// </summary>
        public const int S = 5; // art px -> stage px
        private const float StageW = 1920f;
        private const float StageH = 1080f;
        /// <summary>
        /// Chooses both the builder in Build and the per-frame updater in Update.
        /// </summary>
        private BackdropKind kind;
        /// <summary>
        /// Starts as a default instance, so a missing or unreadable JSON still leaves usable anchor
        /// data.
        /// </summary>
        private MenuAnchorFile anchors = new MenuAnchorFile();
        private Canvas canvas;
        private RectTransform stage;
        /// <summary>
        /// Only layers built with a positive strength are added here; UpdateParallax rewrites their
        /// positions each frame.
        /// </summary>
        private readonly List<ParallaxLayer> parallax = new List<ParallaxLayer>();
        /// <summary>
        /// Smoothed look direction, roughly in -1..1 per axis, shared by every parallax layer.
        /// </summary>
        private Vector2 look;

        // Art-driven extras.
        private Image starsTop;
        /// <summary>
        /// Starts at 0, so the first Menu update toggles the top star field at once.
        /// </summary>
        private float nextTwinkle;
        private Image sunGlow;
        private Image windowGlow;
        private RectTransform clouds;
        /// <summary>
        /// Width of one cloud copy in stage pixels; it stays 0 when no cloud sprite loaded, and
        /// UpdateClouds then does nothing.
        /// </summary>
        private float cloudWidth;
        private RectTransform grass;
        private Image[] fireflyDots;
        private Image[] fireflyHalos;
        private float[] fireflySeed;
        private AnchorRect fireflyArea;
        private RectTransform groundLayer;
        private RectTransform smokeRoot;
        /// <summary>
        /// Each live smoke puff with the unscaled time it spawned; UpdateSmoke ages, moves and
        /// removes them.
        /// </summary>
        private readonly List<(Image dot, float born)> smoke = new List<(Image, float)>();
        private float nextSmoke;
        /// <summary>
        /// Sprite names already warned about, so each missing sprite is logged once.
        /// </summary>
        private readonly HashSet<string> warned = new HashSet<string>();

        // Ending scene.
        private RectTransform sunRect;
        /// <summary>
        /// Sun positions in the sky layer's centred pixels; only Y differs between them.
        /// </summary>
        private Vector2 sunStart, sunEnd;
        private Image figures;
        private Sprite[] figureFrames;
        private Image bird;
        private Sprite[] birdFrames;
        private BirdPath birdPath;
        /// <summary>
        /// Seconds after build before the bird's first flight.
        /// </summary>
        private float birdStart = 4f;
        private Image[] dust;
        private float[] dustSeed;
        private AnchorRect dustArea;
        private RectTransform dustRoot;
        /// <summary>
        /// Unscaled time at build; the ending's sun and bird timings count from here.
        /// </summary>
        private float born;

        public static MenuBackdrop Create(BackdropKind kind)
        {
            GameObject go = new GameObject("Backdrop_" + kind);
            MenuBackdrop b = go.AddComponent<MenuBackdrop>();
            b.Build(kind);
            return b;
        }

        private bool Reduced => SettingsManager.ReducedMotion;

        private void Build(BackdropKind backdropKind)
        {
            kind = backdropKind;
            born = Time.unscaledTime;

            // When the asset is absent, anchors keeps its defaults; a parse that returns null also
            // keeps them.
            TextAsset json = Resources.Load<TextAsset>("Menu/menu_anchors");
            if (json != null)
            {
                try { anchors = JsonUtility.FromJson<MenuAnchorFile>(json.text) ?? anchors; }
                catch (Exception e) { Debug.LogWarning($"MenuBackdrop: could not read menu_anchors.json. {e.Message}"); }
            }

            canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A low sort order puts this overlay under canvases with a higher order.
            canvas.sortingOrder = -100;

            CanvasScaler scaler = gameObject.AddComponent<CanvasScaler>();
            // Scales with screen size against 1920x1080, blending width and height equally.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(StageW, StageH);
            scaler.matchWidthOrHeight = 0.5f;

            // The art this canvas holds is scaled by S itself, so no interface
            // scale is stacked on top.
            gameObject.AddComponent<NoInterfaceScale>();

            // The stage is always 1920x1080 and centred; FitStage scales it to cover the canvas.
            GameObject stageGo = new GameObject("Stage", typeof(RectTransform));
            stageGo.transform.SetParent(transform, false);
            stage = (RectTransform)stageGo.transform;
            stage.anchorMin = stage.anchorMax = new Vector2(0.5f, 0.5f);
            stage.sizeDelta = new Vector2(StageW, StageH);

            if (kind == BackdropKind.Menu) BuildMenu();
            else BuildEnding();

            // Runs one update right away so the first drawn frame already has positions, alphas
            // and frames set.
            Update();
        }

        /// <summary>
        /// Returns null for a missing sprite; warned.Add is false on repeats, so the warning prints
        /// only once per name.
        /// </summary>
        private Sprite Load(string name)
        {
            Sprite s = Resources.Load<Sprite>("Menu/" + name);
            if (s == null && warned.Add(name))
                Debug.LogWarning($"MenuBackdrop: missing sprite 'Resources/Menu/{name}'.");
            return s;
        }

        /// <summary>
        /// Creates a centred, non-raycast Image; with a null sprite its size is left at the default
        /// instead of art size times S.
        /// </summary>
        private Image AddImage(Transform parent, string name, Sprite sprite, Vector2 pivot)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = pivot;
            Image img = go.GetComponent<Image>();
            img.sprite = sprite;
            img.raycastTarget = false;
            if (sprite != null) rt.sizeDelta = sprite.rect.size * S; // the one factor
            return img;
        }

        /// <summary>
        /// Returns null when the sprite is missing, so callers test the result before use; layers
        /// are stacked in call order, later ones drawing on top.
        /// </summary>
        private RectTransform AddLayer(string spriteName, float parallaxStrength)
        {
            Sprite sprite = Load(spriteName);
            if (sprite == null) return null;
            RectTransform rt = AddImage(stage, spriteName, sprite, new Vector2(0.5f, 0.5f)).rectTransform;
            if (parallaxStrength > 0f)
                parallax.Add(new ParallaxLayer { Rect = rt, Strength = parallaxStrength });
            return rt;
        }

        /// <summary>Position in the layer's art pixel space (Y down) -> centred layer px.</summary>
        private static Vector2 InLayer(RectTransform layer, float px, float py)
        {
            // Recovers the layer's art size, then shifts the origin to the centre and flips Y. For
            // a 320x180 art layer (1600x900), art point (160, 0) becomes (0, 450), the top centre.
            Vector2 size = layer.sizeDelta / S;
            return new Vector2((px - size.x * 0.5f) * S, (size.y * 0.5f - py) * S);
        }

        // ---- builders ------------------------------------------------------

        private void BuildMenu()
        {
            // Build order is draw order: sky and stars at the back, grass and vignette at the
            // front.
            AddLayer("menu_sky", 0f);
            AddLayer("menu_stars_0", 0f);
            RectTransform top = AddLayer("menu_stars_1", 0f);
            starsTop = top ? top.GetComponent<Image>() : null;

            RectTransform glow = AddLayer("menu_sun_glow", 1.5f);
            sunGlow = glow ? glow.GetComponent<Image>() : null;

            // Clouds sit 11 art px below the stage top and are not in the parallax list.
            BuildClouds("menu_clouds", 2.2f, 11f);

            AddLayer("menu_hills_far", 3f);
            AddLayer("menu_hills_mid", 7f);

            // Window glow, fireflies and smoke are children of the ground layer, so they move with
            // its parallax.
            groundLayer = AddLayer("menu_ground", 12f);
            if (groundLayer != null)
            {
                Sprite windowGlowSprite = Load("menu_window_glow");
                if (windowGlowSprite != null)
                {
                    windowGlow = AddImage(groundLayer, "WindowGlow", windowGlowSprite, new Vector2(0.5f, 0.5f));
                    windowGlow.rectTransform.anchoredPosition = Vector2.zero;
                }

                BuildFireflies();

                GameObject smokeGo = new GameObject("Smoke", typeof(RectTransform));
                smokeGo.transform.SetParent(groundLayer, false);
                smokeRoot = (RectTransform)smokeGo.transform;
                smokeRoot.anchorMin = smokeRoot.anchorMax = new Vector2(0.5f, 0.5f);
            }

            Sprite fg = Load("menu_foreground_grass");
            if (fg != null)
            {
                // Pivot at the bottom edge; -540 is the stage's lower edge, so the grass hangs
                // from there and parallax can shift it without a gap.
                Image img = AddImage(stage, "ForegroundGrass", fg, new Vector2(0.5f, 0f));
                grass = img.rectTransform;
                grass.anchoredPosition = new Vector2(0f, -540f); // bleed off the bottom
                // Strongest parallax of all layers; UpdateParallax adds its offset to the same
                // -540 base.
                parallax.Add(new ParallaxLayer { Rect = grass, Strength = 16f });
            }

            // Added last so it draws over every layer.
            AddVignette();
        }

        private void BuildEnding()
        {
            RectTransform skyRt = AddLayer("ending_sky", 0f);

            Sprite sun = Load("ending_sun");
            if (sun != null && skyRt != null)
            {
                Image img = AddImage(skyRt, "Sun", sun, new Vector2(0.5f, 0.5f));
                sunRect = img.rectTransform;
                EndingAnchorData e = anchors.ending;
                // Both ends use sunStartX, so the sun moves straight down.
                sunStart = InLayer(skyRt, e.sunStartX, e.sunStartY);
                sunEnd   = InLayer(skyRt, e.sunStartX, e.sunEndY);
                sunRect.anchoredPosition = sunStart;
            }

            BuildClouds("ending_clouds", 1.5f, 8f);

            // Without the first frame no bird is built; a missing second frame is replaced below.
            birdFrames = new[] { Load("ending_bird_0"), Load("ending_bird_1") };
            if (birdFrames[0] != null && skyRt != null)
            {
                bird = AddImage(skyRt, "Bird", birdFrames[0], new Vector2(0.5f, 0.5f));
                // Hidden until UpdateEnding shows it during a flight.
                bird.enabled = false;
                birdPath = anchors.ending.birdPath;
                // A missing second frame falls back to the first.
                birdFrames = new[] { birdFrames[0], birdFrames[1] ?? birdFrames[0] };
            }

            RectTransform glow = AddLayer("ending_glow", 1.5f);
            sunGlow = glow ? glow.GetComponent<Image>() : null;

            AddLayer("ending_hills_far", 3f);
            AddLayer("ending_hills_mid", 7f);

            RectTransform road = AddLayer("ending_road", 12f);

            figureFrames = new[] { Load("ending_figures_0"), Load("ending_figures_1") };
            if (road != null && figureFrames[0] != null)
            {
                // Bottom-centre pivot, so the figures anchor point is where their lower edge sits
                // on the road.
                figures = AddImage(road, "Family", figureFrames[0], new Vector2(0.5f, 0f));
                figures.rectTransform.anchoredPosition =
                    InLayer(road, anchors.ending.figuresX, anchors.ending.figuresY);
                figureFrames[1] = figureFrames[1] ?? figureFrames[0];
            }

            BuildDust(road);
            AddVignette();
        }

        private void BuildClouds(string spriteName, float speedUnused, float yArtPx)
        {
            Sprite sprite = Load(spriteName);
            if (sprite == null) return;

            GameObject go = new GameObject("Clouds", typeof(RectTransform));
            go.transform.SetParent(stage, false);
            clouds = (RectTransform)go.transform;
            clouds.anchorMin = clouds.anchorMax = new Vector2(0.5f, 0.5f);

            // Puts the strip's top edge yArtPx art px below the stage top. With yArtPx 11 and a 40
            // px tall sprite, centre Y = 540 - (11 + 20) * 5 = 385, top = 485 = 540 - 55.
            clouds.anchoredPosition =
                new Vector2(0f, StageH * 0.5f - (yArtPx + sprite.rect.height * 0.5f) * S);
            cloudWidth = sprite.rect.width * S;

            // Two copies joined edge to edge.
            for (int i = 0; i < 2; i++)
            {
                // Copy 0 at 0 and copy 1 one width to the right; UpdateClouds relies on this child
                // order.
                Image img = AddImage(clouds, "Cloud" + i, sprite, new Vector2(0.5f, 0.5f));
                img.rectTransform.anchoredPosition = new Vector2(i * cloudWidth, 0f);
            }
        }

        private void BuildFireflies()
        {
            Sprite dotSprite = Load("menu_firefly");
            Sprite halo = Load("menu_firefly_glow");
            if (dotSprite == null || groundLayer == null) return;

            // A fixed seed gives the same firefly layout every build.
            int count = 16;
            fireflyDots = new Image[count];
            fireflyHalos = new Image[count];
            fireflySeed = new float[count];
            fireflyArea = anchors.menu.fireflyRect;

            System.Random rng = new System.Random(7);
            for (int i = 0; i < count; i++)
            {
                fireflySeed[i] = (float)rng.NextDouble() * 100f;
                if (halo != null)
                    fireflyHalos[i] = AddImage(groundLayer, "FireflyGlow" + i, halo, new Vector2(0.5f, 0.5f));
                fireflyDots[i] = AddImage(groundLayer, "Firefly" + i, dotSprite, new Vector2(0.5f, 0.5f));
            }
        }

        private void BuildDust(RectTransform road)
        {
            Sprite sprite = Load("ending_dust");
            Sprite big = Load("ending_dust_big");
            if (sprite == null || road == null) return;

            GameObject go = new GameObject("Dust", typeof(RectTransform));
            go.transform.SetParent(road, false);
            dustRoot = (RectTransform)go.transform;
            dustRoot.anchorMin = dustRoot.anchorMax = new Vector2(0.5f, 0.5f);

            // 28 motes from seed 11; every fourth one (7 in all) uses the big sprite when it
            // exists.
            dust = new Image[28];
            dustSeed = new float[28];
            dustArea = anchors.ending.dustRect;
            System.Random rng = new System.Random(11);
            for (int i = 0; i < 28; i++)
            {
                dustSeed[i] = (float)rng.NextDouble() * 100f;
                dust[i] = AddImage(dustRoot, "Dust" + i, (i % 4 == 0 && big != null) ? big : sprite,
                    new Vector2(0.5f, 0.5f));
            }
        }

        private void AddVignette()
        {
            Sprite sprite = Load("menu_vignette");
            if (sprite == null) return;
            Image img = AddImage(stage, "Vignette", sprite, new Vector2(0.5f, 0.5f));
            // Stretch to cover the stage.
            img.rectTransform.sizeDelta = new Vector2(StageW, StageH) * 1.02f;
        }

        // ---- animation -----------------------------------------------------

        private void Update()
        {
            // Refitted every frame so window resizes are followed.
            FitStage();
            float t = Time.unscaledTime;

            UpdateParallax(t);
            if (kind == BackdropKind.Menu) UpdateMenu(t);
            else UpdateEnding(t);
            // Runs after the scene updater because it alone positions both cloud copies.
            UpdateClouds(t); // owns both clouds transforms every frame
        }

        private void FitStage()
        {
            // Cover, never fit.
            Rect r = ((RectTransform)transform).rect;
            if (r.width <= 0f || r.height <= 0f) return;
            // Takes the larger ratio so the stage covers the canvas and crops the overflow; a
            // 2400x1080 canvas gives max(1.25, 1) = 1.25, so the stage becomes 2400x1350.
            float scale = Mathf.Max(r.width / StageW, r.height / StageH);
            stage.localScale = new Vector3(scale, scale, 1f);
        }

        private void UpdateParallax(float t)
        {
            Vector2 target = Vector2.zero;
            if (!Reduced)
            {
                Vector2 p = Vector2.zero;
                if (Pointer.current != null && Screen.width > 0 && Screen.height > 0)
                {
                    Vector2 pos = Pointer.current.position.ReadValue();
                    // Pointer maps to -1..1 on each axis, 0 at screen centre.
                    p = new Vector2(Mathf.Clamp(pos.x / Screen.width * 2f - 1f, -1f, 1f),
                                    Mathf.Clamp(pos.y / Screen.height * 2f - 1f, -1f, 1f));
                }
                // A slow sine adds horizontal sway even with the pointer still; vertical gets less
                // weight than horizontal.
                target = new Vector2(p.x * 0.7f + Mathf.Sin(t * 0.13f) * 0.3f, p.y * 0.5f);
            }
            // Frame-rate independent easing at rate 3/s, about 95% of the way after one second;
            // with reduced motion the target is zero, so layers ease back to centre.
            look = Vector2.Lerp(look, target, 1f - Mathf.Exp(-3f * Time.unscaledDeltaTime));

            foreach (ParallaxLayer layer in parallax)
            {
                if (layer.Rect == null) continue;
                // Rounds to whole art pixels before scaling, so layers move in 5 px steps. With
                // look.x 0.5 and strength 12, dx = -6 * 5 = -30; with look.y 0.4, dy = round(-1.2)
                // * 5 = -5.
                float dx = Mathf.Round(-look.x * layer.Strength) * S;
                float dy = Mathf.Round(-look.y * layer.Strength * 0.25f) * S;
                // Grass keeps the -540 base set when it was built; every other layer's base is the
                // centre.
                Vector2 basePos = layer.Rect == grass ? new Vector2(0f, -540f) : Vector2.zero;
                layer.Rect.anchoredPosition = basePos + new Vector2(dx, dy);
            }
        }

        private void UpdateClouds(float t)
        {
            if (clouds == null || cloudWidth <= 0f) return;
            // Scrolls 3 art px (15 stage px) per second and wraps at one width; with width 1600 at
            // t = 120, offset = 1800 % 1600 = 200.
            float offset = Reduced ? 0f : (t * 3f * S) % cloudWidth;
            // Children 0 and 1 are the two copies made in BuildClouds.
            RectTransform a = clouds.GetChild(0).GetComponent<RectTransform>();
            RectTransform b = clouds.GetChild(1).GetComponent<RectTransform>();
            a.anchoredPosition = new Vector2(-offset, 0f);
            b.anchoredPosition = new Vector2(cloudWidth - offset, 0f);
        }

        private void UpdateMenu(float t)
        {
            // The second star field toggles on and off every 0.6-1.6 s.
            if (starsTop != null)
            {
                // With reduced motion the top stars stay shown.
                if (Reduced) starsTop.enabled = true;
                else if (t >= nextTwinkle)
                {
                    starsTop.enabled = !starsTop.enabled;
                    nextTwinkle = t + UnityEngine.Random.Range(0.6f, 1.6f);
                }
            }

            if (sunGlow != null)
                SetAlpha(sunGlow, Reduced ? 1f : 0.82f + 0.18f * Mathf.Sin(t * 0.5f));

            // Window glow flickers between 0.78 and 1.0 in steps.
            if (windowGlow != null)
            {
                // The two sines sum to 0..2; times 1.5 and rounded gives 0..3, divided by 3 gives
                // four levels, so alpha is 0.78, 0.853, 0.927 or 1.0.
                float lit = Reduced ? 1f : 0.78f + 0.22f *
                    Mathf.Round((Mathf.Sin(t * 1.7f) * 0.5f + Mathf.Sin(t * 3.1f + 1f) * 0.5f + 1f) * 1.5f) / 3f;
                SetAlpha(windowGlow, lit);
            }

            if (fireflyDots != null)
            {
                for (int i = 0; i < fireflyDots.Length; i++)
                {
                    float seed = fireflySeed[i];
                    // The seed fixes each firefly's base spot inside the area, and the sine drift
                    // adds up to 14 art px in X and 7 in Y, which can carry it past the area's
                    // edge.
                    float px = fireflyArea.x + Mathf.Repeat(seed * 13.7f, fireflyArea.w)
                             + (Reduced ? 0f : Mathf.Sin(t * 0.31f + seed) * 14f);
                    float py = fireflyArea.y + Mathf.Repeat(seed * 7.3f, fireflyArea.h)
                             + (Reduced ? 0f : Mathf.Cos(t * 0.27f + seed * 1.3f) * 7f);
                    Vector2 pos = InLayer(groundLayer, Mathf.Round(px), Mathf.Round(py));
                    ((RectTransform)fireflyDots[i].transform).anchoredPosition = pos;

                    // The dot is lit while the sine is above -0.2; the halo only above 0.5, the
                    // brightest part of that span.
                    bool visible = Reduced || Mathf.Sin(t * 0.9f + seed * 2f) > -0.2f;
                    fireflyDots[i].enabled = visible;
                    if (fireflyHalos[i] != null)
                    {
                        ((RectTransform)fireflyHalos[i].transform).anchoredPosition = pos;
                        fireflyHalos[i].enabled = visible && Mathf.Sin(t * 0.9f + seed * 2f) > 0.5f;
                    }
                }
            }

            UpdateSmoke(t);
        }

        private void UpdateSmoke(float t)
        {
            // Smoke exists only when the ground layer and its smoke root were built.
            if (smokeRoot == null || groundLayer == null) return;

            if (Reduced)
            {
                // With reduced motion every puff is destroyed and none spawn.
                foreach (var (dot, _) in smoke) if (dot != null) Destroy(dot.gameObject);
                smoke.Clear();
                return;
            }

            if (t >= nextSmoke)
            {
                // One puff every 1.1 s with a 7 s lifetime keeps about seven alive.
                nextSmoke = t + 1.1f;
                GameObject go = new GameObject("Puff", typeof(RectTransform), typeof(Image));
                go.transform.SetParent(smokeRoot, false);
                Image img = go.GetComponent<Image>();
                img.raycastTarget = false;
                img.color = new Color(0.78f, 0.72f, 0.78f, 0.5f);
                ((RectTransform)go.transform).sizeDelta = new Vector2(3f, 3f) * S;
                smoke.Add((img, t));
            }

            // Iterates backwards so RemoveAt does not skip the next entry.
            for (int i = smoke.Count - 1; i >= 0; i--)
            {
                var (img, spawnTime) = smoke[i];
                float age = t - spawnTime;
                if (age > 7f || img == null)
                {
                    if (img != null) Destroy(img.gameObject);
                    smoke.RemoveAt(i);
                    continue;
                }

                AnchorPoint c = anchors.menu.chimney;
                // Drifts right 2.2 art px/s with a small wobble and rises 5.5 art px/s, since art
                // Y points down. At age 3.5 a puff is 4 art px wide with alpha 0.25.
                float px = c.x + age * 2.2f + Mathf.Sin(age * 0.9f) * 2f;
                float py = c.y - age * 5.5f;
                int size = age < 2f ? 3 : (age < 4f ? 4 : 5);
                RectTransform rt = (RectTransform)img.transform;
                rt.sizeDelta = new Vector2(size, size) * S;
                rt.anchoredPosition = InLayer(groundLayer, Mathf.Round(px), Mathf.Round(py));
                Color col = img.color;
                col.a = 0.5f * (1f - age / 7f);
                img.color = col;
            }
        }

        private void UpdateEnding(float t)
        {
            // Seconds since build, the clock for the sun and bird.
            float elapsed = t - born;

            // The sun sets over 40 s.
            if (sunRect != null)
            {
                // Eased over 40 s then held at the end; reduced motion shows the set sun at once.
                float p = Reduced ? 1f : Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / 40f));
                sunRect.anchoredPosition = Vector2.Lerp(sunStart, sunEnd, p);
            }
            if (sunGlow != null)
                SetAlpha(sunGlow, Reduced ? 1f : 0.8f + 0.2f * Mathf.Sin(t * 0.45f));

            // The walk: two frames at 0.32 s.
            if (figures != null)
            {
                // Frames alternate every 0.32 s on absolute time, not on elapsed.
                int frame = Reduced ? 0 : Mathf.FloorToInt(t / 0.32f) % 2;
                figures.sprite = figureFrames[frame];
            }

            if (bird != null)
            {
                float period = 16f, travel = 11f;
                // The bird first shows at 4 s, crosses for 11 s, hides for 5 s, and repeats every
                // 16 s. At elapsed = 25, into = 21 % 16 = 5, so p = 5/11. The elapsed >= birdStart
                // test covers the negative remainder before the first flight.
                float into = (elapsed - birdStart) % period;
                bool flying = !Reduced && elapsed >= birdStart && into >= 0f && into <= travel;
                bird.enabled = flying;
                if (flying)
                {
                    float p = into / travel;
                    float x = Mathf.Lerp(birdPath.x0, birdPath.x1, p);
                    // Bobs up to 2 art px, a little over two cycles per crossing.
                    float y = Mathf.Lerp(birdPath.y0, birdPath.y1, p) + Mathf.Sin(p * 14f) * 2f;
                    // The bird's parent is the sky layer, so its size is the art space the path
                    // uses.
                    RectTransform skyRt = bird.transform.parent as RectTransform;
                    bird.rectTransform.anchoredPosition = InLayer(skyRt, Mathf.Round(x), Mathf.Round(y));
                    // Two-frame flap at ~6 fps, so the wings read as beating.
                    bird.sprite = birdFrames[Mathf.FloorToInt(t * 6f) % 2];
                }
            }

            if (dust != null)
            {
                // Dust positions are in the road layer's art space, since dustRoot sits centred on
                // it.
                RectTransform parentRt = dustRoot.parent as RectTransform;
                for (int i = 0; i < dust.Length; i++)
                {
                    float seed = dustSeed[i];
                    // Three speeds by index: 1.2, 1.7 and 2.2 art px/s.
                    float speed = 1.2f + (i % 3) * 0.5f;
                    float rise = Reduced ? 0f : (t * speed + seed * 5f) % dustArea.h;
                    float px = dustArea.x + Mathf.Repeat(seed * 17.3f, dustArea.w)
                             + (Reduced ? 0f : Mathf.Sin(t * 0.4f + seed) * 6f);
                    // Starts at the area's bottom and rises; rise wraps to 0, so a mote jumps back
                    // to the bottom.
                    float py = dustArea.y + dustArea.h - rise;
                    dust[i].rectTransform.anchoredPosition =
                        InLayer(parentRt, Mathf.Round(px), Mathf.Round(py));

                    // Fades in over the first 12 px of rise and out over the last 12. With height
                    // 60 and rise 6, fade = 0.5 and alpha 0.4; mid-area it clamps to 1, alpha 0.8.
                    float fade = Mathf.Min(rise, dustArea.h - rise) / 12f;
                    SetAlpha(dust[i], Mathf.Clamp01(fade) * 0.8f);
                }
            }
        }

        /// <summary>
        /// Keeps the colour's RGB and clamps alpha to 0..1.
        /// </summary>
        private static void SetAlpha(Graphic g, float a)
        {
            Color c = g.color;
            c.a = Mathf.Clamp01(a);
            g.color = c;
        }

        /// <summary>How many objects this backdrop's stage carries.</summary>
        public int LayerCount => stage != null ? stage.childCount : 0;

        /// <summary>
        /// Pairs a layer with its parallax strength in art pixels per unit of look.
        /// </summary>
        private sealed class ParallaxLayer
        {
            public RectTransform Rect;
            public float Strength;
        }
    }
}
