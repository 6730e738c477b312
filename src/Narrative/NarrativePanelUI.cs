using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using LucillesJourney.Core;
using LucillesJourney.Gamification.UI;
using LucillesJourney.Interaction;
using LucillesJourney.Player;

namespace LucillesJourney.Narrative
{
    /// <summary>
    /// Shows a narrative sequence one line at a time. While it is showing,
    /// player movement and world interaction are switched off; closing the
    /// last line hides the panel and runs the completion callback.
    /// </summary>
    public class NarrativePanelUI : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TMP_Text speakerLabel;
        [SerializeField] private TMP_Text bodyLabel;
        [SerializeField] private Button continueButton;
        [SerializeField] private TMP_Text continueButtonLabel;

        private DialogueLine[] lines = Array.Empty<DialogueLine>();
        private int lineIndex;
        private Action onComplete;
        private InputAction advanceAction;
        /// <summary>
        /// Space, Enter and gamepad South also interact and submit the selected button, so one
        /// press may reach Advance twice in a frame; only the first use in a frame counts.
        /// </summary>
        private int lastUsedFrame = -1;

        /// <summary>
        /// Set by each Awake, so callers reach the most recently woken panel.
        /// </summary>
        public static NarrativePanelUI Instance { get; private set; }

        public bool IsShowing { get; private set; }

        private void Awake()
        {
            Instance = this;
            if (canvasGroup == null) canvasGroup = GetComponent<CanvasGroup>();

            advanceAction = new InputAction("AdvanceDialogue", InputActionType.Button);
            advanceAction.AddBinding("<Keyboard>/space");
            advanceAction.AddBinding("<Keyboard>/enter");
            advanceAction.AddBinding("<Gamepad>/buttonSouth");

            // Button clicks go through Advance and share its once-per-frame guard.
            if (continueButton != null) continueButton.onClick.AddListener(Advance);

            // Starts hidden without touching player or detector input, unlike Hide.
            HideImmediate();
        }

        /// <summary>
        /// Hooks up the panel's parts from code instead of the inspector.
        /// </summary>
        public void Wire(CanvasGroup group, TMP_Text speaker, TMP_Text body,
            Button continueBtn, TMP_Text continueLabel)
        {
            canvasGroup = group;
            speakerLabel = speaker;
            bodyLabel = body;
            continueButton = continueBtn;
            continueButtonLabel = continueLabel;

            if (continueButton != null) continueButton.onClick.AddListener(Advance);

            HideImmediate();
        }

        private void OnEnable()
        {
            advanceAction?.Enable();
            if (advanceAction != null) advanceAction.performed += OnAdvancePerformed;
        }

        private void OnDisable()
        {
            if (advanceAction != null) advanceAction.performed -= OnAdvancePerformed;
            advanceAction?.Disable();
        }

        private void OnDestroy()
        {
            advanceAction?.Dispose();
        }

        private void OnAdvancePerformed(InputAction.CallbackContext _)
        {
            // Keys count only while the panel is showing and the game is not paused.
            if (IsShowing && !GameManager.Instance.IsPaused) Advance();
        }

        /// <summary>
        /// Plays the sequence; an empty or missing sequence completes at once.
        /// </summary>
        public void Play(NarrativeSequenceSO sequence, Action onCompleteCallback = null)
        {
            // Stored before the empty check so an empty or missing sequence can complete through
            // the same callback.
            onComplete = onCompleteCallback;

            if (sequence == null || sequence.lines == null || sequence.lines.Length == 0)
            {
                // Runs synchronously inside Play; the panel never appears and world input is
                // untouched.
                onComplete?.Invoke();
                onComplete = null;
                return;
            }

            lines = sequence.lines;
            lineIndex = 0;
            Show();
            DisplayCurrentLine();
        }

        private void Show()
        {
            IsShowing = true;
            lastUsedFrame = Time.frameCount;
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
            SetWorldInputEnabled(false);
        }

        private void Advance()
        {
            if (lastUsedFrame == Time.frameCount) return;
            lastUsedFrame = Time.frameCount;
            UISound.Play("ui_advance", 0.7f, false);
            // With three lines, presses move the index 0→1→2, and the third press reaches 3, which
            // ends the sequence.
            lineIndex++;

            if (lineIndex >= lines.Length)
            {
                Hide();
                // The field is cleared before invoking, so a callback that starts another Play
                // keeps its new callback.
                Action callback = onComplete;
                onComplete = null;
                callback?.Invoke();
                return;
            }

            DisplayCurrentLine();
        }

        private void DisplayCurrentLine()
        {
            DialogueLine line = lines[lineIndex];
            bool hasSpeaker = !string.IsNullOrWhiteSpace(line.speakerName);

            if (speakerLabel != null)
            {
                // A blank or whitespace speaker hides the name label entirely.
                speakerLabel.gameObject.SetActive(hasSpeaker);
                speakerLabel.text = line.speakerName;
            }

            if (bodyLabel != null) bodyLabel.text = line.text;

            if (continueButtonLabel != null)
            {
                // The last line reads "Close" to signal that the next press ends the sequence.
                continueButtonLabel.text = lineIndex == lines.Length - 1 ? "Close" : "Continue";
            }
        }

        private void Hide()
        {
            IsShowing = false;
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            SetWorldInputEnabled(true);
        }

        private void HideImmediate()
        {
            IsShowing = false;
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 0f;
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }
        }

        private void SetWorldInputEnabled(bool enabled)
        {
            // Looks up the first player and detector in the scene on every call; only those two
            // are toggled.
            PlayerController2D player = FindFirstObjectByType<PlayerController2D>();
            if (player != null) player.SetMovementEnabled(enabled);

            InteractionDetector detector = FindFirstObjectByType<InteractionDetector>();
            if (detector != null) detector.SetInteractionEnabled(enabled);
        }
    }
}
