/*
 * Holds one serializable answer for a decision point: the narrative played after it is picked, and
 * the id and label that ChoiceInteractable passes to GameManager.SetFinalChoice.
 */
using System;
using UnityEngine;
using LucillesJourney.Narrative;

namespace LucillesJourney.Interaction
{
    /// <summary>
    /// One answer the player can pick at a ChoiceInteractable.
    /// </summary>
    [Serializable]
    public class ChoiceOption
    {
        [Tooltip("Played after the player picks this option, describing the consequence.")]
        public NarrativeSequenceSO consequence;

        [Tooltip("Stable id saved to the player's progress file, e.g. 'school_fees'.")]
        public string id = "";

        [Tooltip("Shown on the choice button, e.g. 'Pay the school fees'.")]
        public string label = "";
    }
}
