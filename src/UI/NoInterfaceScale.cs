using UnityEngine;

namespace LucillesJourney.UI
{
    /// <summary>
    /// Marker component that opts a canvas out of interface scaling.
    /// </summary>
    public class NoInterfaceScale : MonoBehaviour
    {
    }
}
