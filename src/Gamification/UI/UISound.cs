/*
 * Plays short interface sounds through one lazily created, scene-persistent 2D AudioSource. Clips
 * are loaded by name from an Audio folder under Resources on first use and then cached. A name
 * with no asset gets a synthesized tone from Fallback, and a name with neither is remembered in
 * Missing so the lookup is not repeated. Volume is scaled by SettingsManager.SfxVolume, and hover
 * sounds can be muted for a while with Suppress.
 */
using System.Collections.Generic;
using LucillesJourney.Core;
using UnityEngine;

namespace LucillesJourney.Gamification.UI
{
    public static class UISound
    {
        public const string Tab = "ui_tab";
        public const string Confirm = "ui_confirm";

        private static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();
        private static readonly HashSet<string> Missing = new HashSet<string>();

        private static AudioSource source;
        private static float suppressUntil;

        public static void Click()
        {
            Play("ui_click");
        }

        public static void Hover()
        {
            Play("ui_hover", 0.5f, true);
        }

        public static void Suppress(float seconds)
        {
            // Extends but never shortens an active suppression: a later, shorter call keeps the
            // earlier end time.
            suppressUntil = Mathf.Max(suppressUntil, Time.unscaledTime + seconds);
        }

        public static void Play(string name, float volume = 1f, bool respectSuppression = false)
        {
            // Only calls that opt in, such as Hover, are muted by Suppress.
            if (respectSuppression && Time.unscaledTime < suppressUntil) return;
            AudioClip clip = Get(name);
            if (clip == null) return;
            EnsureSource();
            // The requested volume is clamped to 0–1 and then multiplied by the effects volume
            // setting.
            source.PlayOneShot(clip, Mathf.Clamp01(volume) * SettingsManager.SfxVolume);
        }

        private static AudioClip Get(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // A cached clip that has since been destroyed compares equal to null in Unity, so it
            // is loaded again.
            if (Clips.TryGetValue(name, out AudioClip clip) && clip != null) return clip;
            if (Missing.Contains(name)) return null;
            AudioClip loaded = Resources.Load<AudioClip>("Audio/" + name);
            if (loaded == null) loaded = Fallback(name);
            if (loaded == null)
            {
                Missing.Add(name);
                return null;
            }
            Clips[name] = loaded;
            return loaded;
        }

        private static void EnsureSource()
        {
            if (source != null) return;
            GameObject holder = new GameObject("UISound");
            Object.DontDestroyOnLoad(holder);
            source = holder.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.spatialBlend = 0f;
            // Keeps UI sounds audible while AudioListener.pause is set.
            source.ignoreListenerPause = true;
        }

        private static AudioClip Fallback(string name)
        {
            switch (name)
            {
                case "ui_click":
                    return Tone(new[] { 660f }, 0.05f, 0.25f, true);
                case "ui_objective":
                case "ui_achievement":
                    return Tone(new[] { 880f, 1320f }, 0.45f, 0.3f);
                case "ui_memory":
                case "ui_keepsake":
                    return Tone(new[] { 660f, 880f, 1320f }, 0.6f, 0.3f);
                default:
                    return null;
            }
        }

        private static AudioClip Tone(float[] frequencies, float duration, float amplitude, bool square = false)
        {
            int rate = 22050;
            int samples = Mathf.CeilToInt(rate * duration);
            float[] buffer = new float[samples];
            // Samples are split into equal segments, one per frequency, played in order, and
            // leftover samples extend the last note. Example: 0.45 s at 22050 Hz gives 9923
            // samples, so each of two notes gets 4961 and the one leftover sample stays on the
            // second note.
            int segment = Mathf.Max(1, samples / frequencies.Length);
            for (int i = 0; i < samples; i++)
            {
                int note = Mathf.Min(i / segment, frequencies.Length - 1);
                // t restarts in each segment, so every note starts at zero phase with its own
                // envelope.
                float t = (i % segment) / (float)rate;
                float value = Mathf.Sin(2f * Mathf.PI * frequencies[note] * t);
                // Square mode keeps only the sine's sign, at a fixed level of 0.6.
                if (square) value = Mathf.Sign(value) * 0.6f;
                // A 5 ms linear fade-in, then exponential decay to about e^-6 of full level by the
                // end of each note.
                float attack = Mathf.Clamp01(t / 0.005f);
                float decay = Mathf.Exp(-6f * (i % segment) / segment);
                buffer[i] = value * attack * decay * amplitude;
            }
            // Mono, non-streamed clip at the same 22050 Hz rate.
            AudioClip clip = AudioClip.Create("ui_tone", samples, 1, rate, false);
            clip.SetData(buffer, 0);
            return clip;
        }
    }
}
