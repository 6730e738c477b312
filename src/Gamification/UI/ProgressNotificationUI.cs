/*
 * Turns objective, memory, keepsake and achievement events into toasts and shows them one at a
 * time. Each public method builds a Toast with its own key, text, icon, accent, hold time and
 * sound, and passes it to Enqueue. Enqueue drops a toast whose key is already waiting and starts
 * the Run coroutine on the owning JourneyUI if none is running. Run drains the queue in order,
 * waits while any screen is open, and shortens hold times when a backlog builds. ShowToast builds
 * one panel, animates it in and out on unscaled time, then destroys it. The queue, the waiting
 * keys and the running flag are shared between these steps.
 */
using System.Collections;
using System.Collections.Generic;
using LucillesJourney.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>
    /// Queued pixel toasts that slide in from the right and fade out while the
    /// explorer keeps playing.
    /// </summary>
    /// <remarks>
    /// Toasts are strictly one at a time: discoveries that pile up spell out in
    /// sequence instead of stacking. Identical pending notifications are dropped.
    ///
    /// While a screen is open the queue pauses; whatever is left to say plays
    /// once it closes.
    /// </remarks>
    public class ProgressNotificationUI
    {
        private readonly JourneyUI ui;
        private readonly RectTransform container;

        private readonly Queue<Toast> queue = new Queue<Toast>();
        /// <summary>
        /// Holds the keys of toasts still waiting, not the one on screen. Run removes a key when it
        /// dequeues the toast, so the same event can queue again while its toast is showing.
        /// </summary>
        private readonly HashSet<string> queuedKeys = new HashSet<string>();
        /// <summary>
        /// True while a Run coroutine is active, so Enqueue never starts a second one; toasts added
        /// meanwhile are picked up by the running loop.
        /// </summary>
        private bool running;

        public ProgressNotificationUI(JourneyUI owner, Transform parent)
        {
            ui = owner;
            // The container is stretched over the parent so each toast can be anchored to its
            // corners.
            container = UIFactory.Rect(parent, "Toasts");
            UIFactory.Stretch(container, 0f);
        }

        public void Objective(ObjectiveInfo o)
        {
            // Keys are prefixed by kind so an objective and a memory with the same id are not
            // treated as duplicates; Step objectives get their own heading.
            Enqueue(new Toast
            {
                Key = "obj:" + o.Id,
                Heading = o.Kind == ObjectiveKind.Step ? "Step complete" : "Objective complete",
                Title = o.Title,
                Icon = IconKeys.Check,
                Accent = PixelTheme.Green,
                Hold = 2f,
                IconScale = 3,
                Sound = 1,
                SoundName = "ui_objective"
            });
        }

        public void Memory(MemoryInfo m)
        {
            Enqueue(new Toast
            {
                Key = "mem:" + m.Id,
                Heading = "Memory discovered",
                Title = m.Title,
                Icon = "icon_memory",
                Accent = PixelTheme.Gold,
                Hold = 2.8f,
                IconScale = 4,
                Sound = 2,
                SoundName = "ui_memory"
            });
        }

        public void Keepsake(KeepsakeInfo k)
        {
            Enqueue(new Toast
            {
                Key = "ks:" + k.Id,
                Heading = "Keepsake found",
                Title = k.Title,
                Icon = k.IconKey,
                Accent = PixelTheme.Orange,
                Hold = 2.8f,
                IconScale = 3,
                Sound = 2,
                SoundName = "ui_keepsake"
            });
        }

        public void Achievement(AchievementInfo a)
        {
            Enqueue(new Toast
            {
                Key = "ach:" + a.Id,
                Heading = "Achievement unlocked",
                Title = a.Title,
                Icon = a.IconKey,
                Accent = PixelTheme.Gold,
                Hold = 3.4f,
                IconScale = 3,
                Sound = 1,
                SoundName = "ui_achievement"
            });
        }

        private void Enqueue(Toast toast)
        {
            // HashSet.Add returns false when the key is already present, which is what filters
            // duplicates.
            if (!queuedKeys.Add(toast.Key))
            {
                return; // The same notification is already waiting.
            }

            queue.Enqueue(toast);
            if (!running)
            {
                // This class is not a MonoBehaviour, so the coroutine runs on the owning
                // JourneyUI.
                ui.StartCoroutine(Run());
            }
        }

        private IEnumerator Run()
        {
            running = true;
            while (queue.Count > 0)
            {
                // Waits frame by frame while any screen is open; the next toast stays in the queue
                // until then.
                while (ui.IsAnyScreenOpen)
                {
                    yield return null;
                }

                var toast = queue.Dequeue();
                queuedKeys.Remove(toast.Key);

                // Count is checked after the dequeue, so the cap applies only when two or more
                // toasts still wait. An achievement (3.4) with two waiting holds for 1.4; with one
                // waiting it keeps 3.4.
                float hold = queue.Count > 1 ? Mathf.Min(toast.Hold, 1.4f) : toast.Hold;
                yield return ShowToast(toast, hold);
            }
            running = false;
        }

        private IEnumerator ShowToast(Toast toast, float hold)
        {
            // Reduced motion is read once per toast, so changing the setting affects the next
            // toast, not the one animating.
            bool reduced = SettingsManager.ReducedMotion;

            var panel = UIFactory.Panel(container, "Toast", "ui_toast");
            var rt = panel.rectTransform;
            // Both anchor vectors are the top-right corner, so the toast's position and width are
            // measured from that corner.
            UIFactory.Anchor(rt, new Vector2(1, 1), new Vector2(1, 1), new Vector2(-32f, -120f), new Vector2(760f, 0f));
            UIFactory.VBox(panel.gameObject, 0f, 18, TextAnchor.MiddleLeft, true, false);
            UIFactory.FitHeight(panel.gameObject);
            // The toast starts invisible and does not block raycasts, so it never catches clicks
            // meant for the game.
            var group = panel.gameObject.AddComponent<CanvasGroup>();
            group.alpha = 0f;
            group.blocksRaycasts = false;

            var row = UIFactory.Rect(panel.transform, "Row");
            UIFactory.HBox(row.gameObject, 15f, 0, TextAnchor.MiddleLeft, false, true);

            // The icon sits in a fixed-size holder so the row stays aligned
            // whatever the icon's scale.
            var iconHolder = UIFactory.Rect(row, "IconHolder");
            UIFactory.Size(iconHolder.gameObject, 108f, 108f);
            var icon = UIFactory.Icon(iconHolder, "Icon", toast.Icon, toast.IconScale);
            UIFactory.Anchor(icon.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero,
                icon.rectTransform.sizeDelta);
            // Removing the LayoutElement frees the icon from layout sizing so its size can be set
            // by hand. A 16 by 16 sprite at scale 3 becomes 48 by 48; with no sprite it is a
            // 16×scale square.
            Object.Destroy(icon.GetComponent<LayoutElement>());
            icon.rectTransform.sizeDelta = icon.sprite != null
                ? new Vector2(icon.sprite.rect.width, icon.sprite.rect.height) * toast.IconScale
                : Vector2.one * 16f * toast.IconScale;

            // The texts are their own flexible block next to the icon so they
            // line up against it.
            var texts = UIFactory.Rect(row, "Texts");
            UIFactory.VBox(texts.gameObject, 0f, 0, TextAnchor.MiddleLeft, true, false);
            UIFactory.Size(texts.gameObject, flexWidth: 1f);

            UIFactory.Text(texts, "Heading", toast.Heading, TextStyle.BodySmall, toast.Accent,
                TextAlignmentOptions.TopLeft);
            UIFactory.Text(texts, "Title", toast.Title, TextStyle.Body, PixelTheme.Cream,
                TextAlignmentOptions.TopLeft);

            // Forces the layout now, so the panel has its fitted size before the slide reads its
            // position.
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
            UISound.Play(toast.SoundName);

            Vector2 end = rt.anchoredPosition;
            // Without reduced motion the toast starts 80 units to the right of its resting place;
            // with it, there is no slide, only the fade.
            Vector2 start = end + (reduced ? Vector2.zero : new Vector2(80f, 0f));

            // Slide and fade in.
            float enter = reduced ? 0.1f : 0.22f;
            float t = 0f;
            while (t < enter)
            {
                // SmoothStep eases both fade and slide; halfway through a 0.22 s entry, k is 0.5.
                float k = Mathf.SmoothStep(0f, 1f, t / enter);
                group.alpha = k;
                rt.anchoredPosition = Vector2.Lerp(start, end, k);

                // Memories and keepsakes pulse a touch when they land.
                if (!reduced && toast.Sound == 2)
                {
                    // Sound 2 marks memories and keepsakes; their icon starts at 1.4 times size
                    // and shrinks to normal as k reaches 1.
                    icon.rectTransform.localScale = Vector3.one * (1f + 0.4f * (1f - k));
                }
                yield return null;
                // Unscaled time keeps toasts animating when the game's time scale is changed or
                // zero.
                t += Time.unscaledDeltaTime;
            }

            // The loop can end before k reaches 1, so the final alpha, position and scale are set
            // exactly.
            group.alpha = 1f;
            rt.anchoredPosition = end;
            icon.rectTransform.localScale = Vector3.one;

            t = 0f;
            while (t < hold)
            {
                yield return null;
                t += Time.unscaledDeltaTime;
            }

            // Fade out in place.
            float exit = reduced ? 0.1f : 0.25f;
            t = 0f;
            while (t < exit)
            {
                // The fade-out is linear, from full opacity down to zero over the exit time.
                group.alpha = 1f - (t / exit);
                yield return null;
                t += Time.unscaledDeltaTime;
            }

            // The panel is destroyed when its fade ends, after which Run moves on to the next
            // toast.
            Object.Destroy(panel.gameObject);
        }

        private struct Toast
        {
            public string Key;
            public string Heading;
            public string Title;
            public string Icon;
            public Color Accent;
            public float Hold;
            public int IconScale;
            /// <summary>
            /// Besides picking the clip through SoundName, a value of 2 makes ShowToast pulse the
            /// icon on entry.
            /// </summary>
            public int Sound;
            public string SoundName;
        }
    }
}
