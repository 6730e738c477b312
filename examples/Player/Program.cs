// A console host doing the Unity player's part on the engine stand-in. It boots the game,
// steps frames at 60 per second of game time, reads typed commands (one a line) from standard
// input and prints the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using LucillesJourney.Core;
using LucillesJourney.Gamification.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace LucillesJourney.Player
{
    public static class Program
    {
        /// <summary>
        /// Boots the host, then feeds it standard input one line at a time until the engine reports
        /// a quit or input ends.
        /// </summary>
        public static int Main()
        {
            var host = new PlayerHost(Console.Out);
            host.Boot();
            string line;
            while (!host.Quit && (line = Console.ReadLine()) != null) host.Run(line);
            // When input ends without a quit command, this still asks the application to quit, so
            // shutdown goes the same way in both cases.
            if (!Engine.QuitRequested) Application.Quit();
            return 0;
        }
    }

    /// <summary>Boots the game on the stand-in and carries out Player commands.</summary>
    public class PlayerHost
    {
        /// <summary>
        /// Friendly key names mapped to input-control paths. Key sends any other name to
        /// "&lt;Keyboard&gt;/" plus the name, so "a" becomes "&lt;Keyboard&gt;/a". "plus" maps to
        /// the equals key.
        /// </summary>
        private static readonly Dictionary<string, string> Keys = new Dictionary<string, string>
        {
            ["enter"] = "<Keyboard>/enter", ["return"] = "<Keyboard>/enter", ["esc"] = "<Keyboard>/escape",
            ["up"] = "<Keyboard>/upArrow", ["down"] = "<Keyboard>/downArrow", ["left"] = "<Keyboard>/leftArrow",
            ["right"] = "<Keyboard>/rightArrow", ["plus"] = "<Keyboard>/equals", ["minus"] = "<Keyboard>/minus",
            ["shift"] = "<Keyboard>/leftShift",
        };

        private readonly TextWriter output;

        public PlayerHost(TextWriter output) { this.output = output; }

        /// <summary>
        /// Reads the engine's flag instead of keeping its own, so the loop in Main stops whenever
        /// the engine has a quit request, whether it came from the quit command or elsewhere.
        /// </summary>
        public bool Quit => Engine.QuitRequested;

        /// <summary>BeforeSceneLoad methods, the "MainMenu" scene, AfterSceneLoad methods, one frame.</summary>
        public void Boot()
        {
            // Set before Boot so boot-time messages print too. Plain logs get "log: ", and other
            // types get their lowercased name, so a Warning prints as "warning: text".
            Engine.Log = (type, text) => output.WriteLine(type == LogType.Log ? "log: " + text : $"{type.ToString().ToLowerInvariant()}: {text}");
            Engine.Boot("MainMenu", typeof(GameManager).Assembly);
            // The menu's entrance animation plays before the first command.
            Engine.Run(2f);
        }

        /// <summary>Carries out one command line; unknown commands and missing targets are reported.</summary>
        public void Run(string line)
        {
            // Text after '#' is dropped as a comment. Splitting with a null separator splits on
            // any whitespace, so "click  Begin Journey # start" gives rest "Begin Journey".
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            string rest = string.Join(" ", words.Skip(1));
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "screen": output.Write(Screen()); break;
                    case "click": Click(rest); break;
                    case "key": Key(rest, 0f); break;
                    // For hold and slide, the last word is the number and the words between are
                    // the name, so "hold shift+right 0.5" holds "shift+right" for 0.5 seconds. A
                    // bare "hold" parses "hold" as a number and is reported as a bad command.
                    case "hold": Key(string.Join(" ", words.Skip(1).Take(words.Length - 2)), Number(words.Last())); break;
                    case "slide": Slide(string.Join(" ", words.Skip(1).Take(words.Length - 2)), Number(words.Last())); break;
                    case "pointer": InputFeed.SetValue("<Mouse>/position", Point(words, 1)); Engine.Step(); break;
                    case "tap": Tap(Point(words, 1)); break;
                    case "touch": InputFeed.Touch(int.Parse(words[1]), Point(words, 2)); Engine.Step(); break;
                    case "lift": InputFeed.Lift(int.Parse(words[1])); Engine.Step(); break;
                    case "wait": Engine.Run(Number(words[1])); break;
                    // Pauses and resumes in turn, then steps one frame so the game reacts to the
                    // resume.
                    case "background": Engine.SendApplicationPause(true); Engine.SendApplicationPause(false); Engine.Step(); break;
                    case "quit": Application.Quit(); break;
                    default: output.WriteLine($"unknown command: {words[0]}"); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                output.WriteLine($"bad command: {line.Trim()}");
            }
        }

        /// <summary>
        /// Invariant culture, so "0.5" parses the same under any system locale.
        /// </summary>
        private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        private static Vector2 Point(string[] words, int at) => new Vector2(Number(words[at]), Number(words[at + 1]));

        private void Click(string label)
        {
            // Only interactable controls are searched, so a disabled button is reported as
            // missing.
            Selectable target = Find<Selectable>(label, s => s.IsInteractable());
            if (target == null) { output.WriteLine($"no control \"{label}\""); return; }
            StandInUI.Click(target);
            // A moment for what the click opens to show (a scene's first frames, a fade).
            Engine.Run(0.1f);
        }

        private void Slide(string label, float value)
        {
            Slider slider = Find<Slider>(label, s => s.IsInteractable());
            if (slider == null) { output.WriteLine($"no slider \"{label}\""); return; }
            // One frame after the drag lets listeners on the slider's value run before the next
            // command.
            StandInUI.Drag(slider, value);
            Engine.Step();
        }

        /// <summary>
        /// Moving, pressing and releasing each get their own frame, so the UI sees the pointer over
        /// the target before the press and sees a full press-then-release.
        /// </summary>
        private void Tap(Vector2 position)
        {
            InputFeed.SetValue("<Mouse>/position", position);
            Engine.Step();
            InputFeed.Press("<Mouse>/leftButton");
            Engine.Step();
            InputFeed.Release("<Mouse>/leftButton");
            Engine.Step();
        }

        private void Key(string name, float seconds)
        {
            var paths = new List<string>();
            // A name starting with "<" is one whole control path. Other names are lowercased and
            // split on '+' into a chord, so "Shift+Right" presses "<Keyboard>/leftShift" and
            // "<Keyboard>/rightArrow".
            foreach (string part in name.StartsWith("<") ? new[] { name } : name.ToLowerInvariant().Split('+'))
            {
                string path = part.StartsWith("<") ? part : Keys.TryGetValue(part, out string p) ? p : "<Keyboard>/" + part;
                paths.Add(path);
            }
            try
            {
                foreach (string p in paths) InputFeed.Press(p);
            }
            catch (ArgumentException)
            {
                output.WriteLine($"unknown key \"{name}\"");
                return;
            }
            // The press gets one frame of its own. With seconds at 0 (the key command), the keys
            // are released right after that frame. Otherwise they stay down for the extra game
            // time.
            Engine.Step();
            if (seconds > 0f) Engine.Run(seconds);
            foreach (string p in paths) InputFeed.Release(p);
            Engine.Step();
        }

        /// <summary>
        /// The active control whose label or name matches, exact matches first; visible controls
        /// before those not yet faded in.
        /// </summary>
        private static T Find<T>(string label, Func<T, bool> usable) where T : Selectable
        {
            // Visible controls are searched first. Active ones, which include controls still faded
            // out, are searched only when none of the visible ones match.
            return Match(StandInUI.VisibleSelectables().OfType<T>().Where(usable).ToList(), label)
                ?? Match(StandInUI.ActiveSelectables().OfType<T>().Where(usable).ToList(), label);
        }

        /// <summary>
        /// Three passes, all case-insensitive: exact label, then exact object name, then a label
        /// containing the text. "begin" reaches "Begin Journey" only in the third pass. Within a
        /// pass, list order decides.
        /// </summary>
        private static T Match<T>(List<T> candidates, string label) where T : Selectable
        {
            return candidates.FirstOrDefault(s => string.Equals(Label(s), label, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(s => string.Equals(s.name, label, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(s => Label(s).IndexOf(label, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>A control's own text, or for a slider the text of the row it stands in.</summary>
        private static string Label(Selectable s)
        {
            TMP_Text text = s.GetComponentInChildren<TMP_Text>();
            // A slider with no text of its own takes the first text found under its parent, which
            // is the caption of its row.
            if (text == null && s is Slider && s.transform.parent != null) text = s.transform.parent.GetComponentInChildren<TMP_Text>();
            // A control with no text at all is known by its object name.
            return text != null ? text.text.Trim() : s.name;
        }

        /// <summary>What `screen` prints: the visible UI in hierarchy order, the world, the pause state.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            // Header such as "-- scene MainMenu, screen X, paused". The screen part needs a
            // JourneyUI with a current screen, and "paused" shows for either the game's pause or a
            // zero time scale.
            sb.AppendLine($"-- scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}" +
                          $"{(JourneyUI.Instance != null && JourneyUI.Instance.CurrentScreen != null ? ", screen " + JourneyUI.Instance.CurrentScreen.GetType().Name : "")}" +
                          $"{(GameManager.Instance.IsPaused || Time.timeScale == 0f ? ", paused" : "")}");
            // Only root canvases, meaning those with no Canvas above them. Nested canvases print
            // through the recursion from their root. Lower sorting orders are listed first.
            var canvases = UnityEngine.Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None)
                .Where(c => c.transform.parent == null || c.transform.parent.GetComponentInParent<Canvas>() == null)
                .OrderBy(c => c.sortingOrder).ToList();
            foreach (Canvas canvas in canvases) WriteUI(canvas.transform, sb);
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            // A selection is reported only if its object is active and carries a Selectable.
            Selectable current = selected != null && selected.activeInHierarchy ? selected.GetComponent<Selectable>() : null;
            if (current != null) sb.AppendLine($"selected: {Label(current)}");
            if (Camera.main is { } cam) sb.AppendLine($"camera at ({cam.transform.position.x:0.0}, {cam.transform.position.y:0.0})");
            foreach (Renderer r in UnityEngine.Object.FindObjectsByType<Renderer>(FindObjectsSortMode.None))
            {
                // The world list skips renderers under any Canvas, since those are UI, and skips
                // disabled renderers.
                if (r.GetComponentInParent<Canvas>() != null || !r.enabled) continue;
                Vector3 p = r.transform.position;
                string tint = r is SpriteRenderer sprite && sprite.color != Color.white ? $", tint {sprite.color}" : "";
                string frame = r is SpriteRenderer shown && shown.sprite != null ? $", sprite {shown.sprite.name}" : "";
                sb.AppendLine($"world: {r.name} at ({p.x:0.0}, {p.y:0.0}), order {r.sortingOrder}{frame}{tint}");
            }
            // DeltaAngle turns the board's yaw into a signed angle, so 350 degrees prints as
            // -10.0.
            if (GameObject.Find("ARTabletopRoot") is { } ar) sb.AppendLine($"ar board: at {ar.transform.position} (screen {(Vector2)Camera.main.WorldToScreenPoint(ar.transform.position)}), scale {ar.transform.localScale.x:0.00}, turn {Mathf.DeltaAngle(0f, ar.transform.eulerAngles.y):0.0}, {(AR.ARTabletop.Instance.IsPlaced ? "placed" : "floating")}");
            if (AR.WebcamTabletop.Instance?.GetComponentsInChildren<RectTransform>().FirstOrDefault(t => t.name == "Board") is { } wb) sb.AppendLine($"webcam board: at {wb.anchoredPosition}, size {wb.sizeDelta}, turn {Mathf.DeltaAngle(0f, wb.localEulerAngles.z):0.0}, {(AR.WebcamTabletop.Instance.IsPlaced ? "placed" : "floating")}");
            if (Sound.AudioManager.Instance is { } audio) sb.AppendLine($"audio: music {audio.CurrentMusic} ({(audio.IsMusicAudible ? "audible" : "silent")} {audio.MusicOutputVolume:0.00}), ambience {audio.CurrentAmbience} ({audio.AmbienceOutputVolume:0.00}), master {AudioListener.volume:0.00}");
            // Lists the four most recent one-shot sounds together with the running total.
            sb.AppendLine($"sounds: {AudioLog.OneShotCount} played, last: {string.Join(", ", AudioLog.OneShots.TakeLast(4).Select(o => $"{o.clip.name} {o.volumeScale:0.00}"))}");
            return sb.ToString();
        }

        /// <summary>
        /// Walks the CanvasGroups from this transform upward. Any alpha at or below 0.01 hides it.
        /// A group that ignores parent groups ends the walk, since the groups above it no longer
        /// apply.
        /// </summary>
        private static bool Visible(Transform t)
        {
            foreach (CanvasGroup g in t.GetComponentsInParent<CanvasGroup>())
            {
                if (g.alpha <= 0.01f) return false;
                if (g.ignoreParentGroups) break;
            }
            return true;
        }

        private static void WriteUI(Transform t, StringBuilder sb)
        {
            if (!t.gameObject.activeInHierarchy || !Visible(t)) return;
            Selectable s = t.GetComponent<Selectable>();
            // Plain Selectables and Scrollbars are not printed as controls. Their text and
            // children are walked like any other object.
            if (s != null && s.GetType() != typeof(Selectable) && !(s is Scrollbar))
            {
                string state = s.IsInteractable() ? "" : " (disabled)";
                switch (s)
                {
                    case Toggle toggle: sb.AppendLine($"  [{(toggle.isOn ? "x" : " ")}] {Label(s)}{state}"); break;
                    // Prints the slider's object name and its value with at most two decimals, so
                    // 0.5 shows as "<Volume: 0.5>".
                    case Slider slider: sb.AppendLine($"  <{slider.name}: {slider.value:0.##}>{state}"); break;
                    default: sb.AppendLine($"  [{Label(s)}]{state}"); break;
                }
                // A printed control's children are not walked, so a button's label text does not
                // appear a second time.
                return;
            }
            TMP_Text text = t.GetComponent<TMP_Text>();
            // Text is printed only if it is enabled, not blank and not transparent. Line breaks
            // become " / " so each text stays on one line.
            if (text != null && text.enabled && !string.IsNullOrWhiteSpace(text.text) && text.color.a > 0.01f)
                sb.AppendLine("  " + text.text.Replace("\n", " / "));
            foreach (Transform child in t) WriteUI(child, sb);
        }
    }
}
