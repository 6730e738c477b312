/*
 * Per-chapter asset that ChapterManager reads at scene start: the chapter id, title, intro and
 * outro narratives, a fallback objective list and the scene to load next. ChapterManager uses
 * these objectives only when JourneyCatalog lists no required objectives for the chapter.
 */
using LucillesJourney.Narrative;
using UnityEngine;

namespace LucillesJourney.Core
{
    [CreateAssetMenu(fileName = "ChapterData", menuName = "Lucille's Journey/Chapter Data")]
    public class ChapterDataSO : ScriptableObject
    {
        [Header("Identity")]
        public ChapterId chapterId;
        public string displayName = "Chapter";

        [Tooltip("Exact scene name (without .unity) to load for this chapter.")]
        public string sceneName = "";

        [Header("Narrative")]
        [Tooltip("Played automatically when the chapter scene loads.")]
        public NarrativeSequenceSO introNarrative;

        [Tooltip("Played once every objective below is complete, before moving to the next chapter.")]
        public NarrativeSequenceSO outroNarrative;

        [Header("Objectives")]
        [Tooltip("Required objectives must be completed before the chapter advances; optional ones (isOptional) never block it. JourneyCatalog is authoritative at runtime; this list mirrors it for reference.")]
        public ObjectiveDefinition[] objectives = System.Array.Empty<ObjectiveDefinition>();

        [Header("Progression")]
        [Tooltip("True only for the final chapter (Second Chance), which ends the game instead of loading a next scene.")]
        public bool isFinalChapter;

        [Tooltip("Scene to load once this chapter's outro finishes. Ignored if isFinalChapter is true.")]
        public string nextSceneName = "";
    }
}
