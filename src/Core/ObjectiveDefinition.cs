using System;

namespace LucillesJourney.Core
{
    /// <summary>
    /// One objective entry on a ChapterDataSO. Only objectiveId and isOptional affect chapter
    /// completion in ChapterManager.
    /// </summary>
    [Serializable]
    public class ObjectiveDefinition
    {
        [UnityEngine.TooltipAttribute("Must match the interactionId on the Interactable/NarrativeInteractable that completes this objective.")]
        public string objectiveId = "";
        [UnityEngine.TooltipAttribute("Shown to the player in the HUD objective list, e.g. 'Water the garden'.")]
        public string description = "";
        [UnityEngine.TooltipAttribute("If true this objective also counts as a discoverable memory fragment.")]
        public bool isMemoryFragment;

        [UnityEngine.TooltipAttribute("Optional objectives (memories, keepsakes) never block chapter progression.")]
        public bool isOptional;
    }
}
