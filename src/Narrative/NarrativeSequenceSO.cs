using UnityEngine;

namespace LucillesJourney.Narrative
{
    /// <summary>
    /// A story beat: the lines the narrative panel shows in order.
    /// </summary>
    [CreateAssetMenu(fileName = "NarrativeSequence", menuName = "Lucille's Journey/Narrative Sequence")]
    public class NarrativeSequenceSO : ScriptableObject
    {
        [Tooltip("Editor-only identifier, not shown to the player.")]
        public string sequenceName = "";

        /// <summary>
        /// Shown in array order. An empty array makes Play complete at once without opening the
        /// panel.
        /// </summary>
        public DialogueLine[] lines = new DialogueLine[0];
    }
}
