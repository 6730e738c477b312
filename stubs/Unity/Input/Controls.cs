// Stand-in for Unity's Input System controls (InputControl and UnityEngine.InputSystem.Controls):
// each control keeps its value for this frame and the last, moved on at the frame's input commit.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// A control of a device, found by name or by a path like "primaryTouch/position". Values are
    /// floats underneath; derived controls (a d-pad's x and y, the keyboard's "shift") are recomputed
    /// after each commit and cannot be fed.
    /// </summary>
    public abstract class InputControl
    {
        internal float value, previous;
        internal Func<float> compute;
        internal bool derived, resetEachFrame;
        private readonly List<InputControl> childList = new List<InputControl>();
        private readonly Dictionary<string, InputControl> children = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        public string name { get; internal set; }
        public InputControl parent { get; private set; }
        public string path => parent == null ? "/" + name : parent.path + "/" + name;

        public override string ToString() => $"{GetType().Name}:{path}";

        internal T Add<T>(string childName, T child) where T : InputControl
        {
            child.name = childName;
            child.parent = this;
            childList.Add(child);
            children[childName] = child;
            return child;
        }

        /// <summary>A second name for a control that lives elsewhere (Mouse "press" = leftButton).</summary>
        internal void Alias(string alias, InputControl control) => children[alias] = control;

        internal void DeriveFrom(Func<float> from)
        {
            compute = from;
            derived = true;
        }

        internal InputControl Find(string relativePath)
        {
            InputControl control = this;
            foreach (string part in relativePath.Split('/'))
            {
                if (!control.children.TryGetValue(part, out InputControl next)) return null;
                control = next;
            }
            return control;
        }

        internal IEnumerable<InputControl> SelfAndDescendants()
        {
            yield return this;
            foreach (InputControl child in childList)
                foreach (InputControl c in child.SelfAndDescendants()) yield return c;
        }

        /// <summary>Start of a commit: this frame's value becomes the previous one.</summary>
        internal void Advance()
        {
            previous = value;
            if (resetEachFrame) value = 0f;
        }

        internal virtual object ReadObject(bool previousFrame) => null;

        internal float Magnitude(bool previousFrame)
        {
            switch (ReadObject(previousFrame))
            {
                case float f: return Mathf.Abs(f);
                case int i: return Mathf.Abs(i);
                case Vector2 v: return v.magnitude;
                default: return 0f;
            }
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public TValue ReadValue() => Read(false);
        internal abstract TValue Read(bool previousFrame);
        internal override object ReadObject(bool previousFrame) => Read(previousFrame);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal override float Read(bool previousFrame) => previousFrame ? previous : value;
    }

    /// <summary>Pressed at or above the default press point, 0.5.</summary>
    public class ButtonControl : AxisControl
    {
        internal const float PressPoint = 0.5f;

        public bool isPressed => value >= PressPoint;
        public bool wasPressedThisFrame => value >= PressPoint && previous < PressPoint;
        public bool wasReleasedThisFrame => value < PressPoint && previous >= PressPoint;
    }

    public class KeyControl : ButtonControl { }

    public class IntegerControl : InputControl<int>
    {
        internal override int Read(bool previousFrame) => (int)(previousFrame ? previous : value);
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; }
        public AxisControl y { get; }

        public Vector2Control()
        {
            x = Add("x", new AxisControl());
            y = Add("y", new AxisControl());
        }

        internal override Vector2 Read(bool previousFrame) => new Vector2(x.Read(previousFrame), y.Read(previousFrame));

        /// <summary>The leaf values InputFeed.SetValue writes for a vector.</summary>
        internal virtual IEnumerable<(InputControl control, float value)> FeedValues(Vector2 v)
        {
            yield return (x, v.x);
            yield return (y, v.y);
        }
    }

    /// <summary>A stick: x and y are fed; up/down/left/right follow them.</summary>
    public class StickControl : Vector2Control { }

    /// <summary>A d-pad: the four buttons are fed; x and y follow them.</summary>
    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        public DpadControl()
        {
            up = Add("up", new ButtonControl());
            down = Add("down", new ButtonControl());
            left = Add("left", new ButtonControl());
            right = Add("right", new ButtonControl());
            x.DeriveFrom(() => right.value - left.value);
            y.DeriveFrom(() => up.value - down.value);
        }

        internal override IEnumerable<(InputControl control, float value)> FeedValues(Vector2 v)
        {
            yield return (up, Mathf.Max(0f, v.y));
            yield return (down, Mathf.Max(0f, -v.y));
            yield return (left, Mathf.Max(0f, -v.x));
            yield return (right, Mathf.Max(0f, v.x));
        }
    }

    /// <summary>One finger of a touchscreen.</summary>
    public class TouchControl : InputControl
    {
        public ButtonControl press { get; }
        public Vector2Control position { get; }
        public IntegerControl touchId { get; }

        public TouchControl()
        {
            press = Add("press", new ButtonControl());
            position = Add("position", new Vector2Control());
            touchId = Add("touchId", new IntegerControl());
        }
    }
}
