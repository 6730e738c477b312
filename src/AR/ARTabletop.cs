/*
 * Turns the 2D game into a miniature on a real table. The game camera renders into a small
 * point-filtered texture, which is shown on a flat quad that only the AR camera sees over its
 * passthrough picture. Awake finds the rig, picks a free layer and splits the two cameras by it,
 * then builds the hidden board. Until Place succeeds, each Update raycasts from the screen centre
 * onto horizontal planes, moves the ghost board there and, if configured, keeps the game paused.
 * After that, two-finger gestures scale and turn the board, and taps are traced back through it
 * into game coordinates.
 */
using System.Collections.Generic;
using LucillesJourney.Core;
using LucillesJourney.Interaction;
using LucillesJourney.World;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;
namespace LucillesJourney.AR
{
    /// <summary>
    /// Runs ahead of default-order scripts, so the camera changes and the CameraFollow2D height
    /// override made in Awake are in place before their callbacks in the same frame.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class ARTabletop : MonoBehaviour
    {
        [Header("AR rig (found automatically if left empty)")]
        [SerializeField]
        private ARRaycastManager raycastManager;
        [SerializeField] private ARPlaneManager planeManager;
        [SerializeField] private Camera arCamera;
        /// <summary>
        /// The depth follows from the texture's aspect: 0.6 * 216 / 384 = 0.3375 m at the default
        /// size.
        /// </summary>
        [Header("Board")] [Tooltip("Width of the board on the table, in metres, at scale 1.")] [SerializeField] [Min(0.1f)]
        private float boardWidthMeters = 0.6f;

        [Tooltip("Render size of the game view. 384x216 is exactly the pixel-art window the game is designed for.")]
        [SerializeField] private Vector2Int textureSize = new Vector2Int(384, 216);
        /// <summary>
        /// Bounds for userScale while pinching; the board's size is its width times this factor.
        /// </summary>
        [SerializeField] [Min(0.05f)] private float minScale = 0.4f;
        [SerializeField] [Min(0.1f)] private float maxScale = 3f;
        [Tooltip("Hold the game paused until the board has been placed.")]
        [SerializeField]
        private bool pauseUntilPlaced = true;
        /// <summary>
        /// Reused by every placement raycast rather than allocated each frame.
        /// </summary>
        private readonly List<ARRaycastHit> hits = new List<ARRaycastHit>();
        private Camera gameCamera;
        /// <summary>
        /// Shared by the board, the AR camera's culling mask and the game camera's exclusion, so
        /// each camera sees only its own content.
        /// </summary>
        private int boardLayer;
        private RenderTexture texture;
        private Transform root;
        private Transform board;
        private Material boardMaterial;
        /// <summary>
        /// Set only when this component paused the game itself, so ReleasePause never lifts a pause
        /// that something else made.
        /// </summary>
        private GameManager pauseOwner;
        private float userScale = 1f;
        private bool gestureActive;
        /// <summary>
        /// Finger distance and angle from the previous gesture frame, used for relative scaling and
        /// turning.
        /// </summary>
        private float previousDistance;
        private float previousAngle;
        public static ARTabletop Instance { get; private set; }
        public int PlaneCount => planeManager != null ? planeManager.trackables.count : 0;
        public bool IsPlaced { get; private set; }
        public bool HasSurface { get; private set; }
        /// <summary>
        /// Raised with true from Place and false from BeginMove.
        /// </summary>
        public event System.Action<bool> PlacedChanged;
        private void Awake()
        {
            Instance = this;
            if (raycastManager == null) raycastManager = FindFirstObjectByType<ARRaycastManager>();
            if (planeManager == null) planeManager = FindFirstObjectByType<ARPlaneManager>();
            if (arCamera == null)
            {
                ARCameraManager cameraManager = FindFirstObjectByType<ARCameraManager>();
                if (cameraManager != null) arCamera = cameraManager.GetComponent<Camera>();
            }

            // Disabling here means OnEnable never installs the tap override and Update never runs.
            if (raycastManager == null || planeManager == null || arCamera == null)
            {
                Debug.LogError("ARTabletop needs an XR Origin (AR) with ARPlaneManager and ARRaycastManager in the scene. Disabling.", this);
                enabled = false;
                return;
            }

            // Order matters: the layer is needed by both camera steps, and the texture made in
            // SetUpGameCamera becomes the board material's mainTexture in BuildBoard.
            boardLayer = FindBoardLayer();
            IsolateRig();
            SetUpGameCamera();
            BuildBoard();
            planeManager.requestedDetectionMode = PlaneDetectionMode.Horizontal;
            if (GetComponent<ARTabletopUI>() == null) gameObject.AddComponent<ARTabletopUI>();
        }
        private void OnEnable() => InteractionDetector.ScreenToWorldOverride = ScreenToGameWorld;
        private void OnDisable()
        {
            // Clears the override only if it is still this method, leaving any other override in
            // place; the cast turns the method group into a delegate for the comparison.
            if (InteractionDetector.ScreenToWorldOverride == (System.Func<Vector2, Vector2?>)ScreenToGameWorld)
                InteractionDetector.ScreenToWorldOverride = null;
        }
        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
            // Undoes the height override set in SetUpGameCamera.
            CameraFollow2D.OverrideScreenHeight = 0;
            if (gameCamera != null) gameCamera.targetTexture = null;
            if (texture != null)
            {
                texture.Release();
                Destroy(texture);
            }

            // The board lives outside this object, with the two materials made for it.
            if (root != null)
            {
                // Each quad's sharedMaterial was made with new Material in BuildBoard, so it is
                // destroyed with the root.
                foreach (MeshRenderer quad in root.GetComponentsInChildren<MeshRenderer>(true))
                    Destroy(quad.sharedMaterial);
                Destroy(root.gameObject);
            }

            ReleasePause();
        }
        private void IsolateRig()
        {
            // The physical rig draws only the board, over its own camera background.
            arCamera.cullingMask = 1 << boardLayer;
            arCamera.nearClipPlane = 0.01f;
            arCamera.farClipPlane = 30f;
            // Makes the AR camera the MainCamera; SetUpGameCamera untags the game camera and
            // disables its listener, so this one hears the game.
            arCamera.tag = "MainCamera";
            if (!arCamera.TryGetComponent(out AudioListener _)) arCamera.gameObject.AddComponent<AudioListener>();
        }
        private static int FindBoardLayer()
        {
            // Searches downward from 31 to 8, skipping Unity's built-in layers 0 to 7, for the
            // first layer without a name; if every one is named, 31 is used regardless.
            for (int layer = 31; layer >= 8; --layer)
            {
                if (string.IsNullOrEmpty(LayerMask.LayerToName(layer))) return layer;
            }

            return 31;
        }
        private void SetUpGameCamera()
        {
            CameraFollow2D follow = FindFirstObjectByType<CameraFollow2D>();
            if (follow == null)
            {
                Debug.LogError("ARTabletop could not find the game's CameraFollow2D camera.", this);
                enabled = false;
                return;
            }

            gameCamera = follow.GetComponent<Camera>();
            // The game camera now sizes itself by the texture's height instead of the phone screen.
            CameraFollow2D.OverrideScreenHeight = textureSize.y;
            // 16-bit depth buffer; ResetAspect below then takes the aspect from this target,
            // 384/216.
            texture = new RenderTexture(textureSize.x, textureSize.y, 16, RenderTextureFormat.ARGB32)
            { name = "LucilleTabletopView" };
            texture.filterMode = FilterMode.Point; // pixel art stays crisp on the miniature
            texture.antiAliasing = 1;
            texture.useMipMap = false;
            texture.Create();
            gameCamera.targetTexture = texture;
            gameCamera.ResetAspect();
            gameCamera.cullingMask &= ~(1 << boardLayer); // it must never see its own miniature
            // Leaves the AR camera as the only MainCamera.
            if (gameCamera.CompareTag("MainCamera")) gameCamera.tag = "Untagged";
            AudioListener existingListener = gameCamera.GetComponent<AudioListener>();
            if (existingListener != null) existingListener.enabled = false; // one listener in the scene
        }
        private void BuildBoard()
        {
            GameObject rootObject = new GameObject("ARTabletopRoot");
            root = rootObject.transform;
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null) shader = Shader.Find("Unlit/Texture");
            boardMaterial = new Material(shader) { mainTexture = texture };
            float height = boardWidthMeters * textureSize.y / textureSize.x;
            // The board sits 1 mm above the frame so the two never z-fight; the frame is 3 cm
            // larger, giving a 1.5 cm border on each side.
            board = MakeQuad("Board", boardMaterial, new Vector3(boardWidthMeters, height, 1f), 0.002f);
            Material frameMaterial = new Material(shader) { color = new Color(0.1f, 0.13f, 0.14f, 1f) };
            MakeQuad("Frame", frameMaterial, new Vector3(boardWidthMeters + 0.03f, height + 0.03f, 1f), 0.001f);
            // Everything on the board belongs to its own camera and to nothing else.
            foreach (Transform node in root.GetComponentsInChildren<Transform>(true))
                node.gameObject.layer = boardLayer;
            // It starts as a see-through ghost and stays hidden until a surface is found.
            SetGhost(true);
            root.gameObject.SetActive(false);
        }
        /// <summary>
        /// A primitive quad is one unit square, so localScale equals the size in metres and local
        /// points span -0.5 to 0.5, which ScreenToGameWorld relies on. Its collider is removed
        /// since taps are found by a plane raycast, not physics.
        /// </summary>
        private Transform MakeQuad(string name, Material material, Vector3 size, float lift)
        {
            GameObject quadObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
            quadObject.name = name;
            Destroy(quadObject.GetComponent<Collider>());
            quadObject.GetComponent<MeshRenderer>().sharedMaterial = material;
            Transform quad = quadObject.transform;
            quad.SetParent(root, false);
            // Laid flat: the quad's face turns up and its top points along the board's forward.
            quad.localRotation = Quaternion.Euler(90f, 0f, 0f);
            quad.localPosition = new Vector3(0f, lift, 0f);
            quad.localScale = size;
            return quad;
        }
        private void SetGhost(bool ghost)
        {
            Color color = Color.white;
            color.a = ghost ? 0.6f : 1f;
            boardMaterial.color = color;
        }
        private void Start()
        {
            // Skipped when Awake disabled the component for a missing rig.
            if (enabled) ApplyPause();
        }
        private void Update()
        {
            if (IsPlaced)
            {
                UpdateGestures();
                return;
            }

            UpdatePlacing();
            // Runs every placing frame: if the game is unpaused meanwhile, it is paused again and
            // this component becomes the owner.
            ApplyPause();
        }
        private void UpdatePlacing()
        {
            // Reset each frame, so losing the surface hides the board and greys out PLACE.
            HasSurface = false;
            Vector2 center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            if (raycastManager.Raycast(center, hits, TrackableType.PlaneWithinPolygon))
            {
                foreach (ARRaycastHit hit in hits)
                {
                    ARPlane plane = planeManager.GetPlane(hit.trackableId);
                    // Only the first upward-facing horizontal plane among the hits is used; walls
                    // and ceilings are skipped.
                    if (plane == null || plane.alignment != PlaneAlignment.HorizontalUp) continue;
                    HasSurface = true;
                    root.position = hit.pose.position;
                    // The board faces along the camera's horizontal heading; looking straight down
                    // leaves this near zero, so the previous rotation is kept.
                    Vector3 facing = Vector3.ProjectOnPlane(arCamera.transform.forward, Vector3.up);
                    if (facing.sqrMagnitude > 0.001f) root.rotation = Quaternion.LookRotation(facing.normalized, Vector3.up);
                    break;
                }
            }

            root.gameObject.SetActive(HasSurface);
        }
        /// <summary>
        /// Returns false if already placed or no surface is under the screen centre. Plane
        /// detection stops and any pause this component made is released.
        /// </summary>
        public bool Place()
        {
            if (IsPlaced || !HasSurface) return false;
            IsPlaced = true;
            SetGhost(false);
            planeManager.SetTrackablesActive(false); // the detected planes are no longer drawn
            planeManager.enabled = false;
            ReleasePause();
            PlacedChanged?.Invoke(true);
            return true;
        }
        /// <summary>
        /// Returns to placing mode: the board turns ghostly and detection resumes; the kept
        /// userScale survives, and the next Update pauses the game again.
        /// </summary>
        public void BeginMove()
        {
            if (!IsPlaced) return;
            IsPlaced = false;
            gestureActive = false;
            SetGhost(true);
            planeManager.enabled = true;
            planeManager.SetTrackablesActive(true);
            PlacedChanged?.Invoke(false);
        }
        private void UpdateGestures()
        {
            Touchscreen touchscreen = Touchscreen.current;
            if (touchscreen == null) return;
            int touchCount = 0;
            Vector2 first = default;
            Vector2 second = default;
            bool overUi = false;
            // Counts pressed touches, keeping the first two positions and noting whether any lies
            // over UI.
            foreach (TouchControl touch in touchscreen.touches)
            {
                if (!touch.press.isPressed) continue;
                if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject(touch.touchId.ReadValue()))
                    overUi = true;
                if (touchCount == 0) first = touch.position.ReadValue();
                else if (touchCount == 1) second = touch.position.ReadValue();
                touchCount++;
            }

            // Only exactly two fingers, neither on UI, turn the board.
            if (touchCount != 2 || overUi) // a finger on a button is not the start of a pinch
            {
                gestureActive = false; // a lifted finger must not make the board jump next time
                return;
            }

            Vector2 between = second - first;
            float distance = between.magnitude;
            float angle = Mathf.Atan2(between.y, between.x) * Mathf.Rad2Deg;
            // The 1-pixel guard avoids dividing by a near-zero distance. Example: fingers 200 px
            // apart, then 300 px, scale 1 becomes 1.5; a result above 3 or below 0.4 is clamped.
            if (gestureActive && previousDistance > 1f)
            {
                userScale = Mathf.Clamp(userScale * distance / previousDistance, minScale, maxScale);
                root.localScale = Vector3.one * userScale;
                // DeltaAngle takes the short way: from 170 to -170 degrees it gives 20, not -340.
                // The minus sign turns the board against the screen-space angle.
                root.Rotate(0f, -Mathf.DeltaAngle(previousAngle, angle), 0f, Space.World);
            }

            previousDistance = distance;
            previousAngle = angle;
            gestureActive = true;
        }
        // The game camera renders into the texture, so a screen tap is traced from the
        // sensing rig onto the board it is showing, and from there into the game world.
        private Vector2? ScreenToGameWorld(Vector2 screenPoint)
        {
            // Returns null when not placed or when the tap misses the board, leaving the caller to
            // treat it as no hit.
            if (!IsPlaced || board == null || gameCamera == null) return null;
            Ray ray = arCamera.ScreenPointToRay(screenPoint);
            // The board's upward face, through its centre.
            Plane plane = new Plane(-board.forward, board.position);
            float enter;
            if (!plane.Raycast(ray, out enter)) return null;
            Vector3 onBoard = board.InverseTransformPoint(ray.GetPoint(enter));
            // Outside the unit square the tap is off the picture. Example: local x 0.25 maps to
            // viewport x 0.75.
            if (Mathf.Abs(onBoard.x) > 0.5f || Mathf.Abs(onBoard.y) > 0.5f) return null;
            // Board position → game camera viewport → game world.
            Vector3 inGame = gameCamera.ViewportToWorldPoint(new Vector3(onBoard.x + 0.5f, onBoard.y + 0.5f, 0f));
            return new Vector2(inGame.x, inGame.y);
        }
        /// <summary>
        /// Does nothing if pausing is off, there is no GameManager, or the game is already paused,
        /// in which case no ownership is taken.
        /// </summary>
        private void ApplyPause()
        {
            if (!pauseUntilPlaced) return;
            GameManager gameManager = GameManager.Instance;
            if (gameManager == null || gameManager.IsPaused) return;
            gameManager.SetPaused(true);
            pauseOwner = gameManager;
        }
        private void ReleasePause()
        {
            // Clearing the owner first makes repeated calls, such as Place followed by OnDestroy,
            // unpause at most once.
            GameManager gameManager = pauseOwner;
            pauseOwner = null;
            if (gameManager != null && gameManager.IsPaused) gameManager.SetPaused(false);
        }
    }
}
