// Stand-in for Unity's AR Foundation (UnityEngine.XR.ARFoundation) and the phone it runs on. With
// StandIn.Devices.ArMode "ready" the session goes CheckingAvailability -> Ready -> SessionInitializing
// -> SessionTracking; the AR camera then looks down at a table, one horizontal plane appears a while
// later, and raycasts meet it by ray/plane geometry. Otherwise the session ends Unsupported.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.XR.CoreUtils;
using UnityEngine.StandIn;
using UnityEngine.XR.ARSubsystems;

namespace UnityEngine
{
    public struct Pose
    {
        public Vector3 position;
        public Pose(Vector3 position, Quaternion rotation) { this.position = position; }
    }
}

namespace UnityEngine.XR.ARFoundation
{
    public enum ARSessionState
    {
        None = 0, Unsupported = 1, CheckingAvailability = 2, NeedsInstall = 3, Installing = 4,
        Ready = 5, SessionInitializing = 6, SessionTracking = 7
    }

    /// <summary>The stand-in device's table, in session space (relative to the XR Origin).</summary>
    internal static class DeviceTable
    {
        internal static readonly Vector3 Center = new Vector3(0f, -1f, 0.6f); // 1 m below the camera's start, 0.6 m ahead
        internal static readonly Vector2 Size = new Vector2(1.2f, 0.8f);     // width (x) and depth (z), metres
        internal const int AppearsAfterFrames = 30;                          // frames of tracking before it is found
        internal static readonly TrackableId Id = new TrackableId(0x5354414E44494E00, 1);
    }

    public class ARSession : MonoBehaviour
    {
        private const int CheckFrames = 2, InitialisingFrames = 10;
        private int frames;

        /// <summary>Shared by every session, as in Unity; back to None at Engine.Reset.</summary>
        public static ARSessionState state { get; private set; }

        internal static void ResetDevice() => state = ARSessionState.None;

        protected virtual void OnEnable()
        {
            frames = 0;
            if (state == ARSessionState.None) state = ARSessionState.CheckingAvailability;
        }

        protected virtual void Update()
        {
            frames++;
            if (state == ARSessionState.CheckingAvailability && frames >= CheckFrames)
            {
                state = Devices.ArReady ? ARSessionState.Ready : ARSessionState.Unsupported;
                frames = 0;
            }
            else if (state == ARSessionState.Ready) { state = ARSessionState.SessionInitializing; frames = 0; }
            else if (state == ARSessionState.SessionInitializing && frames >= InitialisingFrames) state = ARSessionState.SessionTracking;
        }

        /// <summary>A stopped session is no longer tracking; availability stays known.</summary>
        protected virtual void OnDisable()
        {
            if (state > ARSessionState.Ready) state = ARSessionState.Ready;
        }
    }

    public class ARInputManager : MonoBehaviour { }

    public class ARCameraBackground : MonoBehaviour { }

    /// <summary>
    /// On the AR camera. When the session starts tracking it gives the camera the device's pose
    /// (local to its parent): at the session origin, looking down at the table's centre.
    /// </summary>
    public class ARCameraManager : MonoBehaviour
    {
        private bool posed;

        protected virtual void Update()
        {
            if (ARSession.state != ARSessionState.SessionTracking) { posed = false; return; }
            if (posed) return;
            posed = true;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.LookRotation(DeviceTable.Center, Vector3.up);
        }
    }

    public class ARPlane : MonoBehaviour
    {
        public TrackableId trackableId { get; internal set; }
        public PlaneAlignment alignment { get; internal set; }
        /// <summary>Width and depth of the plane's rectangle in its local x and z.</summary>
        internal Vector2 size;
    }

    public struct TrackableCollection<TTrackable> : IEnumerable<TTrackable> where TTrackable : MonoBehaviour
    {
        private readonly List<TTrackable> items;
        internal TrackableCollection(IEnumerable<TTrackable> trackables) { items = trackables.Where(t => t != null).ToList(); }
        public int count => items?.Count ?? 0;
        public IEnumerator<TTrackable> GetEnumerator() => (items ?? new List<TTrackable>()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>On the XR Origin. While the session tracks and horizontal detection is requested, finds the table.</summary>
    public class ARPlaneManager : MonoBehaviour
    {
        private readonly Dictionary<TrackableId, ARPlane> planes = new Dictionary<TrackableId, ARPlane>();
        private int trackingFrames;

        public PlaneDetectionMode requestedDetectionMode { get; set; } = PlaneDetectionMode.Horizontal | PlaneDetectionMode.Vertical;
        public TrackableCollection<ARPlane> trackables => new TrackableCollection<ARPlane>(planes.Values);

        public ARPlane GetPlane(TrackableId trackableId) => planes.TryGetValue(trackableId, out ARPlane plane) && plane != null ? plane : null;

        public void SetTrackablesActive(bool active)
        {
            foreach (ARPlane plane in trackables) plane.gameObject.SetActive(active);
        }

        protected virtual void Update()
        {
            if (ARSession.state != ARSessionState.SessionTracking) return;
            trackingFrames++;
            if (trackingFrames < DeviceTable.AppearsAfterFrames || GetPlane(DeviceTable.Id) != null) return;
            if ((requestedDetectionMode & PlaneDetectionMode.Horizontal) == 0) return;

            XROrigin origin = GetComponent<XROrigin>();
            var go = new GameObject("ARPlane " + DeviceTable.Id);
            go.transform.SetParent(origin != null ? origin.TrackablesParent : transform, false);
            go.transform.localPosition = DeviceTable.Center;
            ARPlane plane = go.AddComponent<ARPlane>();
            plane.trackableId = DeviceTable.Id;
            plane.alignment = PlaneAlignment.HorizontalUp;
            plane.size = DeviceTable.Size;
            planes[DeviceTable.Id] = plane;
        }
    }

    public struct ARRaycastHit
    {
        internal ARRaycastHit(Pose pose, float distance, TrackableId trackableId)
        {
            this.pose = pose; this.distance = distance; this.trackableId = trackableId;
        }
        public Pose pose { get; }
        /// <summary>From the camera to the hit, in metres.</summary>
        public float distance { get; }
        public TrackableId trackableId { get; }
    }

    /// <summary>On the XR Origin. Casts the screen ray of the origin's camera at the tracked planes.</summary>
    public class ARRaycastManager : MonoBehaviour
    {
        /// <summary>Hits are nearest first; inside the plane's rectangle counts as within its polygon and bounds.</summary>
        public bool Raycast(Vector2 screenPoint, List<ARRaycastHit> hitResults, TrackableType trackableTypes = TrackableType.AllTypes)
        {
            hitResults.Clear();
            XROrigin origin = GetComponent<XROrigin>();
            ARPlaneManager planeManager = GetComponent<ARPlaneManager>();
            Camera camera = origin != null ? origin.Camera : null;
            if (camera == null || planeManager == null) return false;
            Ray ray = camera.ScreenPointToRay(screenPoint);
            foreach (ARPlane plane in planeManager.trackables)
            {
                Transform t = plane.transform;
                if (!new Plane(t.up, t.position).Raycast(ray, out float enter)) continue;
                Vector3 point = ray.GetPoint(enter);
                Vector3 local = Quaternion.Inverse(t.rotation) * (point - t.position);
                bool inside = Mathf.Abs(local.x) <= plane.size.x * 0.5f && Mathf.Abs(local.z) <= plane.size.y * 0.5f;
                TrackableType wanted = inside ? TrackableType.PlaneWithinPolygon | TrackableType.PlaneWithinBounds | TrackableType.PlaneWithinInfinity
                                              : TrackableType.PlaneWithinInfinity;
                if ((trackableTypes & wanted) == 0) continue;
                hitResults.Add(new ARRaycastHit(new Pose(point, t.rotation), Vector3.Distance(camera.transform.position, point), plane.trackableId));
            }
            hitResults.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hitResults.Count > 0;
        }
    }
}
