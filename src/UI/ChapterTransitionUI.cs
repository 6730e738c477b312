using System;
using System.Collections;
using LucillesJourney.Gamification.UI;
using UnityEngine;

namespace LucillesJourney.UI
{
    /// <summary>
    /// Full-screen fade overlay: fades in from opaque on start and fades out on request.
    /// </summary>
    public class ChapterTransitionUI : MonoBehaviour
    {
        [SerializeField] private CanvasGroup fadeGroup;
        [SerializeField] private float fadeDuration = 0.6f;

        private void Awake()
        {
            if (fadeGroup != null)
            {
                // Starts opaque, so the first frame is covered until Start fades it in.
                fadeGroup.alpha = 1f;
                // The overlay never blocks input, even while opaque.
                fadeGroup.blocksRaycasts = false;
                fadeGroup.interactable = false;
            }
        }

        /// <summary>Editor wiring hook.</summary>
        public void Wire(CanvasGroup group)
        {
            fadeGroup = group;
            if (fadeGroup != null)
            {
                fadeGroup.alpha = 1f;
                fadeGroup.blocksRaycasts = false;
                fadeGroup.interactable = false;
            }
        }

        private void Start()
        {
            StartCoroutine(Fade(1f, 0f, null));
        }

        /// <summary>Fades to opaque, then invokes <paramref name="onComplete"/>.
        /// Runs on unscaled time so it works while gameplay is paused.</summary>
        public void FadeOut(Action onComplete)
        {
            // The sound plays even when there is no fade group.
            UISound.Play("sfx_transition", 0.8f);
            StartCoroutine(Fade(0f, 1f, onComplete));
        }

        private IEnumerator Fade(float from, float to, Action onComplete)
        {
            // With no fade group the callback still runs at once, so callers always continue.
            if (fadeGroup == null) { onComplete?.Invoke(); yield break; }
            for (float t = 0f; t < fadeDuration;)
            {
                // Unscaled time lets the fade run while gameplay is paused.
                t += Time.unscaledDeltaTime;
                fadeGroup.alpha = Mathf.Lerp(from, to, Mathf.Clamp01(t / fadeDuration));
                yield return null;
            }
            // Sets the exact end value, since the last step may stop short of it.
            fadeGroup.alpha = to;
            onComplete?.Invoke();
        }
    }
}
