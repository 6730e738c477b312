// Stand-in for Unity's Input System XR support (UnityEngine.InputSystem.XR): TrackedPoseDriver.
namespace UnityEngine.InputSystem.XR
{
    /// <summary>
    /// Holds the pose actions of an AR camera. The stand-in has no XR head-mounted device, so the
    /// "&lt;XRHMD&gt;" bindings match no control and the camera's pose is left to the AR stand-in.
    /// </summary>
    public class TrackedPoseDriver : MonoBehaviour
    {
        public InputActionProperty positionInput { get; set; }
        public InputActionProperty rotationInput { get; set; }
    }
}
