/*
 * Drives a booted game through Player commands and checks what the AudioManager singleton plays.
 * It covers which music and ambience track each scene selects, crossfades, ducking under screens,
 * how the volume sliders scale output, and which one-shot clips gameplay and UI fire. Each test
 * builds its own Game, which gives a fresh data folder and reset statics. AudioLog.OneShots is
 * read as the list of one-shots played, so tests clear it just before the step they measure.
 * Volumes are compared to two decimals because they are read mid-fade or as products of settings.
 */
using System.IO;
using System.Linq;
using LucillesJourney.Sound;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LucillesJourney.Tests
{
    public class AudioTests
    {
        /// <summary>
        /// Read on every use, because each Game resets statics and boots a new manager; a held
        /// reference would point at the previous game's.
        /// </summary>
        private static AudioManager Audio => AudioManager.Instance;

        /// <summary>
        /// Clip names of the logged one-shots, in the order AudioLog holds them since the last
        /// Clear.
        /// </summary>
        private static string[] Played() => AudioLog.OneShots.Select(o => o.clip.name).ToArray();

        /// <summary>A game whose save stands in chapter 6 with the decision's prerequisites done.</summary>
        private static Game ReadyToDecide()
        {
            // Built without booting so the save can be written into its data folder before the
            // game first reads it.
            var game = new Game(boot: false);
            // Index 5 is the sixth chapter; the two completed ids are the objectives the decision
            // waits on.
            File.WriteAllText(Path.Combine(game.DataPath, "lucillesjourney_save.json"),
                "{\"saveVersion\":2,\"highestUnlockedChapterIndex\":5,\"completedObjectiveIds\":[\"ch6_settle\",\"ch6_work\"]}");
            // Booting only after the save exists makes the menu offer Continue.
            game.Host.Boot();
            // The waits let the menu, then the chapter 6 scene loaded by Continue, finish coming
            // up.
            return game.Do("wait 2", "click Continue", "wait 3");
        }

        [Fact]
        public void MusicFollowsTheSceneAndCrossfades()
        {
            using var game = new Game();
            // Two seconds lets the main menu come up; it has its own song and no ambience, shown
            // as an empty name.
            game.Do("wait 2");
            Assert.Equal(("music_menu", ""), (Audio.CurrentMusic, Audio.CurrentAmbience));
            Assert.True(Audio.IsMusicAudible);
            // Music voices are picked by name prefix; these are the sources a crossfade runs
            // between.
            AudioSource[] voices = Audio.GetComponentsInChildren<AudioSource>().Where(s => s.name.StartsWith("Music")).ToArray();

            // CurrentMusic switches as soon as the scene asks for its track, before the fade ends.
            game.Do("click Begin Journey", "wait 0.9");
            Assert.Equal(("music_ch1", "amb_ch1"), (Audio.CurrentMusic, Audio.CurrentAmbience));
            // Halfway through the 1.8 s crossfade both songs sound.
            Assert.All(voices, v => Assert.True(v.isPlaying && v.volume > 0.25f && v.volume < 0.45f));
            // After 1.9 s in all, the 1.8 s fade has finished.
            game.Do("wait 1");
            // 0.7 is the full music level at default settings; mid-fade each voice held roughly
            // half of it, inside 0.25-0.45.
            Assert.Equal(0.7f, Audio.MusicOutputVolume, 2);
            // Exactly one music voice still plays, and it carries the chapter song.
            Assert.Equal("music_ch1", Assert.Single(voices, v => v.isPlaying).clip.name);
            Assert.True(Audio.IsAmbienceAudible);
        }

        [Fact]
        public void MusicDucksUnderAScreenAndComesBack()
        {
            using var game = new Game();
            // J opens the hub; the half second lets the duck settle.
            game.Do("wait 2", "click Begin Journey", "wait 2", "key j", "wait 0.5");
            // Under a screen music is scaled by 0.55: 0.7 × 0.55 ≈ 0.385.
            Assert.Equal(0.7f * 0.55f, Audio.MusicOutputVolume, 2);
            game.Do("key escape", "wait 0.5");
            Assert.Equal(0.7f, Audio.MusicOutputVolume, 2);
        }

        [Fact]
        public void TheFinalChoicePlaysChoiceMusicUnduckedThenTheEndingHasItsOwn()
        {
            // Starts in chapter 6 with the decision's prerequisites met.
            using var game = ReadyToDecide();
            // Walks into range of the decision and presses E; the choice screen's song plays at
            // the full 0.7, so this screen does not duck.
            game.Do("hold a 0.5", "hold w 1", "key e", "wait 2");
            Assert.Contains("screen FinalChoiceScreen", game.Screen());
            Assert.Equal(("music_choice", 0.7f), (Audio.CurrentMusic, Audio.MusicOutputVolume));
            // Cleared so the asserts below see only the clicks on the choice screen.
            AudioLog.OneShots.Clear();
            // Confirming hands the music back to chapter 6's own song.
            game.Do("click School fees", "click Confirm choice", "wait 0.5");
            Assert.Contains("ui_select", Played());
            Assert.Contains("ui_confirm", Played());
            Assert.Equal("music_ch6", Audio.CurrentMusic);

            // Five seconds lets the ending scene load and its music take over.
            game.Do("click Continue to the ending", "wait 5");
            Assert.Equal("Ending", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(("music_ending", ""), (Audio.CurrentMusic, Audio.CurrentAmbience));
            // The ending sets no ambience, so the ambience voice falls silent.
            Assert.False(Audio.IsAmbienceAudible);
        }

        [Fact]
        public void VolumeSettingsChangeTheOutputLevelsAtOnce()
        {
            using var game = new Game();
            // Master writes straight to AudioListener.volume, with no fade.
            game.Do("wait 2", "click Settings", "wait 0.5", "slide Master 0.5");
            Assert.Equal(0.5f, AudioListener.volume);
            // The slider value replaces the default 0.7 and the open settings screen still ducks
            // it: 0.4 × 0.55 = 0.22.
            game.Do("slide Music 0.4");
            Assert.Equal(0.4f * 0.55f, Audio.MusicOutputVolume, 2);
            // The last one-shot is a UI cue from this sequence and carries the effects level 0.3
            // as its volume scale.
            game.Do("slide Effects 0.3", "wait 0.2", "click Back");
            Assert.Equal(0.3f, AudioLog.OneShots.Last().volumeScale, 2);

            // Music at zero leaves the song scheduled but silent.
            game.Do("click Settings", "slide Music 0");
            Assert.Equal("music_menu", Audio.CurrentMusic);
            Assert.False(Audio.IsMusicAudible);
        }

        [Fact]
        public void WalkingStepsAndInteractionsPlayTheirSoundsButNotWhilePaused()
        {
            using var game = new Game();
            // One second inside chapter 1 lets the scene settle before the log is cleared.
            game.Do("wait 2", "click Begin Journey", "wait 1");
            AudioLog.OneShots.Clear();
            // One second of walking gives three steps, alternating the two footstep clips.
            game.Do("hold w 1");
            Assert.Equal(new[] { "sfx_footstep_2", "sfx_footstep_1", "sfx_footstep_2" }, Played());
            // Footsteps play at a fixed 0.45 volume scale at default settings.
            Assert.All(AudioLog.OneShots, o => Assert.Equal(0.45f, o.volumeScale, 2));

            // The photograph has no entry in the table and gets the generic cue; the garden has one.
            game.Do("key e");
            // The photograph sits in front of the start position, so E reaches it first.
            Assert.Equal("sfx_interact", Played().Last());
            // Two Spaces step through and close the photograph's narrative; walking 1.9 s left
            // then reaches the garden, about six units away.
            game.Do("key space", "key space", "hold a 1.9", "key e");
            Assert.Equal("sfx_water_pour", Played().Last());

            // Escape opens the pause; while paused, holding D plays no step.
            game.Do("key escape");
            AudioLog.OneShots.Clear();
            game.Do("hold d 1");
            Assert.DoesNotContain(Played(), n => n.StartsWith("sfx_footstep"));
        }

        [Fact]
        public void UiSoundsPlayForControlsAndToastsWithTonesForMissingClips()
        {
            using var game = new Game();
            game.Do("wait 2", "click Begin Journey", "wait 1");
            AudioLog.OneShots.Clear();
            // The focus the hub gives itself makes no hover; moving it does.
            game.Do("key j", "wait 0.3");
            Assert.Empty(Played());
            // Tab switches the hub page and moves focus, giving ui_tab and ui_hover; Down moves
            // focus once more.
            game.Do("key tab", "key down");
            Assert.Equal(new[] { "ui_tab", "ui_hover", "ui_hover" }, Played());
            game.Do("click Back");
            // Back has no clip of its own and plays as a generated tone 0.05 s long.
            Assert.Equal(0.05f, AudioLog.OneShots.Last().clip.length, 2);

            // The watering can: advance, then toasts for the objective, keepsake and achievement.
            game.Do("hold d 1.9", "hold w 1", "key e");
            // Cleared after the can's narrative opens, so the log holds only the advance and the
            // three toast cues.
            AudioLog.OneShots.Clear();
            // Nine seconds leaves time for all three toasts to show one after another.
            game.Do("key space", "wait 9");
            Assert.Equal("ui_advance", Played()[0]);
            // The toast cues are tones too, told apart by length: 0.45 s for the objective, 0.6 s
            // for the keepsake and 0.45 s for the achievement.
            Assert.Equal(new[] { 0.45f, 0.6f, 0.45f }, AudioLog.OneShots.Skip(1).Select(o => (float)System.Math.Round(o.clip.length, 2)));
        }

        [Fact]
        public void AMissingClipWarnsOnceAndStaysSilent()
        {
            using var game = new Game();
            game.Do("wait 1");
            // The count is compared rather than the list, since a silent miss must add nothing to
            // the log.
            int before = AudioLog.OneShotCount;
            Audio.PlaySfx("sfx_nothing");
            // Repeating the miss shows the warning is printed only once.
            Audio.PlaySfx("sfx_nothing");
            Assert.Equal(before, AudioLog.OneShotCount);
            // The warning names the Resources path the manager looked under.
            Assert.Single(game.Output.ToString().Split('\n'), l => l.Contains("no audio clip 'Resources/Audio/sfx_nothing'"));
        }
    }
}
