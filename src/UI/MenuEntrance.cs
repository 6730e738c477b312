using System.Collections.Generic;
using LucillesJourney.Core;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.UI
{
    /// <summary>
    /// Fades and settles menu elements in so the JRPG screens open with a touch of
    /// calm rather than popping fully formed. Purely presentational - no input is
    /// owned here, so it can never duplicate a control. One-shot: each element
    /// animates once and then leaves itself untouched.
    /// </summary>
    public class MenuEntrance : MonoBehaviour
    {
        const float FadeSeconds = 1.4f;
        const float ItemSeconds = 0.55f;

        readonly List<Item> items = new List<Item>();

        float start;
        Image fade;

        /// <summary>Spawns a black veil plus an animator.</summary>
        public static MenuEntrance Create()
        {
            var go = new GameObject("MenuEntrance", typeof(Canvas), typeof(CanvasScaler));
            var canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Order 150 draws the veil above overlay canvases with a lower order, such as the
            // touch controls at 10, so the fade covers them as well.
            canvas.sortingOrder = 150;
            var scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            go.AddComponent<NoInterfaceScale>();

            var veil = new GameObject("Fade", typeof(RectTransform), typeof(Image));
            veil.transform.SetParent(go.transform, false);
            var rt = (RectTransform)veil.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            var image = veil.GetComponent<Image>();
            image.color = Color.black;
            // The veil never takes raycasts, so the menu beneath can already be clicked while the
            // veil is still fading.
            image.raycastTarget = false;

            var entrance = go.AddComponent<MenuEntrance>();
            entrance.fade = image;
            // Unscaled time keeps the entrance running even when the game's time scale is 0.
            entrance.start = Time.unscaledTime;
            return entrance;
        }

        /// <summary>Registers a panel to fade and rise in once the veil has lifted.</summary>
        public void Add(Component target, float delay)
        {
            if (target == null) return;
            var group = target.GetComponent<CanvasGroup>();
            if (group == null) group = target.gameObject.AddComponent<CanvasGroup>();
            items.Add(new Item { Group = group, Rect = (RectTransform)target.transform, Delay = delay });
            // Hidden up front so the element doesn't show at full opacity for a frame before the
            // first Update. Under reduced motion, Update sets it straight to 1 instead.
            if (!SettingsManager.ReducedMotion) group.alpha = 0f;
        }

        void Update()
        {
            if (SettingsManager.ReducedMotion)
            {
                // Skip straight to the resting state rather than cutting the veil out.
                foreach (var item in items) Apply(item, 1f);
                fade.color = Color.clear;
                Destroy(gameObject);
                return;
            }

            float t = Time.unscaledTime - start;

            Color c = fade.color;
            // SmoothStep eases the veil's alpha: 1 at t=0, 0.5 at t=0.7s, and 0 from 1.4s on.
            c.a = 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / FadeSeconds));
            fade.color = c;

            bool done = t > FadeSeconds;
            foreach (var item in items)
            {
                // Each item starts 0.5s plus its delay after creation and takes 0.55s. For
                // example, a delay of 0.2 starts at 0.7s and is complete at 1.25s.
                float k = Mathf.Clamp01((t - 0.5f - item.Delay) / ItemSeconds);
                Apply(item, Mathf.SmoothStep(0f, 1f, k));
                if (k < 1f) done = false;
            }

            // The object is destroyed only when both the veil and every item have finished, so no
            // element is left half faded.
            if (done) Destroy(gameObject);
        }

        static void Apply(Item item, float k)
        {
            // A destroyed target takes its CanvasGroup with it, so that entry is skipped.
            if (item.Group == null) return;
            item.Group.alpha = k;
            item.Rect.localScale = Vector3.one * Mathf.Lerp(0.94f, 1f, k);
        }

        sealed class Item
        {
            public CanvasGroup Group;
            public RectTransform Rect;
            public float Delay;
        }
    }
}
