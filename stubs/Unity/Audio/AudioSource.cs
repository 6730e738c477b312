// Stand-in for Unity's AudioSource and AudioListener: playback state only (clip, volume, isPlaying,
// time advancing in real time, as Unity's audio ignores Time.timeScale); no sound is made. One-shots
// are recorded in StandIn.AudioLog for the host and tests.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        private float volumeLevel = 1f;
        // Playback is not copied by Instantiate.
        [System.NonSerialized] private bool playing;
        /// <summary>Seconds left of each one-shot still sounding.</summary>
        [System.NonSerialized] private readonly List<float> oneShots = new List<float>();

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool ignoreListenerPause { get; set; }
        public float volume { get => volumeLevel; set => volumeLevel = Mathf.Clamp01(value); }
        /// <summary>Playback position of clip in seconds.</summary>
        [field: System.NonSerialized] public float time { get; set; }
        /// <summary>True while clip plays or a one-shot still sounds.</summary>
        public bool isPlaying => playing || oneShots.Count > 0;

        /// <summary>Plays clip from the start.</summary>
        public void Play()
        {
            if (clip == null || !CanPlay()) return;
            playing = true;
            time = 0f;
        }

        /// <summary>Stops clip and every one-shot.</summary>
        public void Stop()
        {
            playing = false;
            time = 0f;
            oneShots.Clear();
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogError("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!CanPlay()) return;
            oneShots.Add(clip.length);
            AudioLog.Record(this, clip, volumeScale);
        }

        private bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        private void OnEnable()
        {
            if (playOnAwake) Play();
        }

        private void OnDisable() => Stop();

        /// <summary>Advances playback by the frame's real time; a non-looping clip stops at its end.</summary>
        private void Update()
        {
            if (AudioListener.pause && !ignoreListenerPause) return;
            float dt = Time.unscaledDeltaTime;
            if (playing)
            {
                float length = clip != null ? clip.length : 0f;
                time += dt;
                if (length <= 0f || (time >= length && !loop)) { playing = false; time = 0f; }
                else if (time >= length) time %= length;
            }
            for (int i = oneShots.Count - 1; i >= 0; i--)
            {
                oneShots[i] -= dt;
                if (oneShots[i] <= 0f) oneShots.RemoveAt(i);
            }
        }
    }

    public sealed class AudioListener : Behaviour
    {
        /// <summary>Master volume of all sound.</summary>
        public static float volume { get; set; } = 1f;
        /// <summary>Holds every source that does not set ignoreListenerPause.</summary>
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The one-shots the audio stand-in was asked to play, newest last, for the host and tests.</summary>
    public static class AudioLog
    {
        private const int Keep = 64;

        /// <summary>The most recent one-shots (at most 64).</summary>
        public static readonly List<(AudioSource source, AudioClip clip, float volumeScale)> OneShots = new List<(AudioSource, AudioClip, float)>();
        /// <summary>All one-shots played since start (tests may reset it).</summary>
        public static int OneShotCount { get; set; }

        internal static void Record(AudioSource source, AudioClip clip, float volumeScale)
        {
            OneShots.Add((source, clip, volumeScale));
            if (OneShots.Count > Keep) OneShots.RemoveAt(0);
            OneShotCount++;
        }
    }
}
