// Stand-in for Unity's UnityEngine.UI controls: Selectable, Button, Toggle, Slider, Scrollbar and
// ScrollRect, with ColorBlock, SpriteState and Navigation. Values and events follow Unity's rules;
// transitions are kept as settings (nothing is drawn).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }

        /// <summary>
        /// Unity's ColorBlock also carries colorMultiplier and fadeDuration; this stub keeps only
        /// the five colours.
        /// </summary>
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255), selectedColor = new Color32(245, 245, 245, 255),
            disabledColor = new Color32(200, 200, 200, 128),
        };
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public struct Navigation
    {
        /// <summary>
        /// Unity also has Horizontal, Vertical and Explicit modes and explicit neighbour fields;
        /// this stub knows only None and Automatic.
        /// </summary>
        public enum Mode { None = 0, Automatic = 3 }
        public Mode mode { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    /// <summary>
    /// Registers itself while enabled. Interactable when its own flag and every CanvasGroup above it
    /// allow it. A pointer press selects it; a move event selects the previous or next selectable in
    /// hierarchy order.
    /// </summary>
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// Unity's Transition enum starts with None and also has Animation, so ColorTint is 0 here
        /// but 1 in Unity.
        /// </summary>
        public enum Transition { ColorTint, SpriteSwap }

        private static readonly List<Selectable> enabledSelectables = new List<Selectable>();

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private SpriteState m_SpriteState;
        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public SpriteState spriteState { get => m_SpriteState; set => m_SpriteState = value; }
        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }

        protected override void OnEnable() { base.OnEnable(); enabledSelectables.Add(this); }
        protected override void OnDisable() { enabledSelectables.Remove(this); base.OnDisable(); }

        public virtual bool IsInteractable() => m_Interactable && CanvasGroup.All(transform, g => g.interactable);

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        /// <summary>Enabled selectables in hierarchy order.</summary>
        internal static List<Selectable> InHierarchyOrder()
        {
            return enabledSelectables.Where(s => s != null && s.isActiveAndEnabled)
                .OrderBy(s => HierarchyKey.Of(s.transform), HierarchyKey.Comparer).ToList();
        }

        /// <summary>Up/Left go to the previous active interactable selectable, Down/Right to the next.</summary>
        public virtual void OnMove(AxisEventData eventData)
        {
            if (eventData.moveDir == MoveDirection.None) return;
            // Unity picks the neighbour by screen position in the move direction; this stub uses
            // hierarchy order and stops at either end without wrapping.
            List<Selectable> order = InHierarchyOrder().Where(s => s == this || (s.IsInteractable() && s.navigation.mode != Navigation.Mode.None)).ToList();
            int step = eventData.moveDir == MoveDirection.Up || eventData.moveDir == MoveDirection.Left ? -1 : 1;
            int i = order.IndexOf(this) + step;
            if (i < 0 || i >= order.Count) return;
            order[i].Select();
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Unity's Selectable returns early for any button other than the left one; this stub
            // selects on any button.
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public Graphic graphic { get; set; }
        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>Fires onValueChanged only when the value changes.</summary>
        public bool isOn { get => m_IsOn; set => Set(value, true); }

        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            // Unity's Toggle also applies its ToggleGroup and fades graphic in or out here; this
            // stub only stores the value, and graphic is never touched.
            m_IsOn = value;
            if (notify) m_OnValueChanged.Invoke(m_IsOn);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    /// <summary>
    /// Value clamped to min..max, onValueChanged on change. A pointer press
    /// or drag sets the value from the pointer's place across the handle's (or fill's) area.
    /// </summary>
    public class Slider : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, TopToBottom }
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        [SerializeField] private Direction m_Direction;
        [SerializeField] private RectTransform m_FillRect;
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();
        private Vector2 offset;

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public float value { get => m_Value; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, m_Value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }
        public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }
        public RectTransform fillRect { get => m_FillRect; set { m_FillRect = value; UpdateVisuals(); } }
        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>
        /// Unity's Slider overrides OnMove so that a move along its axis steps the value; this
        /// Slider keeps Selectable.OnMove, so every direction changes the selection.
        /// </summary>
        private int Axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
        private bool Reversed => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        private float Clamp(float input) => Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));

        private void Set(float input, bool notify)
        {
            float v = Clamp(input);
            if (m_Value == v) { UpdateVisuals(); return; }
            m_Value = v;
            UpdateVisuals();
            if (notify) m_OnValueChanged.Invoke(v);
        }

        /// <summary>Fill and handle anchors follow the normalized value, as Unity lays them out.</summary>
        private void UpdateVisuals()
        {
            float n = Reversed ? 1f - normalizedValue : normalizedValue;
            int a = Axis;
            if (m_FillRect != null)
            {
                Vector2 min = Vector2.zero, max = Vector2.one;
                if (Reversed) min[a] = n; else max[a] = n;
                m_FillRect.anchorMin = min; m_FillRect.anchorMax = max;
            }
            if (m_HandleRect != null)
            {
                Vector2 min = Vector2.zero, max = Vector2.one;
                min[a] = max[a] = n;
                m_HandleRect.anchorMin = min; m_HandleRect.anchorMax = max;
            }
        }

        /// <summary>The area the value maps across: the handle's parent, else the fill's parent, else this rect.</summary>
        internal Rect ValueArea
        {
            get
            {
                RectTransform area = (m_HandleRect != null ? m_HandleRect.parent : m_FillRect != null ? m_FillRect.parent : null) as RectTransform;
                return (area != null ? area : (RectTransform)transform).ScreenRect;
            }
        }

        /// <summary>The screen point where the given value sits.</summary>
        internal Vector2 PointOf(float v)
        {
            Rect r = ValueArea;
            float n = Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, v);
            if (Reversed) n = 1f - n;
            return Axis == 0 ? new Vector2(r.xMin + n * r.width, r.center.y) : new Vector2(r.center.x, r.yMin + n * r.height);
        }

        private void UpdateDrag(Vector2 point)
        {
            Rect r = ValueArea;
            int a = Axis;
            float size = r.size[a];
            if (size <= 0f) return;
            float n = Mathf.Clamp01((point[a] - offset[a] - r.min[a]) / size);
            normalizedValue = Reversed ? 1f - n : n;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) return;
            base.OnPointerDown(eventData);
            // A press on the handle keeps its place; a press elsewhere moves the value there.
            offset = Vector2.zero;
            if (m_HandleRect != null && m_HandleRect.ScreenRect.Contains(eventData.position))
                offset = eventData.position - m_HandleRect.ScreenRect.center;
            else UpdateDrag(eventData.position);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) return;
            UpdateDrag(eventData.position);
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, BottomToTop }

        [SerializeField] private float m_Value;

        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        /// <summary>
        /// Unity's setter also moves the handle and fires onValueChanged; this stub only clamps and
        /// stores the value.
        /// </summary>
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }

    /// <summary>
    /// Holds its settings; verticalNormalizedPosition (1 = top) moves the content within the viewport
    /// when the content is taller.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHideAndExpandViewport }

        [SerializeField] private float m_VerticalNormalizedPosition = 1f;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public float verticalScrollbarSpacing { get; set; }

        public float verticalNormalizedPosition
        {
            // Unity works this value out from where the content currently sits; this stub returns
            // the last value set, so content moved in any other way leaves it unchanged.
            get => m_VerticalNormalizedPosition;
            set
            {
                m_VerticalNormalizedPosition = movementType == MovementType.Unrestricted ? value : Mathf.Clamp01(value);
                RectTransform view = viewport != null ? viewport : (RectTransform)transform;
                if (content != null)
                {
                    float range = content.rect.height - view.rect.height;
                    Vector2 p = content.anchoredPosition;
                    p.y = range > 0f ? (1f - m_VerticalNormalizedPosition) * range : 0f;
                    content.anchoredPosition = p;
                }
                if (verticalScrollbar != null) verticalScrollbar.value = m_VerticalNormalizedPosition;
            }
        }
    }
}
