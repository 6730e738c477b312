/*
 * Fills the ending text from the final choice that GameManager holds and wires the menu and quit
 * buttons. When JourneyUI exists, it also clones the quit button into a journey-overview button.
 * It then adds the ending backdrop and a staggered entrance. Start reads the references once, so
 * Wire must run before it to take effect.
 */
using LucillesJourney.Core;
using LucillesJourney.Gamification.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.UI
{
    /// <summary>
    /// Ending scene: shows a summary of Lucille's chosen fate and offers
    /// return-to-menu / quit options.
    /// </summary>
    public class EndingUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text choiceSummaryLabel;
        [SerializeField] private Button mainMenuButton;
        [SerializeField] private Button quitButton;

        public void Wire(TMP_Text summaryLabel, Button mainMenu, Button quit)
        {
            choiceSummaryLabel = summaryLabel;
            mainMenuButton = mainMenu;
            quitButton = quit;
        }

        private void Start()
        {
            if (choiceSummaryLabel != null)
            {
                string label = GameManager.Instance.FinalChoiceLabel;
                // A null or empty label, as when no choice was recorded, falls back to the general
                // sentence.
                choiceSummaryLabel.text = string.IsNullOrEmpty(label)
                    ? "Lucille's journey continues, however she chose to spend what little she had."
                    : "Lucille chose to: " + label;
            }

            if (mainMenuButton != null)
                mainMenuButton.onClick.AddListener(() => GameManager.Instance.ReturnToMainMenu());
            // The clone is made before the quit button is hidden on WebGL, so it copies the quit
            // button's active state from before that point and stays visible there.
            AddJourneyButton();
            if (quitButton != null)
            {
                quitButton.onClick.AddListener(() => GameManager.Instance.QuitGame());
                quitButton.gameObject.SetActive(Application.platform != RuntimePlatform.WebGLPlayer);
            }

            Decorate();
        }

        private void Decorate()
        {
            MenuBackdrop.Create(BackdropKind.Ending);
            MenuEntrance entrance = MenuEntrance.Create();
            // Panels are found by child name and get delays of 0.2, 0.7 and 1.2; Find returns null
            // for a missing child, which is passed on as is.
            entrance.Add(transform.Find("TitlePanel"), 0.2f);
            entrance.Add(transform.Find("MessagePanel"), 0.7f);
            entrance.Add(transform.Find("ButtonColumn"), 1.2f);
        }

        /// <summary>Adds a button that opens the journey overview.</summary>
        private void AddJourneyButton()
        {
            // The quit button is the template for the copy, so without it no journey button is
            // made.
            if (JourneyUI.Instance == null || quitButton == null) return;
            GameObject copy = Instantiate(quitButton.gameObject, quitButton.transform.parent);
            copy.name = "JourneyButton";
            Button button = copy.GetComponent<Button>();
            // Cleared so that the copy only opens the hub.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => JourneyUI.Instance.OpenHub(HubTab.Journey));
            TMP_Text label = copy.GetComponentInChildren<TMP_Text>();
            if (label != null) label.text = "Journey Overview";
            // Taking the quit button's index inserts the copy there and moves quit down one, so
            // the copy sits just above quit.
            copy.transform.SetSiblingIndex(quitButton.transform.GetSiblingIndex());
        }
    }
}
