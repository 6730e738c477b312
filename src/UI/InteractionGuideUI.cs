/*
 * Shows, hides or toggles a guide panel by setting its active state, with the close button hiding
 * it. Awake and Wire each hook up the close button and start the panel hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.UI
{
    /// <summary>
    /// Small modal panel that explains how to move and interact.
    /// </summary>
    public class InteractionGuideUI : MonoBehaviour
    {
        [SerializeField] private GameObject panelRoot;
        [SerializeField] private Button closeButton;

        private void Awake()
        {
            WireListeners();
            Hide();
        }

        /// <summary>Assigns UI references, for scenes built without them.</summary>
        public void Wire(GameObject root, Button close)
        {
            panelRoot = root;
            closeButton = close;
            WireListeners();
            Hide();
        }

        private void WireListeners()
        {
            // A later Wire call adds Hide a second time, which does no harm because Hide only
            // deactivates.
            if (closeButton != null) closeButton.onClick.AddListener(Hide);
        }

        public void Show()
        {
            if (panelRoot != null) panelRoot.SetActive(true);
        }

        public void Hide()
        {
            if (panelRoot != null) panelRoot.SetActive(false);
        }

        public void Toggle()
        {
            if (panelRoot == null) return;
            // activeSelf reads the panel's own flag and ignores its parents.
            panelRoot.SetActive(!panelRoot.activeSelf);
        }
    }
}
