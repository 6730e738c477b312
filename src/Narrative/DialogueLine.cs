/*
 * Holds one serializable line of dialogue: an optional speaker name and its text, both empty by
 * default.
 */
using System;
using UnityEngine;

namespace LucillesJourney.Narrative
{
    [Serializable]
    public class DialogueLine
    {
        [Tooltip("Who is 'speaking', e.g. Lucille, Narrator. Leave blank for pure narration.")]
        public string speakerName = "";

        [TextArea(2, 6)]
        public string text = "";
    }
}
