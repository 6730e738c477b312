// Stand-in for Unity's Input System devices: Keyboard, Mouse, Pointer, Gamepad, Touchscreen with
// `.current`, fed by the host through InputFeed. Keyboard and Mouse always exist; Gamepad once fed;
// Touchscreen on a mobile platform or once a touch is fed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Only these keys are listed, so their int values differ from Unity's Key, which has more keys
    /// among them; only the names carry over.
    /// </summary>
    public enum Key
    {
        None, Space, Enter, Tab, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift, RightShift, Escape, LeftArrow, RightArrow, UpArrow, DownArrow, NumpadPlus, NumpadMinus,
    }

    public class InputDevice : InputControl
    {
        private List<InputControl> allControls;

        internal InputDevice() { name = GetType().Name; }

        /// <summary>Every control of the device, parents before children.</summary>
        internal List<InputControl> AllControls => allControls ??= SelfAndDescendants().ToList();

        /// <summary>The layout names a binding's "&lt;Layout&gt;" matches: "Mouse" and "Pointer" for a mouse.</summary>
        internal bool IsLayout(string layout)
        {
            if (layout == "*") return true;
            for (Type t = GetType(); t != typeof(InputDevice); t = t.BaseType)
                if (string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>After the fed values are in: derived controls follow them.</summary>
        internal virtual void AfterCommit()
        {
            foreach (InputControl c in AllControls)
                if (c.compute != null) c.value = c.compute();
        }
    }

    public class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        /// <summary>
        /// A keyboard is made on first use, so this is never null, while Unity gives null when no
        /// keyboard is connected.
        /// </summary>
        public static Keyboard current => InputSystem.keyboard ??= InputSystem.Add(new Keyboard());

        internal Keyboard()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key == Key.None) continue;
                string keyName = key.ToString();
                keys[key] = Add(char.ToLowerInvariant(keyName[0]) + keyName.Substring(1), new KeyControl());
            }
            shiftKey = Add("shift", new ButtonControl());
            shiftKey.DeriveFrom(() => Mathf.Max(leftShiftKey.value, rightShiftKey.value));
        }

        /// <summary>Either shift key.</summary>
        public ButtonControl shiftKey { get; }
        public KeyControl spaceKey => keys[Key.Space];
        public KeyControl enterKey => keys[Key.Enter];
        public KeyControl leftShiftKey => keys[Key.LeftShift];
        public KeyControl rightShiftKey => keys[Key.RightShift];
        public KeyControl upArrowKey => keys[Key.UpArrow];
        public KeyControl downArrowKey => keys[Key.DownArrow];
        public KeyControl leftArrowKey => keys[Key.LeftArrow];
        public KeyControl rightArrowKey => keys[Key.RightArrow];
        public KeyControl minusKey => keys[Key.Minus];
        public KeyControl equalsKey => keys[Key.Equals];
        public KeyControl numpadPlusKey => keys[Key.NumpadPlus];
        public KeyControl numpadMinusKey => keys[Key.NumpadMinus];
        public KeyControl aKey => keys[Key.A];
        public KeyControl cKey => keys[Key.C];
        public KeyControl dKey => keys[Key.D];
        public KeyControl fKey => keys[Key.F];
        public KeyControl hKey => keys[Key.H];
        public KeyControl mKey => keys[Key.M];
        public KeyControl sKey => keys[Key.S];
        public KeyControl tKey => keys[Key.T];
        public KeyControl wKey => keys[Key.W];
        public KeyControl xKey => keys[Key.X];
        public KeyControl zKey => keys[Key.Z];
    }

    /// <summary>A pointing device: position, press and delta (the position's change this frame).</summary>
    public class Pointer : InputDevice
    {
        /// <summary>The touchscreen while a touch is down (or lifted this frame), else the mouse.</summary>
        public static Pointer current
        {
            get
            {
                // The pointer is chosen from the touch state on each read, while Unity's
                // Pointer.current is the pointer device that was used or added last.
                Touchscreen touchscreen = Touchscreen.current;
                return touchscreen != null && touchscreen.touches.Any(t => t.press.isPressed || t.press.wasReleasedThisFrame)
                    ? touchscreen : Mouse.current;
            }
        }

        public Vector2Control position { get; private set; }
        public Vector2Control delta { get; private set; }
        public ButtonControl press { get; private set; }

        internal Pointer() { }

        internal void SetPointerControls(Vector2Control positionControl, ButtonControl pressControl)
        {
            position = positionControl;
            press = pressControl;
            Alias("position", positionControl);
            Alias("press", pressControl);
            delta = Add("delta", new Vector2Control());
            delta.x.DeriveFrom(() => position.x.value - position.x.previous);
            delta.y.DeriveFrom(() => position.y.value - position.y.previous);
        }
    }

    public class Mouse : Pointer
    {
        /// <summary>
        /// A mouse is created on first read and never null here, while Unity gives null when no
        /// mouse is present.
        /// </summary>
        public new static Mouse current => InputSystem.mouse ??= InputSystem.Add(new Mouse());

        public ButtonControl leftButton { get; }
        /// <summary>The wheel's movement this frame; back to zero on the next frame unless fed again.</summary>
        public Vector2Control scroll { get; }

        internal Mouse()
        {
            Vector2Control positionControl = Add("position", new Vector2Control());
            leftButton = Add("leftButton", new ButtonControl());
            scroll = Add("scroll", new Vector2Control());
            scroll.x.resetEachFrame = scroll.y.resetEachFrame = true;
            SetPointerControls(positionControl, leftButton);
        }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current => InputSystem.gamepad;

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl startButton { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public StickControl leftStick { get; }
        public DpadControl dpad { get; }

        /// <summary>
        /// Only these eight controls are added, so Find finds nothing for Unity Gamepad controls
        /// such as buttonWest, rightStick, the triggers or select.
        /// </summary>
        internal Gamepad()
        {
            buttonSouth = Add("buttonSouth", new ButtonControl());
            buttonEast = Add("buttonEast", new ButtonControl());
            buttonNorth = Add("buttonNorth", new ButtonControl());
            startButton = Add("start", new ButtonControl());
            leftShoulder = Add("leftShoulder", new ButtonControl());
            rightShoulder = Add("rightShoulder", new ButtonControl());
            leftStick = Add("leftStick", new StickControl());
            dpad = Add("dpad", new DpadControl());
        }
    }

    /// <summary>
    /// Ten touch slots ("touch0".."touch9") fed by InputFeed.Touch/Lift, and primaryTouch: the
    /// first finger down, followed until it lifts. The pointer position and press are primaryTouch's.
    /// </summary>
    public class Touchscreen : Pointer
    {
        private readonly TouchControl[] slots = new TouchControl[10];
        private readonly Dictionary<int, TouchControl> fedTouches = new Dictionary<int, TouchControl>();
        private TouchControl primary;

        public new static Touchscreen current => InputSystem.touchscreen
            ?? (Application.isMobilePlatform ? InputSystem.touchscreen = InputSystem.Add(new Touchscreen()) : null);

        public TouchControl primaryTouch { get; }
        public ReadOnlyArray<TouchControl> touches => new ReadOnlyArray<TouchControl>(slots);

        internal Touchscreen()
        {
            primaryTouch = Add("primaryTouch", new TouchControl());
            foreach (InputControl c in primaryTouch.SelfAndDescendants()) c.derived = true;
            for (int i = 0; i < slots.Length; i++) slots[i] = Add("touch" + i, new TouchControl());
            SetPointerControls(primaryTouch.position, primaryTouch.press);
        }

        /// <summary>A finger goes down or moves: it keeps its slot until it lifts.</summary>
        internal void FeedTouch(int touchId, Vector2 screenPosition)
        {
            if (!fedTouches.TryGetValue(touchId, out TouchControl touch))
            {
                touch = slots.Where(s => !fedTouches.ContainsValue(s)).OrderBy(s => s.press.value).FirstOrDefault();
                if (touch == null) return;
                fedTouches[touchId] = touch;
            }
            InputSystem.Enqueue(new (InputControl, float)[]
            {
                (touch.position.x, screenPosition.x), (touch.position.y, screenPosition.y),
                (touch.press, 1f), (touch.touchId, touchId),
            });
        }

        internal void FeedLift(int touchId)
        {
            if (fedTouches.Remove(touchId, out TouchControl touch))
                InputSystem.Enqueue(new (InputControl, float)[] { (touch.press, 0f) });
        }

        internal override void AfterCommit()
        {
            // A primary finger that was already up last frame is done; the next finger down takes over.
            if (primary != null && primary.press.previous < ButtonControl.PressPoint) primary = null;
            if (primary == null) primary = slots.FirstOrDefault(t => t.press.wasPressedThisFrame);

            if (primary != null)
            {
                primaryTouch.position.x.value = primary.position.x.value;
                primaryTouch.position.y.value = primary.position.y.value;
                primaryTouch.press.value = primary.press.value;
                primaryTouch.touchId.value = primary.touchId.value;
            }
            else primaryTouch.press.value = 0f;
            base.AfterCommit();
        }
    }
}
