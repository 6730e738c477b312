// Stand-in for Unity's XR Origin (Unity.XR.CoreUtils.XROrigin): the rig whose camera the AR
// managers use, and the parent of the detected trackables (session space).
using UnityEngine;

namespace Unity.XR.CoreUtils
{
    public class XROrigin : MonoBehaviour
    {
        public enum TrackingOriginMode { NotSpecified, Device }

        private Transform trackablesParent;

        public Camera Camera { get; set; }
        public GameObject CameraFloorOffsetObject { get; set; }
        public TrackingOriginMode RequestedTrackingOriginMode { get; set; }

        /// <summary>"Trackables" under the origin: session space, where the detected planes live.</summary>
        internal Transform TrackablesParent
        {
            get
            {
                if (trackablesParent == null)
                {
                    trackablesParent = new GameObject("Trackables").transform;
                    trackablesParent.SetParent(transform, false);
                }
                return trackablesParent;
            }
        }
    }
}
