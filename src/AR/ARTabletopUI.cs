/*
 * Builds an overlay canvas for placing the AR board and binds it to ARTabletop.Instance in Start.
 * Before placement it shows a hint and a PLACE button that Update enables only while a surface
 * sits under the screen centre. After placement only a MOVE button shows; PlacedChanged switches
 * between the two sets and toggles the game's mobile controls.
 */
using LucillesJourney.Gamification.UI;
using LucillesJourney.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace LucillesJourney.AR
{
    public class ARTabletopUI : MonoBehaviour
    {
        private ARTabletop tabletop;
        private TextMeshProUGUI hint;
        private Button placeButton;
        private Button moveButton;
        /// <summary>
        /// The tabletop sets Instance in its Awake; without one this disables itself so Update
        /// never touches null fields.
        /// </summary>
        private void Start()
        {
            tabletop = ARTabletop.Instance;
            if (tabletop == null)
            {
                enabled = false;
                return;
            }

            Build();
            tabletop.PlacedChanged += Refresh;
            Refresh(tabletop.IsPlaced);
        }
        private void OnDestroy()
        {
            // Unsubscribes so the tabletop holds no handler into a destroyed object.
            if (tabletop != null) tabletop.PlacedChanged -= Refresh;
            MobileControls.Visible = true; // never leave the game without its buttons
        }
        private void Update()
        {
            // Once placed the hint is hidden, so there is nothing to refresh.
            if (tabletop.IsPlaced) return;
            hint.text = tabletop.HasSurface
                ? "Aim at the table, then tap PLACE"
                : "Move your phone slowly to find a flat surface  (surfaces found: " + tabletop.PlaneCount + ")";
            placeButton.interactable = tabletop.HasSurface;
        }
        // While the board is still floating you need the whole screen to aim the camera,
        // so the game's own touch controls stay out of the way.
        private void Refresh(bool placed)
        {
            // Hint and PLACE belong to placing, MOVE to a placed board.
            hint.gameObject.SetActive(!placed);
            placeButton.gameObject.SetActive(!placed);
            moveButton.gameObject.SetActive(placed);
            MobileControls.Visible = placed;
        }
        /// <summary>
        /// A 1920x1080 reference with match 0.5 weighs width and height equally. The
        /// GraphicRaycaster lets the buttons take taps and lets the tabletop's gesture code detect
        /// fingers over UI.
        /// </summary>
        private void Build()
        {
            GameObject canvasObject = new GameObject("ARTabletopCanvas");
            canvasObject.transform.SetParent(transform, false);
            Canvas canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 10;
            CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;
            canvasObject.AddComponent<GraphicRaycaster>();
            RectTransform parent = (RectTransform)canvasObject.transform;
            hint = UIFactory.Text(parent, "Hint", "", TextStyle.Label, PixelTheme.Cream, TextAlignmentOptions.Center);
            UIFactory.Anchor(hint.rectTransform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 230f),
                new Vector2(1500f, 90f));
            // The bool from Place is ignored; the button is only interactable while a surface
            // exists.
            placeButton = UIFactory.MakeButton(parent, "PlaceButton", "PLACE", () => tabletop.Place(),
                ButtonKind.Primary, null, 520f, 54f, TextAlignmentOptions.Center);
            UIFactory.Anchor((RectTransform)placeButton.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                new Vector2(0f, 90f), new Vector2(520f, 110f));
            moveButton = UIFactory.MakeButton(parent, "MoveButton", "MOVE", () => tabletop.BeginMove(),
                ButtonKind.Secondary, null, 300f, 54f, TextAlignmentOptions.Center);
            // MOVE sits in the top-left corner, away from the bottom hint area.
            UIFactory.Anchor((RectTransform)moveButton.transform, new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(40f, -40f), new Vector2(300f, 90f));
        }
    }
}
