// Stand-in for Unity's InputSystemUIInputModule (UnityEngine.InputSystem.UI) and the on-screen
// controls (UnityEngine.InputSystem.OnScreen). The module reads the devices in its Update: the mouse
// and every touch become pointers (enter/exit, down/up/click, drag over the topmost UI graphic);
// arrows, WASD, d-pad and left stick move the selection; Enter/Space/South submit.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>One pointer (the mouse or a finger) and the events it sends, as Unity's modules send them.</summary>
    internal sealed class UIPointer
    {
        private readonly PointerEventData data;
        private bool down;

        public UIPointer(EventSystem eventSystem, int pointerId) { data = new PointerEventData(eventSystem) { pointerId = pointerId }; }

        /// <summary>
        /// One frame of the pointer at position over hit. A hovering pointer (the mouse) enters and
        /// leaves what it is over; a finger only while it is down.
        /// </summary>
        public void Step(Vector2 position, GameObject hit, bool isPressed, bool pressedThisFrame, bool hovers)
        {
            data.delta = position - data.position;
            data.position = position;
            bool press = !down && (isPressed || pressedThisFrame);
            if (hovers || press || down) Hover(hit);
            if (press) Press(hit);
            else if (down) Drag();
            if (down && !isPressed)
            {
                Release(hit);
                if (!hovers) Hover(null);
            }
        }

        public void Hover(GameObject hit)
        {
            if (data.pointerEnter == hit) return;
            List<GameObject> oldChain = Chain(data.pointerEnter), newChain = Chain(hit);
            foreach (GameObject go in oldChain)
                if (!newChain.Contains(go)) ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
            data.pointerEnter = hit;
            foreach (GameObject go in newChain)
                if (!oldChain.Contains(go)) ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
        }

        private static List<GameObject> Chain(GameObject go)
        {
            var chain = new List<GameObject>();
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent) chain.Add(t.gameObject);
            return chain;
        }

        private void Press(GameObject hit)
        {
            down = true;
            data.delta = Vector2.zero;
            data.eligibleForClick = true;
            data.dragging = false;
            // Pressing something that is not the selection clears it; a Selectable then selects itself.
            EventSystem es = EventSystem.current;
            if (es != null && ExecuteEvents.GetEventHandler<ISelectHandler>(hit) != es.currentSelectedGameObject)
                es.SetSelectedGameObject(null, data);
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(hit, data, ExecuteEvents.pointerDownHandler);
            data.pointerPress = pressed != null ? pressed : ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(hit);
        }

        private void Drag()
        {
            // Dragging starts on the first nonzero movement after the press. Unity's modules wait
            // for the EventSystem's pixelDragThreshold and also send initializePotentialDrag and
            // beginDrag, which this stub never sends.
            if (data.pointerDrag == null || data.delta == Vector2.zero) return;
            if (!data.dragging)
            {
                data.dragging = true;
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                }
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }

        /// <summary>Up to what was pressed; a click when released over the same handler.</summary>
        private void Release(GameObject hit)
        {
            down = false;
            // No endDrag or drop events are sent on release here, unlike Unity's modules.
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            if (data.eligibleForClick && data.pointerPress != null && data.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit))
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            data.pointerPress = data.pointerDrag = null;
            data.eligibleForClick = data.dragging = false;
        }

        /// <summary>The GameObject of the topmost UI graphic under the point, or null.</summary>
        public static GameObject Raycast(Vector2 screenPoint)
        {
            Graphic g = GraphicRaycaster.Raycast(screenPoint);
            return g != null ? g.gameObject : null;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        private readonly Dictionary<int, UIPointer> pointers = new Dictionary<int, UIPointer>();
        private bool actionsAssigned, mouseSeen;
        private MoveDirection lastMove = MoveDirection.None;
        private float nextMoveTime;

        /// <summary>Without its actions the module reads no input, as in Unity.</summary>
        public void AssignDefaultActions() => actionsAssigned = true;

        /// <summary>Over a graphic that takes raycasts: the touch with that id, else the current pointer.</summary>
        public override bool IsPointerOverGameObject(int pointerId)
        {
            Vector2 position = Pointer.current.position.ReadValue();
            Touchscreen touchscreen = Touchscreen.current;
            if (touchscreen != null)
                foreach (TouchControl touch in touchscreen.touches)
                    if (touch.press.isPressed && touch.touchId.ReadValue() == pointerId) position = touch.position.ReadValue();
            // The answer comes from a fresh raycast at the current position, while Unity's module
            // reports whether the pointer's last processed event had something in pointerEnter.
            return UIPointer.Raycast(position) != null;
        }

        protected override void OnDisable()
        {
            pointers.Clear();
            base.OnDisable();
        }

        /// <summary>
        /// Unity's module does this work in Process, which the EventSystem calls on its current
        /// module each frame; here the module's own Update reads the devices.
        /// </summary>
        protected virtual void Update()
        {
            EventSystem es = eventSystem;
            if (!actionsAssigned || es == null || EventSystem.current != es) return;
            ProcessPointers(es);
            ProcessNavigation(es);
        }

        private UIPointer PointerFor(EventSystem es, int key, int pointerId)
        {
            if (!pointers.TryGetValue(key, out UIPointer p)) pointers[key] = p = new UIPointer(es, pointerId);
            return p;
        }

        private void ProcessPointers(EventSystem es)
        {
            Mouse mouse = Mouse.current;
            Vector2 position = mouse.position.ReadValue();
            // A mouse that was never moved or pressed is not there (a phone has none).
            mouseSeen |= position != Vector2.zero || mouse.press.isPressed;
            if (mouseSeen)
                PointerFor(es, -1, -1).Step(position, UIPointer.Raycast(position), mouse.press.isPressed, mouse.press.wasPressedThisFrame, true);

            Touchscreen touchscreen = Touchscreen.current;
            if (touchscreen == null) return;
            for (int i = 0; i < touchscreen.touches.Count; i++)
            {
                TouchControl touch = touchscreen.touches[i];
                if (!touch.press.isPressed && !touch.press.wasReleasedThisFrame && !pointers.ContainsKey(i)) continue;
                Vector2 at = touch.position.ReadValue();
                PointerFor(es, i, touch.touchId.ReadValue()).Step(at, UIPointer.Raycast(at), touch.press.isPressed, touch.press.wasPressedThisFrame, false);
            }
        }

        private void ProcessNavigation(EventSystem es)
        {
            Keyboard keyboard = Keyboard.current;
            Gamepad gamepad = Gamepad.current;
            Vector2 move = new Vector2(
                Key(keyboard.rightArrowKey) + Key(keyboard.dKey) - Key(keyboard.leftArrowKey) - Key(keyboard.aKey),
                Key(keyboard.upArrowKey) + Key(keyboard.wKey) - Key(keyboard.downArrowKey) - Key(keyboard.sKey));
            if (gamepad != null) move += gamepad.dpad.ReadValue() + gamepad.leftStick.ReadValue();

            // The first move goes at once, then it repeats after 0.5 s every 0.1 s while held.
            MoveDirection dir = Direction(move);
            bool fire = dir != MoveDirection.None && (dir != lastMove || Time.unscaledTime >= nextMoveTime);
            if (fire) nextMoveTime = Time.unscaledTime + (dir != lastMove ? 0.5f : 0.1f);
            lastMove = dir;
            if (fire) Move(es, dir);

            GameObject selected = es.currentSelectedGameObject;
            // Unlike Unity's module, no cancel events are sent here, so Escape and the gamepad's
            // east button do nothing, and the scroll wheel is not read.
            bool submit = keyboard.enterKey.wasPressedThisFrame || keyboard.spaceKey.wasPressedThisFrame || (gamepad != null && gamepad.buttonSouth.wasPressedThisFrame);
            if (submit && selected != null) ExecuteEvents.Execute(selected, new BaseEventData(es), ExecuteEvents.submitHandler);
        }

        private static float Key(ButtonControl key) => key.isPressed ? 1f : 0f;

        private static MoveDirection Direction(Vector2 move)
        {
            if (move.sqrMagnitude < 0.6f * 0.6f) return MoveDirection.None;
            if (Mathf.Abs(move.x) > Mathf.Abs(move.y)) return move.x > 0 ? MoveDirection.Right : MoveDirection.Left;
            return move.y > 0 ? MoveDirection.Up : MoveDirection.Down;
        }

        /// <summary>To the selection's move handler (with nothing selected, a move does nothing, as in Unity).</summary>
        private static void Move(EventSystem es, MoveDirection dir)
        {
            GameObject selected = es.currentSelectedGameObject;
            if (selected != null) ExecuteEvents.Execute(selected, new AxisEventData(es) { moveDir = dir }, ExecuteEvents.moveHandler);
        }
    }
}

namespace UnityEngine.InputSystem.OnScreen
{
    /// <summary>Writes its value to the device control named by controlPath (through InputFeed).</summary>
    public abstract class OnScreenControl : MonoBehaviour
    {
        private bool sentNonDefault;

        /// <summary>
        /// This is a plain property here, while in Unity, setting controlPath on an enabled control
        /// sets it up again for the new path.
        /// </summary>
        public string controlPath { get; set; }

        protected void SendValueToControl(float value)
        {
            if (string.IsNullOrEmpty(controlPath)) return;
            InputFeed.SetValue(controlPath, value);
            sentNonDefault = value != 0f;
        }

        protected void SendValueToControl(Vector2 value)
        {
            if (string.IsNullOrEmpty(controlPath)) return;
            InputFeed.SetValue(controlPath, value);
            sentNonDefault = value != Vector2.zero;
        }

        protected virtual void OnDisable()
        {
            if (sentNonDefault) SentDefaultValueToControl();
        }

        protected abstract void SentDefaultValueToControl();
    }

    public class OnScreenButton : OnScreenControl, IPointerDownHandler, IPointerUpHandler
    {
        public void OnPointerDown(PointerEventData eventData) => SendValueToControl(1f);
        public void OnPointerUp(PointerEventData eventData) => SendValueToControl(0f);
        protected override void SentDefaultValueToControl() => SendValueToControl(0f);
    }

    /// <summary>The knob follows the finger within movementRange; the value is the offset over the range.</summary>
    public class OnScreenStick : OnScreenControl, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        /// <summary>
        /// Only the relative, static-origin behaviour of Unity's OnScreenStick is kept: the knob
        /// always returns to startPos, and its other behaviour modes are absent.
        /// </summary>
        private Vector2 startPos, pointerDownPos;

        public float movementRange { get; set; } = 50f;

        private RectTransform Rect => (RectTransform)transform;

        private void Start() => startPos = Rect.anchoredPosition;

        private Vector2 LocalPoint(Vector2 screenPoint)
        {
            Transform parent = transform.parent;
            return parent != null ? (Vector2)parent.InverseTransformPoint(screenPoint) : screenPoint;
        }

        public void OnPointerDown(PointerEventData eventData) => pointerDownPos = LocalPoint(eventData.position);

        public void OnDrag(PointerEventData eventData)
        {
            Vector2 delta = Vector2.ClampMagnitude(LocalPoint(eventData.position) - pointerDownPos, movementRange);
            Rect.anchoredPosition = startPos + delta;
            SendValueToControl(movementRange > 0f ? delta / movementRange : Vector2.zero);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Rect.anchoredPosition = startPos;
            SendValueToControl(Vector2.zero);
        }

        protected override void SentDefaultValueToControl()
        {
            Rect.anchoredPosition = startPos;
            SendValueToControl(Vector2.zero);
        }
    }
}
