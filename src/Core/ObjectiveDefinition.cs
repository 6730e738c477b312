/*
 * Inspector-editable record for one objective in ChapterDataSO. ChapterManager falls back to these
 * records when JourneyCatalog has none, counting only entries whose isOptional is false.
 */
using System;
using UnityEngine;

namespace LucillesJourney.Core
{
    [Serializable]
    public class ObjectiveDefinition
    {
        [Tooltip("Must match the interactionId on the Interactable/NarrativeInteractable that completes this objective.")]
        public string objectiveId = "";
        [Tooltip("Shown to the player in the HUD objective list, e.g. 'Water the garden'.")]
        public string description = "";
        [Tooltip("If true this objective also counts as a discoverable memory fragment.")]
        public bool isMemoryFragment;

        [Tooltip("Optional objectives (memories, keepsakes) never block chapter progression.")]
        public bool isOptional;
    }
}
