using LucillesJourney.Core;
using UnityEngine;

namespace LucillesJourney.World
{
    /// <summary>
    /// Shows or hides its renderers based on an environment-state flag, and re-checks
    /// whenever a flag changes at runtime.
    /// </summary>
    public class EnvironmentStateGate : MonoBehaviour
    {
        [SerializeField] private string stateKey = "";
        [Tooltip("True: visible while the flag is set. False: visible while the flag is NOT set.")]
        [SerializeField] private bool visibleWhenSet = true;

        public string StateKey => stateKey;
        public bool VisibleWhenSet => visibleWhenSet;

        public void Configure(string key, bool whenSet)
        {
            stateKey = key;
            visibleWhenSet = whenSet;
        }

        /// <summary>
        /// Accepts the "flag" / "!flag" spelling: a leading '!' means visible while
        /// the flag is NOT set.
        /// </summary>
        public void Configure(string showWhen)
        {
            // "!key" shows while the flag is not set; any other string shows while it is set.
            bool negate = showWhen.StartsWith("!");
            Configure(negate ? showWhen.Substring(1) : showWhen, !negate);
        }

        private void OnEnable()
        {
            JourneyEvents.EnvironmentStateChanged += HandleChanged;
            JourneyEvents.ProgressChanged += Refresh;
            // Flag changes made while disabled were not heard, so re-check on enable.
            Refresh();
        }

        private void OnDisable()
        {
            JourneyEvents.EnvironmentStateChanged -= HandleChanged;
            JourneyEvents.ProgressChanged -= Refresh;
        }

        private void HandleChanged(string key, bool value)
        {
            // Any flag change re-evaluates every gate.
            Refresh();
        }

        private void Refresh()
        {
            // With an empty key the gate never touches its renderers.
            if (string.IsNullOrEmpty(stateKey)) return;

            // Shown exactly when the flag's state matches visibleWhenSet.
            bool shouldShow = GameManager.Instance.IsEnvironmentState(stateKey) == visibleWhenSet;

            // Inactive children are included so they already have the right state once activated.
            foreach (Renderer r in GetComponentsInChildren<Renderer>(includeInactive: true))
                r.enabled = shouldShow;
        }

        /// <summary>
        /// A second check picks up state set by other objects' Awake or OnEnable after this one's
        /// OnEnable ran.
        /// </summary>
        private void Start()
        {
            Refresh();
        }

        public bool IsShowing
        {
            get
            {
                Renderer r = GetComponentInChildren<Renderer>(true);
                return r != null && r.enabled;
            }
        }
    }
}
