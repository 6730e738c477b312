// Stand-in for Unity's InputAction: bindings (plain paths and the 2DVector composite),
// Enable/Disable, performed, ReadValue. Enabled actions are run at the frame's
// input commit (InputSystem.Commit), before Update.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }

    internal enum InputActionPhase { Disabled, Waiting, Started, Performed }

    /// <summary>
    /// Button: performed when the actuation reaches the press point (0.5); it reacts only to
    /// changes of its controls. Value: performed when actuated (a control already held counts once
    /// enabled) and again on every change, back to waiting at zero; the most actuated control wins.
    /// </summary>
    public class InputAction : IDisposable
    {
        private const float ReleasePoint = ButtonControl.PressPoint * 0.75f;

        internal readonly List<Binding> bindings = new List<Binding>();
        private object value;
        private bool pressed;

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }
        private InputActionPhase phase;

        /// <summary>
        /// Only performed exists here, while Unity's InputAction also raises started and canceled.
        /// </summary>
        public event Action<CallbackContext> performed;

        /// <summary>The expected control type is not checked by the stand-in.</summary>
        public InputAction(string name = null, InputActionType type = default, string binding = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) this.AddBinding(binding);
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
            value = null;
            pressed = false;
            InputSystem.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            InputSystem.enabledActions.Remove(this);
            ResetInternal();
        }

        public void Dispose() => Disable();

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(value);

        public override string ToString() => name ?? "<Unnamed>";

        internal static TValue Convert<TValue>(object v) where TValue : struct
        {
            if (v == null) return default;
            if (v is TValue t) return t;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from control of type '{v.GetType().Name}'");
        }

        /// <summary>Engine.Reset: disabled without callbacks.</summary>
        internal void ResetInternal()
        {
            enabled = false;
            phase = InputActionPhase.Disabled;
            value = null;
            pressed = false;
        }

        /// <summary>Runs at the input commit, once the devices hold this frame's values.</summary>
        internal void Process()
        {
            List<Candidate> candidates = bindings.SelectMany(b => b.Candidates()).ToList();
            if (type == InputActionType.Button && !candidates.Any(c => c.changed)) return;

            Candidate top = default;
            foreach (Candidate c in candidates)
                if (c.magnitude > top.magnitude) top = c;
            if (top.magnitude > 0f)
            {
                object old = value;
                value = top.value;
                bool justPressed = UpdatePress(top.magnitude);
                bool wasWaiting = phase == InputActionPhase.Waiting;
                if (wasWaiting) phase = InputActionPhase.Started;
                if (type == InputActionType.Button ? justPressed : wasWaiting || !Equals(old, value))
                {
                    phase = InputActionPhase.Performed;
                    Fire(performed);
                }
            }
            else if (phase != InputActionPhase.Waiting)
            {
                value = null;
                UpdatePress(0f);
                phase = InputActionPhase.Waiting;
            }
        }

        /// <summary>Tracks the press point with Unity's release hysteresis; true when pressed now.</summary>
        private bool UpdatePress(float actuation)
        {
            if (!pressed && actuation >= ButtonControl.PressPoint)
            {
                pressed = true;
                return true;
            }
            if (pressed && actuation < ReleasePoint) pressed = false;
            return false;
        }

        private void Fire(Action<CallbackContext> handlers)
        {
            if (handlers == null) return;
            var context = new CallbackContext();
            foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
            {
                try { handler(context); }
                catch (Exception e) { Engine.ReportException(e); }
            }
        }

        internal struct Candidate
        {
            public object value;
            public float magnitude;
            public bool changed;
        }

        /// <summary>A binding path, or a composite with its parts ("Up", "Down", "Left", "Right").</summary>
        internal sealed class Binding
        {
            internal readonly string path;
            internal readonly bool isComposite;
            internal readonly List<(string part, string path)> parts = new List<(string, string)>();

            internal Binding(string path, bool isComposite)
            {
                this.path = path;
                this.isComposite = isComposite;
            }

            internal IEnumerable<Candidate> Candidates()
            {
                if (!isComposite)
                {
                    foreach (InputControl c in InputSystem.Resolve(path))
                        yield return new Candidate { value = c.ReadObject(false), magnitude = c.Magnitude(false), changed = !Equals(c.ReadObject(false), c.ReadObject(true)) };
                    yield break;
                }
                Vector2 now = Compose(false), before = Compose(true);
                yield return new Candidate { value = now, magnitude = now.magnitude, changed = now != before };
            }

            /// <summary>2DVector in its default mode, digital normalized: pressed parts give a unit vector.</summary>
            private Vector2 Compose(bool previousFrame)
            {
                float Part(string partName)
                {
                    float most = 0f;
                    foreach (var (part, partPath) in parts)
                    {
                        if (!string.Equals(part, partName, StringComparison.OrdinalIgnoreCase)) continue;
                        foreach (InputControl c in InputSystem.Resolve(partPath))
                            most = Mathf.Max(most, c.Magnitude(previousFrame));
                    }
                    return most >= ButtonControl.PressPoint ? 1f : 0f;
                }
                return new Vector2(Part("Right") - Part("Left"), Part("Up") - Part("Down")).normalized;
            }
        }

        /// <summary>
        /// The struct is empty, so handlers cannot read the value, control or action from the
        /// context as Unity's CallbackContext allows; they must call ReadValue on the action.
        /// </summary>
        public struct CallbackContext { }
    }

    /// <summary>Binding setup, as extension methods like Unity's.</summary>
    public static class InputActionSetupExtensions
    {
        public static BindingSyntax AddBinding(this InputAction action, string path)
        {
            action.bindings.Add(new InputAction.Binding(path, false));
            // BindingSyntax carries nothing, so Unity's chained calls such as WithInteraction or
            // WithProcessor are not available.
            return new BindingSyntax();
        }

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            // Only 2DVector is known here, so 1DAxis, 3DVector and the modifier composites throw,
            // while Unity registers all of them.
            if (!string.Equals(composite, "2DVector", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"No binding composite with name '{composite}' has been registered");
            var binding = new InputAction.Binding(composite, true);
            action.bindings.Add(binding);
            return new CompositeSyntax(binding);
        }

        public struct BindingSyntax { }

        public struct CompositeSyntax
        {
            private readonly InputAction.Binding composite;

            internal CompositeSyntax(InputAction.Binding composite) { this.composite = composite; }

            public CompositeSyntax With(string name, string binding)
            {
                composite.parts.Add((name, binding));
                return this;
            }
        }
    }

    public struct InputActionProperty
    {
        /// <summary>
        /// The action is dropped, while Unity's InputActionProperty keeps it and returns it from
        /// its action property.
        /// </summary>
        public InputActionProperty(InputAction action) { }
    }
}
