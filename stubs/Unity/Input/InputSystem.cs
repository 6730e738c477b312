// Stand-in for Unity's Input System update: the host feeds input through InputFeed, and at the
// start of each frame (Engine.BeforeFrame) the fed values are committed to the devices and the
// enabled actions run their callbacks, before any Start or Update.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem
{
    /// <summary>The devices, the fed changes waiting for the next commit, and the enabled actions.</summary>
    internal static class InputSystem
    {
        internal static readonly List<InputDevice> devices = new List<InputDevice>();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        private static readonly List<(InputControl control, float value)[]> pending = new List<(InputControl, float)[]>();
        internal static Keyboard keyboard;
        internal static Mouse mouse;
        internal static Gamepad gamepad;
        internal static Touchscreen touchscreen;

        static InputSystem() { Engine.BeforeFrame += Commit; }

        internal static T Add<T>(T device) where T : InputDevice
        {
            devices.Add(device);
            return device;
        }

        /// <summary>Called by Engine.Reset: no devices, nothing pending, no enabled actions.</summary>
        internal static void Reset()
        {
            foreach (InputAction action in enabledActions.ToList()) action.ResetInternal();
            enabledActions.Clear();
            pending.Clear();
            devices.Clear();
            keyboard = null; mouse = null; gamepad = null; touchscreen = null;
        }

        internal static void Enqueue(IEnumerable<(InputControl control, float value)> changes) => pending.Add(changes.ToArray());

        /// <summary>
        /// Moves every control on a frame and applies the fed changes in order. A change that would
        /// press or release a button already changed in this commit waits for the next frame (with
        /// all after it), so a press and release fed together still give one pressed frame; other
        /// repeated changes (a stick, a moving finger) just take the latest value.
        /// </summary>
        private static void Commit()
        {
            _ = Keyboard.current; _ = Mouse.current; _ = Touchscreen.current;
            foreach (InputDevice device in devices)
                foreach (InputControl control in device.AllControls) control.Advance();
            var changed = new HashSet<InputControl>();
            int applied = 0;
            for (; applied < pending.Count; applied++)
            {
                if (pending[applied].Any(c => changed.Contains(c.control) && c.control is ButtonControl
                        && (c.value >= ButtonControl.PressPoint) != (c.control.value >= ButtonControl.PressPoint))) break;
                foreach (var (control, value) in pending[applied])
                {
                    control.value = value;
                    changed.Add(control);
                }
            }
            pending.RemoveRange(0, applied);
            foreach (InputDevice device in devices) device.AfterCommit();
            foreach (InputAction action in enabledActions.ToList())
                if (action.enabled) action.Process();
        }

        /// <summary>Splits "&lt;Keyboard&gt;/e", "*/e" or "/Keyboard/e" into layout and control path.</summary>
        private static bool Split(string path, out string layout, out string rest)
        {
            layout = rest = null;
            if (string.IsNullOrEmpty(path)) return false;
            string p = path.StartsWith("/") ? path.Substring(1) : path;
            int slash = p.IndexOf('/');
            if (slash <= 0) return false;
            layout = p.Substring(0, slash).Trim('<', '>');
            rest = p.Substring(slash + 1);
            return true;
        }

        /// <summary>Every control of every present device that a binding path names.</summary>
        internal static IEnumerable<InputControl> Resolve(string path)
        {
            if (!Split(path, out string layout, out string rest)) yield break;
            foreach (InputDevice device in devices.ToList())
            {
                if (!device.IsLayout(layout)) continue;
                InputControl control = device.Find(rest);
                if (control != null) yield return control;
            }
        }

        /// <summary>
        /// The one control a feed path names; a gamepad or touchscreen is added when first fed.
        /// "&lt;Pointer&gt;" means the mouse here: touches are fed through InputFeed.Touch.
        /// </summary>
        internal static InputControl FeedTarget(string path)
        {
            if (!Split(path, out string layout, out string rest)) return null;
            _ = Keyboard.current; _ = Mouse.current; _ = Touchscreen.current;
            if (string.Equals(layout, "Pointer", StringComparison.OrdinalIgnoreCase)) return Mouse.current.Find(rest);
            if (gamepad == null && string.Equals(layout, "Gamepad", StringComparison.OrdinalIgnoreCase))
            {
                var pad = new Gamepad();
                if (pad.Find(rest) != null) gamepad = Add(pad);
            }
            if (touchscreen == null && string.Equals(layout, "Touchscreen", StringComparison.OrdinalIgnoreCase))
                touchscreen = Add(new Touchscreen());
            foreach (InputDevice device in devices)
            {
                InputControl control = device.IsLayout(layout) ? device.Find(rest) : null;
                if (control != null) return control;
            }
            return null;
        }
    }

    /// <summary>
    /// The host's way in (the Player, tests, OnScreen controls). Paths are the ones bindings use,
    /// e.g. "&lt;Keyboard&gt;/e", "&lt;Gamepad&gt;/leftStick", "&lt;Mouse&gt;/position". What is fed
    /// takes effect at the next frame's commit.
    /// </summary>
    public static class InputFeed
    {
        public static void Press(string controlPath) => SetValue(controlPath, 1f);
        public static void Release(string controlPath) => SetValue(controlPath, 0f);

        public static void SetValue(string controlPath, float value)
        {
            if (!(InputSystem.FeedTarget(controlPath) is AxisControl control) || control.derived)
                throw new ArgumentException($"No button or axis to feed at '{controlPath}'.", nameof(controlPath));
            InputSystem.Enqueue(new (InputControl, float)[] { (control, value) });
        }

        public static void SetValue(string controlPath, Vector2 value)
        {
            if (!(InputSystem.FeedTarget(controlPath) is Vector2Control control) || control.FeedValues(value).Any(c => c.control.derived))
                throw new ArgumentException($"No vector to feed at '{controlPath}'.", nameof(controlPath));
            InputSystem.Enqueue(control.FeedValues(value));
        }

        /// <summary>A finger goes down at, or moves to, a screen position.</summary>
        public static void Touch(int touchId, Vector2 screenPosition) => TouchscreenForFeed().FeedTouch(touchId, screenPosition);

        public static void Lift(int touchId) => TouchscreenForFeed().FeedLift(touchId);

        private static Touchscreen TouchscreenForFeed() => Touchscreen.current ?? (InputSystem.touchscreen = InputSystem.Add(new Touchscreen()));
    }
}
