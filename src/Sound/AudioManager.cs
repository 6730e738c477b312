/*
 * Runs a single persistent audio object that picks music and an ambience bed for each loaded scene
 * and swaps to a choice theme while the final choice screen is open. It also plays one-shot
 * effects for interactions and footsteps. Scene loads only record the wanted song and restart the
 * ambience. Each Update starts a crossfade when the wanted song differs from the scheduled one,
 * moves the duck level, and recomputes every source's volume from its fade gain, the duck and the
 * settings. Two music voices take turns as active, so the old song fades out while the new one
 * fades in. Clips load on first use and are cached, and names that failed to load are remembered.
 */
using System.Collections.Generic;
using LucillesJourney.Core;
using LucillesJourney.Gamification;
using LucillesJourney.Gamification.UI;
using LucillesJourney.Interaction;
using LucillesJourney.Player;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LucillesJourney.Sound
{
    /// <summary>
    /// The game's soundtrack director and sound-effect player — a SINGLETON created at runtime
    /// after the first scene loads and kept alive across scenes (DontDestroyOnLoad).
    ///
    /// Music per scene:
    /// - MENU      → music_menu
    /// - CHAPTER n → music_chn with the ambience bed amb_chn
    /// - ENDING    → music_ending
    /// - FINAL CHOICE screen open → music_choice
    ///
    /// Music uses TWO AudioSources so changing a song crossfades them over FadeSeconds.
    /// Interaction events play a contextual one-shot. All volumes come from SettingsManager.
    /// Clips are loaded from Resources/Audio/; a missing clip logs one warning and stays silent.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager Instance { get; private set; }

        /// <summary>Name of the song/state currently scheduled, for tests and display.</summary>
        public string CurrentMusic => currentMusic;

        /// <summary>Name of the ambience currently scheduled.</summary>
        public string CurrentAmbience => currentAmbience;

        /// <summary>True while a music voice is actually producing sound.</summary>
        public bool IsMusicAudible => musicSources != null && musicSources[activeMusic].isPlaying
                                       && musicSources[activeMusic].volume > 0.001f;

        /// <summary>True while an ambience bed is producing sound (fading in or settled).</summary>
        public bool IsAmbienceAudible => ambienceSource != null && ambienceSource.isPlaying
                                         && ambienceSource.volume > 0.001f;

        /// <summary>
        /// Current volume of the active music voice, including fades, ducking and the
        /// music volume setting. 0 while silent.
        /// </summary>
        public float MusicOutputVolume =>
            musicSources == null ? 0f : musicSources[activeMusic].volume;

        /// <summary>
        /// Current volume of the ambience bed, including fades, ducking and the music
        /// volume setting. 0 while no bed is playing.
        /// </summary>
        public float AmbienceOutputVolume =>
            ambienceSource != null ? ambienceSource.volume : 0f;

        /// <summary>
        /// Loaded clips by name; an entry that has become null is reloaded by Get.
        /// </summary>
        private readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
        /// <summary>
        /// Names that failed to load, so Get neither retries Resources.Load nor warns again.
        /// </summary>
        private readonly HashSet<string> missing = new HashSet<string>();

        // Two voices per slot so changing a song crossfades rather than cuts.
        private AudioSource[] musicSources;
        /// <summary>
        /// Per-voice fade position from 0 to 1, kept apart from source.volume, which also includes
        /// the duck and the music setting.
        /// </summary>
        private readonly float[] musicGain = new float[2];
        private AudioSource ambienceSource;
        /// <summary>
        /// The ambience's fade position from 0 to 1, scaled the same way.
        /// </summary>
        private float ambienceGain;
        private AudioSource sfxSource;

        /// <summary>
        /// Starting empty makes the first Update differ from sceneMusic and begin the first song.
        /// </summary>
        private string currentMusic = "";
        private string currentAmbience = "";
        /// <summary>
        /// Song chosen for the current scene; Update plays it whenever the choice screen is not
        /// open.
        /// </summary>
        private string sceneMusic = "";
        /// <summary>
        /// Index, 0 or 1, of the voice fading in or playing; the other voice is fading out or idle.
        /// </summary>
        private int activeMusic;
        private const float FadeSeconds = 1.8f;

        // The choice screen should own the stage, so the world quiets underneath it.
        private float duck = 1f;
        /// <summary>
        /// Duck level while any screen other than the final choice is open; 1 means no ducking.
        /// </summary>
        private const float MenuDuck = 0.55f;
        /// <summary>
        /// The ambience plays at this fraction of the music level.
        /// </summary>
        private const float AmbienceLevel = 0.55f;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Bootstrap()
        {
            // Only one manager is created; Awake also destroys any duplicate.
            if (Instance != null)
            {
                return;
            }

            new GameObject("AudioManager").AddComponent<AudioManager>();
        }

        private static readonly Dictionary<string, string> InteractionSounds =
            new Dictionary<string, string>
            {
                { "ch1_garden", "sfx_water_pour" },
                { "ch1_breakfast", "sfx_plate" },
                { "ch1_ks_wateringcan", "sfx_water_pour" },
                { "ch3_alarm", "sfx_distant_boom" },
                { "ch3_ks_blanket", "sfx_cloth" },
                { "ch3_shelter", "sfx_cloth" },
                { "ch4_pack_documents", "sfx_paper" },
                { "ch4_pack_food", "sfx_bag" },
                { "ch4_pack_photo", "sfx_paper" },
                { "ch4_ks_clothbag", "sfx_bag" },
                { "ch5_water", "sfx_water_jug" },
                { "ch5_ks_jug", "sfx_water_jug" },
                { "ch6_lock", "sfx_key_lock" },
                { "ch6_ks_key", "sfx_key_lock" },
            };

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            musicSources = new[] { MakeSource("MusicA", true), MakeSource("MusicB", true) };
            ambienceSource = MakeSource("Ambience", true);
            sfxSource = MakeSource("Sfx", false);
        }

        private AudioSource MakeSource(string sourceName, bool loop)
        {
            var go = new GameObject(sourceName);
            go.transform.SetParent(transform, false);
            var source = go.AddComponent<AudioSource>();
            source.loop = loop;
            source.playOnAwake = false;
            source.spatialBlend = 0f; // 2D everywhere
            // Looping sources start silent and are raised by UpdateLevels; the effects source
            // stays at 1 because each PlayOneShot carries its own volume.
            source.volume = loop ? 0f : 1f;
            // Keeps these sources playing while AudioListener.pause is set.
            source.ignoreListenerPause = true;
            return source;
        }

        private void OnEnable()
        {
            SceneManager.sceneLoaded += HandleSceneLoaded;
            Interactable.AnyInteracted += HandleInteracted;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= HandleSceneLoaded;
            Interactable.AnyInteracted -= HandleInteracted;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Covers the scene already loaded when the manager was created, which HandleSceneLoaded
        /// does not see.
        /// </summary>
        private void Start() => ChooseForScene(SceneManager.GetActiveScene());

        private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Drops the player found in the previous scene so footsteps search again.
            player = null;
            playerBody = null;
            ChooseForScene(scene);
        }

        private void ChooseForScene(Scene scene)
        {
            var ambience = "";
            // Example: a chapter with Index 0 maps to music_ch1 and amb_ch1; Ending and every
            // other scene get no ambience.
            if (JourneyCatalog.GetChapterBySceneName(scene.name) is { } chapter)
            {
                sceneMusic = $"music_ch{chapter.Index + 1}";
                ambience = $"amb_ch{chapter.Index + 1}";
            }
            else if (scene.name == "Ending")
            {
                sceneMusic = "music_ending";
            }
            else
            {
                sceneMusic = "music_menu";
            }

            // Only the ambience changes here; the music switch happens in the next Update.
            SetAmbience(ambience);
        }

        private void Update()
        {
            var journey = JourneyUI.Instance;
            // The final choice screen takes over the music and is exempt from ducking.
            var choiceOpen = journey != null && journey.CurrentScreen is FinalChoiceScreen;
            var wanted = choiceOpen ? "music_choice" : sceneMusic;
            if (wanted != currentMusic)
            {
                CrossfadeTo(wanted);
            }

            var target = journey != null && journey.IsAnyScreenOpen && !choiceOpen ? MenuDuck : 1f;
            // Moves 1.5 per unscaled second, so going from 1 to 0.55 takes 0.3 seconds.
            duck = Mathf.MoveTowards(duck, target, Time.unscaledDeltaTime * 1.5f);
            UpdateLevels();
            UpdateFootsteps();
        }

        private void UpdateLevels()
        {
            var musicScale = SettingsManager.MusicVolume * duck;
            // A full fade from 0 to 1 takes FadeSeconds, 1.8 s of unscaled time; the ambience
            // moves at half that rate and takes 3.6 s.
            var fadePerFrame = Time.unscaledDeltaTime / FadeSeconds;

            for (var voice = 0; voice < musicSources.Length; voice++)
            {
                var source = musicSources[voice];
                // The active voice aims for full gain only if it has a clip, so a missing song
                // gives silence while the old voice still fades out.
                var target = voice == activeMusic && source.clip != null ? 1f : 0f;
                musicGain[voice] = Mathf.MoveTowards(musicGain[voice], target, fadePerFrame);
                // Example: gain 1, music setting 0.8 and duck 0.55 give a volume of 0.44.
                source.volume = musicGain[voice] * musicScale;

                // Let a faded-out voice stop so it releases its resources cleanly.
                if (voice != activeMusic && source.isPlaying && musicGain[voice] <= 0.001f)
                {
                    source.Stop();
                }
            }

            var ambienceTarget = ambienceSource.clip != null && !string.IsNullOrEmpty(currentAmbience) ? 1f : 0f;
            ambienceGain = Mathf.MoveTowards(ambienceGain, ambienceTarget, fadePerFrame * 0.5f);
            // With the same values, the ambience plays at 1 × 0.55 × 0.44 = 0.242.
            ambienceSource.volume = ambienceGain * AmbienceLevel * musicScale;
            // Stops the bed only when no ambience is wanted and its gain has reached zero.
            if (string.IsNullOrEmpty(currentAmbience) && ambienceSource.isPlaying && ambienceGain <= 0.001f)
            {
                ambienceSource.Stop();
            }
        }

        private void CrossfadeTo(string clipName)
        {
            // Recorded even when the clip is missing, so Update does not retry every frame.
            currentMusic = clipName;
            var next = Get(clipName);
            // The incoming song always goes on the idle voice, and the previously active voice
            // keeps its gain and is faded out by UpdateLevels. A second change during the fade
            // stops that fading voice at once through the Stop below.
            var idle = 1 - activeMusic;

            var incoming = musicSources[idle];
            incoming.Stop();
            incoming.clip = next;
            musicGain[idle] = 0f;
            incoming.volume = 0f;
            if (next != null)
            {
                incoming.Play();
            }

            activeMusic = idle;
        }

        private void SetAmbience(string clipName)
        {
            // A scene with the same bed as the last one leaves it playing without a break.
            if (clipName == currentAmbience)
            {
                return;
            }

            currentAmbience = clipName;
            if (string.IsNullOrEmpty(clipName))
            {
                // No bed here: the current one fades out in UpdateLevels.
                return;
            }

            var clip = Get(clipName);
            // Switching from one bed to another cuts the old one and fades the new one in from
            // silence.
            ambienceSource.Stop();
            ambienceSource.clip = clip;
            ambienceGain = 0f;
            ambienceSource.volume = 0f;
            if (clip != null)
            {
                ambienceSource.Play();
            }
        }

        private void HandleInteracted(Interactable interactable)
        {
            // A null id counts as empty, and any id without an entry in InteractionSounds plays
            // sfx_interact.
            var id = interactable.InteractionId ?? "";
            PlaySfx(InteractionSounds.TryGetValue(id, out var cue) ? cue : "sfx_interact");
        }

        public void PlaySfx(string name, float volume = 1f)
        {
            var clip = Get(name);
            if (clip == null)
            {
                return;
            }

            // Per-call volume times the effects setting, with master volume added by the listener;
            // a footstep at 0.45 with the setting at 0.8 plays at 0.36.
            sfxSource.PlayOneShot(clip, Mathf.Clamp01(volume) * SettingsManager.SfxVolume);
        }

        // ------------------------------------------------------------------
        // Footsteps while walking. Purely cosmetic; while no player is known,
        // the scene is searched for one at most once per second.
        // ------------------------------------------------------------------
        private PlayerController2D player;
        private Rigidbody2D playerBody;
        private float stepTimer;
        private int stepIndex;
        private float playerSearchTimer;

        private void UpdateFootsteps()
        {
            // No footsteps outside a chapter or while paused.
            if (GameManager.Instance.CurrentChapterId == ChapterId.None
                || GameManager.Instance.IsPaused)
            {
                return;
            }

            if (player == null)
            {
                // While no player is found, searches once per unscaled second, and the searching
                // frame plays no step.
                playerSearchTimer -= Time.unscaledDeltaTime;
                if (playerSearchTimer > 0f)
                {
                    return;
                }

                playerSearchTimer = 1f;
                player = Object.FindFirstObjectByType<PlayerController2D>();
                playerBody = player != null ? player.GetComponent<Rigidbody2D>() : null;
                return;
            }

            var walking = player.MovementEnabled
                          && playerBody != null
                          && playerBody.linearVelocity.sqrMagnitude > 0.25f;
            if (!walking)
            {
                // Resetting here makes the first step sound 0.12 s after walking starts.
                stepTimer = 0.12f;
                return;
            }

            // Uses scaled time, unlike the search timer, so steps follow the game's time scale.
            stepTimer -= Time.deltaTime;
            if (stepTimer > 0f)
            {
                return;
            }

            // After the first step, steps come every 0.42 s, alternating between the two footstep
            // clips.
            stepTimer = 0.42f;
            stepIndex = 1 - stepIndex;
            PlaySfx(stepIndex == 0 ? "sfx_footstep_1" : "sfx_footstep_2", 0.45f);
        }

        private AudioClip Get(string clipName)
        {
            if (string.IsNullOrEmpty(clipName))
            {
                return null;
            }

            // A cached clip that was destroyed reads as null and falls through to a reload.
            if (clips.TryGetValue(clipName, out var cached) && cached != null)
            {
                return cached;
            }

            if (missing.Contains(clipName))
            {
                return null;
            }

            // Names are looked up under Resources/Audio/, so music_ch1 loads Audio/music_ch1.
            var loaded = Resources.Load<AudioClip>("Audio/" + clipName);
            if (loaded == null)
            {
                // Warn once per clip, then stay silent.
                missing.Add(clipName);
                Debug.LogWarning($"AudioManager: no audio clip 'Resources/Audio/{clipName}'.");
                return null;
            }

            clips[clipName] = loaded;
            return loaded;
        }
    }
}
