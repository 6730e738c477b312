/*
 * Holds the live game settings in memory, loaded lazily from SaveSystem on first access. Each
 * setter clamps its value, writes the whole set back to PlayerPrefs and raises SettingsChanged.
 * Only master volume is applied here, through AudioListener.volume; the other consumers read the
 * values or listen to the event.
 */
using UnityEngine;

namespace LucillesJourney.Core
{
    public static class SettingsManager
    {
        private static bool initialized;
        private static GameSettingsData current;

        public static event System.Action<GameSettingsData> SettingsChanged;

        public const float MinTextScale = 0.8f;
        public const float MaxTextScale = 1.4f;

        public static float MasterVolume => Current.masterVolume;
        public static float TextScale => Current.textScale;
        public static bool ReducedMotion => Current.reducedMotion;
        public static float MusicVolume => Current.musicVolume;
        public static float SfxVolume => Current.sfxVolume;

        private static GameSettingsData Current
        {
            get
            {
                EnsureInitialized();
                return current;
            }
        }

        /// <summary>
        /// Loads once; every getter and setter goes through it, so callers never have to initialise
        /// settings first.
        /// </summary>
        private static void EnsureInitialized()
        {
            if (initialized)
            {
                return;
            }

            initialized = true;
            current = SaveSystem.LoadSettings();
            Apply(current);
        }

        public static void SetMasterVolume(float value)
        {
            EnsureInitialized();
            current.masterVolume = Mathf.Clamp01(value);
            Apply(current);
            SaveSystem.SaveSettings(current);
            SettingsChanged?.Invoke(current);
        }

        public static void SetTextScale(float value)
        {
            EnsureInitialized();
            // Example: 2.0 is stored as 1.4, and 0.5 as 0.8.
            current.textScale = Mathf.Clamp(value, MinTextScale, MaxTextScale);
            Apply(current);
            SaveSystem.SaveSettings(current);
            SettingsChanged?.Invoke(current);
        }

        public static void SetMusicVolume(float value)
        {
            EnsureInitialized();
            current.musicVolume = Mathf.Clamp01(value);
            // Music and effects volume are not applied here; AudioManager reads them each time it
            // sets a level, and other listeners get the event.
            SaveSystem.SaveSettings(current);
            SettingsChanged?.Invoke(current);
        }

        public static void SetSfxVolume(float value)
        {
            EnsureInitialized();
            current.sfxVolume = Mathf.Clamp01(value);
            SaveSystem.SaveSettings(current);
            SettingsChanged?.Invoke(current);
        }

        public static void SetReducedMotion(bool value)
        {
            EnsureInitialized();
            current.reducedMotion = value;
            SaveSystem.SaveSettings(current);
            SettingsChanged?.Invoke(current);
        }

        /// <summary>
        /// Re-broadcasts the current settings without saving, for listeners that subscribed after
        /// the last change.
        /// </summary>
        public static void RefreshListeners()
        {
            EnsureInitialized();
            SettingsChanged?.Invoke(current);
        }

        /// <summary>
        /// Master volume is the only global effect, scaling every AudioSource through the listener.
        /// </summary>
        private static void Apply(GameSettingsData data) => AudioListener.volume = data.masterVolume;
    }
}
