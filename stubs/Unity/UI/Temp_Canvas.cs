// TEMPORARY (to be replaced by the UI helper)
namespace UnityEngine
{
    public sealed class Canvas : Behaviour { public RenderMode renderMode { get; set; } public float scaleFactor { get; set; } = 1f; }
}
namespace UnityEngine.Events
{
    public abstract class UnityEventBase { internal UnityEventBase CloneWithoutRuntimeListeners() => (UnityEventBase)System.Activator.CreateInstance(GetType()); }
}
