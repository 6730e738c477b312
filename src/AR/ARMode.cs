/*
 * Lets the player opt into AR or, off mobile, a webcam mode through two mutually exclusive
 * PlayerPrefs flags. When a scene loads with AR requested, it builds the AR rig. A bootstrap
 * object is spawned unless one, or an ARTabletop, is already active; it waits for the scene's
 * CameraFollow2D, builds an XR origin and an AR session, and polls the session state. On a ready
 * session it enables the AR camera and spawns ARTabletop; otherwise it records FallbackReason,
 * clears the AR request and destroys what it built.
 */
using System.Collections;
using LucillesJourney.World;
using UnityEngine;
using UnityEngine.InputSystem.XR;
using UnityEngine.SceneManagement;
using UnityEngine.XR.ARFoundation;
using Unity.XR.CoreUtils;

namespace LucillesJourney.AR
{
    public static class ARMode
    {
        /// <summary>
        /// PlayerPrefs stores each flag as an int, 1 meaning requested; a key never written reads
        /// as 0.
        /// </summary>
        private const string Key = "lj_ar_requested";
        private const string WebcamKey = "lj_webcam_requested";

        /// <summary>
        /// The editor counts as supported; whether the device really runs AR is decided later from
        /// ARSession.state in ARRigBootstrap.
        /// </summary>
        public static bool Supported => Application.isMobilePlatform || Application.isEditor;
        public static bool Requested
        {
            // Reads false on an unsupported platform even when the stored flag is 1.
            get => Supported && PlayerPrefs.GetInt(Key, 0) == 1;
            // Turning AR on clears the webcam flag, and WebcamRequested does the reverse, so at
            // most one stored flag is 1; both setters save immediately.
            set { PlayerPrefs.SetInt(Key, value ? 1 : 0); if (value) { PlayerPrefs.SetInt(WebcamKey, 0); } PlayerPrefs.Save(); }
        }
        public static bool WebcamSupported => !Application.isMobilePlatform;
        public static bool WebcamAvailable => WebCamTexture.devices.Length > 0;
        public static bool WebcamRequested
        {
            get => WebcamSupported && PlayerPrefs.GetInt(WebcamKey, 0) == 1;
            set { PlayerPrefs.SetInt(WebcamKey, value ? 1 : 0); if (value) { PlayerPrefs.SetInt(Key, 0); } PlayerPrefs.Save(); }
        }

        /// <summary>
        /// Set by ARRigBootstrap when the session does not reach Ready; null until then.
        /// </summary>
        public static string FallbackReason { get; internal set; }
    }

    /// <summary>
    /// Bridges a loaded scene to AR. Once the scene's follow camera exists, the bootstrap builds
    /// the AR session and origin, keeps the AR camera off until the session is ready, then hands
    /// over to ARTabletop. Without AR support it falls back to normal mode.
    /// </summary>
    public class ARRigBootstrap : MonoBehaviour
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Register()
        {
            // Removing first means a repeated call to Register still leaves a single subscription.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (!ARMode.Requested)
            {
                return;
            }

            // Skips when a bootstrap is still running or the tabletop already exists, so a later
            // scene load does not build a second rig.
            if (Object.FindFirstObjectByType<ARRigBootstrap>(FindObjectsInactive.Exclude) != null ||
                Object.FindFirstObjectByType<ARTabletop>(FindObjectsInactive.Exclude) != null)
            {
                return;
            }

            new GameObject("ARRigBootstrap").AddComponent<ARRigBootstrap>();
        }

        private IEnumerator Start()
        {
            CameraFollow2D follow = null;
            // Polls for up to 120 frames; if no follow camera turns up, no rig is built and the
            // bootstrap removes itself.
            for (var frame = 0; frame < 120 && follow == null; frame++)
            {
                follow = Object.FindFirstObjectByType<CameraFollow2D>(FindObjectsInactive.Exclude);
                if (follow == null)
                {
                    yield return null;
                }
            }

            if (follow == null)
            {
                Destroy(gameObject);
                yield break;
            }

            var origin = BuildOrigin(out var arCamera);
            var session = new GameObject("AR Session");
            session.AddComponent<ARSession>();
            session.AddComponent<ARInputManager>();

            float waited = 0f;
            // Waits at most 40 seconds of unscaled time while the session is checking availability
            // or installing, so a zero time scale does not stall it.
            while (waited < 40f && IsStillStarting(ARSession.state))
            {
                waited += Time.unscaledDeltaTime;
                yield return null;
            }

            // Relies on AR Foundation's enum order: Unsupported, and any state still starting
            // after the timeout, sort below Ready, while Ready and the tracking states pass.
            if (ARSession.state < ARSessionState.Ready)
            {
                ARMode.FallbackReason = $"AR is not available on this device ({ARSession.state}). Playing in normal mode.";
                Debug.LogWarning(ARMode.FallbackReason);
                Destroy(session);
                Destroy(origin);
                // Persists the opt-out, so later scene loads skip AR without retrying.
                ARMode.Requested = false;
                Destroy(gameObject);
                yield break;
            }

            // The camera was built disabled and only renders once the session is ready.
            arCamera.enabled = true;
            new GameObject("ARTabletop").AddComponent<ARTabletop>();
            Destroy(gameObject);
        }

        private static bool IsStillStarting(ARSessionState state) =>
            state == ARSessionState.None || state == ARSessionState.CheckingAvailability ||
            state == ARSessionState.NeedsInstall || state == ARSessionState.Installing;

        /// <summary>
        /// Builds the origin while inactive so the added components do not wake before the XROrigin
        /// camera and floor offset are assigned; it activates the origin last.
        /// </summary>
        private static GameObject BuildOrigin(out Camera camera)
        {
            var origin = new GameObject("XR Origin (AR)");
            origin.SetActive(false);

            var floorOffset = new GameObject("Camera Offset").transform;
            floorOffset.SetParent(origin.transform, false);

            var cameraObject = new GameObject("AR Camera");
            cameraObject.transform.SetParent(floorOffset, false);
            camera = cameraObject.AddComponent<Camera>();
            camera.enabled = false;
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = Color.black;
            camera.nearClipPlane = 0.01f;
            camera.farClipPlane = 30f;
            cameraObject.AddComponent<ARCameraManager>();
            cameraObject.AddComponent<ARCameraBackground>();

            // Drives the camera pose from the XR device's center-eye position and rotation.
            var pose = cameraObject.AddComponent<TrackedPoseDriver>();
            pose.positionInput = new UnityEngine.InputSystem.InputActionProperty(
                new UnityEngine.InputSystem.InputAction("Position", expectedControlType: "Vector3",
                    binding: "<XRHMD>/centerEyePosition"));
            pose.rotationInput = new UnityEngine.InputSystem.InputActionProperty(
                new UnityEngine.InputSystem.InputAction("Rotation", expectedControlType: "Quaternion",
                    binding: "<XRHMD>/centerEyeRotation"));

            var rig = origin.AddComponent<XROrigin>();
            rig.Camera = camera;
            rig.CameraFloorOffsetObject = floorOffset.gameObject;
            rig.RequestedTrackingOriginMode = XROrigin.TrackingOriginMode.Device;
            origin.AddComponent<ARPlaneManager>();
            origin.AddComponent<ARRaycastManager>();
            origin.SetActive(true);
            return origin;
        }
    }
}
