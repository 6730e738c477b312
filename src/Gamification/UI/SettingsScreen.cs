/*
 * Builds sliders for three volumes and text size, plus a reduced-motion toggle, a note and a
 * sample line, and writes each change straight to SettingsManager. The syncing flag brackets
 * Refresh so the handlers ignore values set from code, and the value labels are always rebuilt
 * from SettingsManager. Text size goes through pendingTextScale: while a pointer holds that
 * slider, only the pending value and its label change, and SliderDragState's release callback
 * commits it. Refresh runs on open and skips itself during a text drag.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LucillesJourney.Core;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>
    /// Volume, text size and reduced motion, applied as they change.
    ///
    /// Setting a slider from script raises its own change event, so programmatic changes carry
    /// a flag and are ignored by the handlers.
    ///
    /// Text size is applied when the drag ends rather than while it is held.
    /// </summary>
    public class SettingsScreen : JourneyScreen
    {
        private const int S = 3;

        private Slider masterSlider, musicSlider, sfxSlider, textScaleSlider;
        private Toggle reduced;
        private TMP_Text masterValue, musicValue, sfxValue, textValue, preview;
        private Button back;
        /// <summary>
        /// This is true only while Refresh assigns slider and toggle values, and every change
        /// handler returns early while it is set.
        /// </summary>
        private bool syncing;
        /// <summary>
        /// Holds the latest text scale from the slider. It is committed on pointer release, or at
        /// once for changes made without a pointer press.
        /// </summary>
        private float pendingTextScale;
        /// <summary>
        /// Unscaled time of the last preview click, used by PreviewClick to throttle.
        /// </summary>
        private float lastPreview;
        /// <summary>
        /// Attached to the text slider in Build. It is null before then, which UpdateLabels and
        /// Refresh both check.
        /// </summary>
        private SliderDragState textDrag;

        protected override Selectable DefaultSelection => masterSlider;

        protected override void Build(RectTransform root)
        {
            var frame = BuildFrame(root, "Settings", "icon_settings", new Vector2(1100, 900), out _);
            UIFactory.VBox(frame.gameObject, 4 * S, align: TextAnchor.UpperLeft, expandWidth: true, expandHeight: false);

            var content = UIFactory.ScrollView(frame, "Scroll", out _);
            UIFactory.VBox(content.gameObject, 6 * S, 2 * S, align: TextAnchor.UpperLeft, expandWidth: true, expandHeight: false);
            UIFactory.FitHeight(content.gameObject);

            // Master and effects changes play a throttled click so the new level can be heard.
            // Music changes do not.
            masterSlider = SliderRow(content, "icon_sound", "Master volume", 0f, 1f, v =>
            {
                if (syncing) return;
                SettingsManager.SetMasterVolume(v);
                UpdateLabels();
                PreviewClick();
            }, out masterValue);

            musicSlider = SliderRow(content, "icon_sound", "Music volume", 0f, 1f, v =>
            {
                if (syncing) return;
                SettingsManager.SetMusicVolume(v);
                UpdateLabels();
            }, out musicValue);

            sfxSlider = SliderRow(content, "icon_sound", "Effects volume", 0f, 1f, v =>
            {
                if (syncing) return;
                SettingsManager.SetSfxVolume(v);
                UpdateLabels();
                PreviewClick();
            }, out sfxValue);

            textScaleSlider = SliderRow(content, "icon_text", "Text size", 0.8f, 1.4f, v =>
            {
                if (syncing) return;
                pendingTextScale = v;
                // Keyboard or gamepad changes involve no pointer press, so IsDragging is false and
                // the scale commits immediately. A mouse drag only updates the pending value and
                // its label until release.
                if (!textDrag.IsDragging) CommitTextScale();
                UpdateLabels();
            }, out textValue);
            textDrag = textScaleSlider.gameObject.AddComponent<SliderDragState>();
            // Released fires from OnPointerUp only after a press was seen, committing
            // pendingTextScale once per drag.
            textDrag.Released = CommitTextScale;

            var motion = UIFactory.Rect(content, "MotionRow");
            UIFactory.Size(motion.gameObject, height: 20 * S);
            UIFactory.HBox(motion.gameObject, 4 * S, align: TextAnchor.MiddleLeft, expandWidth: false, expandHeight: true);
            UIFactory.Icon(motion, "Icon", "icon_motion", S);
            // The toggle starts off, and Refresh sets it to the stored value on open.
            reduced = UIFactory.MakeToggle(motion, "ReducedMotion", "Reduced motion", false, on =>
            {
                if (syncing) return;
                SettingsManager.SetReducedMotion(on);
            });

            UIFactory.Size(UIFactory.Text(content, "Note",
                    "Reduced motion replaces sliding, popping and fading with instant changes. Text size scales the whole interface.",
                    TextStyle.Meta, PixelTheme.Sand, TextAlignmentOptions.TopLeft).gameObject,
                width: -1, flexWidth: 1);

            // A small plate with a line of sample text.
            var sample = UIFactory.Panel(content, "Sample", PixelTheme.SlotOpen, null, false);
            UIFactory.VBox(sample.gameObject, 0, 5 * S, align: TextAnchor.MiddleLeft, expandWidth: true, expandHeight: false);
            preview = UIFactory.Text(sample.transform, "Preview", "Ordinary things are what a home is made from.", TextStyle.Body, PixelTheme.DeepBrown, TextAlignmentOptions.TopLeft);

            back = UIFactory.MakeButton(frame, "Back", "Back", () => Ui.Back(), ButtonKind.Primary, IconKeys.ArrowLeft, 90 * S, 22 * S);
        }

        private void CommitTextScale() => SettingsManager.SetTextScale(pendingTextScale);

        // Plays a click, at most one every 0.12 seconds.
        private void PreviewClick()
        {
            // Unscaled time keeps the throttle working even when Time.timeScale is 0. For change
            // events at 0.00, 0.05, 0.10 and 0.15 seconds, clicks play only at 0.00 and 0.15.
            if (Time.unscaledTime - lastPreview < 0.12f) return;
            lastPreview = Time.unscaledTime;
            UISound.Click();
        }

        private void UpdateLabels()
        {
            // Volumes in the 0 to 1 range are shown as rounded percentages, so 0.456 becomes 46%.
            masterValue.text = Mathf.RoundToInt(SettingsManager.MasterVolume * 100) + "%";
            musicValue.text = Mathf.RoundToInt(SettingsManager.MusicVolume * 100) + "%";
            sfxValue.text = Mathf.RoundToInt(SettingsManager.SfxVolume * 100) + "%";
            // During a drag the label follows the uncommitted value; otherwise it shows the
            // applied scale. It is formatted to one decimal, so 1.37 shows as 1.4x.
            float showing = textDrag != null && textDrag.IsDragging ? pendingTextScale : SettingsManager.TextScale;
            textValue.text = showing.ToString("0.0") + "x";
        }

        private Slider SliderRow(RectTransform parent, string icon, string label, float min, float max, System.Action<float> onChanged, out TMP_Text valueLabel)
        {
            // The row is named from the label with spaces removed, so "Master volume" gives
            // MasterVolumeRow.
            var row = UIFactory.Rect(parent, label.Replace(" ", "") + "Row");
            UIFactory.Size(row.gameObject, minHeight: 22 * S);
            var box = UIFactory.HBox(row.gameObject, 4 * S, align: TextAnchor.MiddleLeft, expandWidth: false, expandHeight: true);
            // Right padding of 6 * S (18) keeps the value label off the row's edge.
            box.padding = new RectOffset(0, 6 * S, 0, 0);

            UIFactory.Icon(row, "Icon", icon, S);
            var name = UIFactory.Text(row, "Label", label, TextStyle.Body, PixelTheme.Cream, TextAlignmentOptions.MidlineLeft);
            UIFactory.Size(name.gameObject, width: 390);

            // The slider starts at min until Refresh loads the stored value. The slider is
            // returned, while the value label comes back through the out parameter.
            var slider = UIFactory.MakeSlider(row, "Slider", min, max, min, onChanged);
            valueLabel = UIFactory.Text(row, "Value", "", TextStyle.Body, PixelTheme.Gold, TextAlignmentOptions.MidlineRight);
            UIFactory.Size(valueLabel.gameObject, width: 120);
            return slider;
        }

        public override void OnOpen()
        {
            Refresh();
        }

        // Re-reads the current values. Leaves a live drag alone.
        public override void Refresh()
        {
            // Returning during a text drag keeps the held slider from snapping back to the
            // committed scale, and keeps pendingTextScale from being overwritten.
            if (textDrag != null && textDrag.IsDragging) return;

            // Each assignment below raises a change event. With syncing set, those handlers write
            // nothing back and play no click.
            syncing = true;
            masterSlider.value = SettingsManager.MasterVolume;
            musicSlider.value = SettingsManager.MusicVolume;
            sfxSlider.value = SettingsManager.SfxVolume;
            textScaleSlider.value = SettingsManager.TextScale;
            // Resetting the pending value means a release with no movement commits the stored
            // scale, not a stale one.
            pendingTextScale = SettingsManager.TextScale;
            reduced.isOn = SettingsManager.ReducedMotion;
            syncing = false;
            // Labels are updated after syncing is cleared, and read the values from
            // SettingsManager.
            UpdateLabels();
        }
    }

    /// <summary>
    /// Marks a slider as being dragged and reports when the pointer lets go.
    /// The flag clears when the slider is disabled.
    /// </summary>
    public class SliderDragState : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerUpHandler
    {
        public bool IsDragging { get; private set; }
        public System.Action Released;

        public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData) => IsDragging = true;

        public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // A pointer-up without a matching down, or after OnDisable cleared the flag, is
            // ignored, so Released never fires for it.
            if (!IsDragging) return;
            IsDragging = false;
            Released?.Invoke();
        }

        /// <summary>
        /// If the flag stayed set while the screen was hidden mid-drag, Refresh would keep
        /// returning early and text size changes would never commit; clearing it on disable avoids
        /// that.
        /// </summary>
        private void OnDisable() => IsDragging = false;
    }
}
