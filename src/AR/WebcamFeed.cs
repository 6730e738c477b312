using UnityEngine;
using UnityEngine.UI;
namespace LucillesJourney.AR
{
    /// <summary>
    /// A plain class: the owner must call Tick every frame and Stop when done. Only Stop destroys
    /// the texture.
    /// </summary>
    public sealed class WebcamFeed
    {
        private RawImage target;
        private WebCamDevice[] devices = new WebCamDevice[0];
        private int index;
        private int failedStarts;
        private float startedAt;
        public WebCamTexture Texture { get; private set; }
        /// <summary>
        /// Until frames arrive, a WebCamTexture reports a tiny placeholder size, so anything under
        /// 100 px wide counts as no picture.
        /// </summary>
        public bool HasPicture => Texture != null && Texture.isPlaying && Texture.width >= 100;
        public bool Mirrored { get; set; } = true; // a front camera is a selfie
        public event System.Action Restarted;
        public void Begin(RawImage image)
        {
            target = image;
            devices = WebCamTexture.devices;
            Start(FirstUsable(), true);
        }
        /// <summary>Switch to the next camera on this device (a tablet has one at each end).</summary>
        public void Next() => Start(NextUsable(index), true);
        public void ToggleMirror() => Mirrored = !Mirrored;
        public void Stop()
        {
            if (Texture == null) return;
            if (Texture.isPlaying) Texture.Stop();
            Object.Destroy(Texture);
            Texture = null;
        }
        /// <summary>One frame of housekeeping: keep the picture and aspect ratio right-side up.</summary>
        public void Tick(AspectRatioFitter fit)
        {
            // A camera that reports a picture but never produces frames (dead device, missing
            // permission the OS granted silently) must not leave a blank black board: fall
            // through to the next camera after a few seconds of nothing.
            if (Texture != null && Texture.width < 100 && devices.Length > 1 && failedStarts < devices.Length - 1 &&
                Time.unscaledTime - startedAt > 3f)
            {
                failedStarts++;
                Debug.LogWarning("Camera: '" + devices[index].name + "' gave no picture - trying the next camera.");
                Start(NextUsable(index), false);
            }

            if (!HasPicture || target == null) return;
            // Different platforms report the feed sideways and mirrored in different ways:
            // handheld devices often need their texture rotated, desktops need a horizontal flip.
            bool flipped = Texture.videoVerticallyMirrored;
            // A negative width or height samples the texture backwards, e.g. x = 1, width = -1
            // reads right to left.
            target.uvRect = new Rect(Mirrored ? 1f : 0f, flipped ? 1f : 0f, Mirrored ? -1f : 1f, flipped ? -1f : 1f);
            // Negated to turn the picture back by the angle the feed reports.
            target.rectTransform.localEulerAngles = new Vector3(0f, 0f, -Texture.videoRotationAngle);
            if (fit != null)
            {
                bool quarterTurn = Texture.videoRotationAngle == 90 || Texture.videoRotationAngle == 270;
                // A quarter turn swaps the sides: 1280×720 at 90° gives 0.5625.
                fit.aspectRatio = quarterTurn ? (float)Texture.height / Texture.width : (float)Texture.width / Texture.height;
            }
        }
        private void Start(int deviceIndex, bool userChoice)
        {
            Stop();
            // Raised on every start, including when no camera exists.
            Restarted?.Invoke();
            if (devices.Length == 0)
            {
                Debug.LogWarning("Camera: no webcam found - using a plain background.");
                if (target != null) target.texture = null;
                return;
            }

            // Only a user's choice resets the count of automatic fallbacks.
            if (userChoice) failedStarts = 0;
            // Wraps into range, negatives too: -1 with 3 cameras gives 2.
            index = ((deviceIndex % devices.Length) + devices.Length) % devices.Length;
            Texture = Create(devices[index]);
            if (target != null)
            {
                target.texture = Texture;
                target.color = Color.white; // it is a picture now, not a flat panel colour
            }

            Texture.Play();
            startedAt = Time.unscaledTime;
        }
        private static WebCamTexture Create(WebCamDevice device)
        {
            Resolution[] options = device.availableResolutions;
            if (options != null && options.Length > 0)
            {
                // The device's own list is the honest one: ask for what it says it can deliver.
                Resolution best = options[0];
                int bestScore = int.MaxValue;
                foreach (Resolution option in options)
                {
                    // Distance from 1280×720, first option on ties: 640×480 scores 880 and beats
                    // 1920×1080 at 1000.
                    int score = Mathf.Abs(option.width - 1280) + Mathf.Abs(option.height - 720);
                    if (score < bestScore) { bestScore = score; best = option; }
                }

                // A reported rate of 0 is replaced by 30.
                return new WebCamTexture(device.name, best.width, best.height, best.refreshRate > 0 ? best.refreshRate : 30);
            }

            return new WebCamTexture(device.name);
        }
        /// <summary>
        /// Case-insensitive. The leading space keeps names with "ir" inside a word from matching.
        /// </summary>
        private static bool LooksLikeInfrared(string name) =>
            name.IndexOf(" IR", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
            name.IndexOf("infrared", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
            name.IndexOf("depth", System.StringComparison.OrdinalIgnoreCase) >= 0;
        private int FirstUsable()
        {
            for (int i = 0; i < devices.Length; i++)
                if (!LooksLikeInfrared(devices[i].name)) return i;
            // If every name looks infrared, the first camera is used anyway.
            return 0;
        }
        private int NextUsable(int from)
        {
            // The last step reaches `from` itself, so every camera is checked once.
            for (int step = 1; step <= devices.Length; step++)
            {
                int candidate = (from + step) % devices.Length;
                if (!LooksLikeInfrared(devices[candidate].name)) return candidate;
            }

            // Max(1, …) avoids a modulo by zero when there are no cameras; Start then handles the
            // empty list.
            return (from + 1) % Mathf.Max(1, devices.Length);
        }
    }
}
