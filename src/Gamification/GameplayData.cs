using System;
using LucillesJourney.Core;

namespace LucillesJourney.Gamification
{
    /// <summary>One line of narration or dialogue.</summary>
    public readonly struct NarrationLine
    {
        public readonly string Speaker;
        public readonly string Text;
        /// <summary>
        /// default(NarrationLine) leaves both Speaker and Text null.
        /// </summary>
        public NarrationLine(string speaker, string text) { Speaker = speaker; Text = text; }
    }

    /// <summary>One chapter of Lucille's day.</summary>
    public sealed class ChapterInfo
    {
        public ChapterId Id;
        public string Title;
        public string ShortTitle;
        public string Description;
        public string SceneName;
        public string ThumbnailKey;
        /// <summary>
        /// This is the enum's underlying value, so renumbering or reordering ChapterId changes it.
        /// </summary>
        public int Index => (int)Id;
    }

    /// <summary>
    /// One player-facing objective. Objectives are either part of the story
    /// or optional, and may consist of steps.
    /// </summary>
    public sealed class ObjectiveInfo
    {
        public string Id;
        public ChapterId Chapter;
        public string Title;
        public string Hint;        // what to look at (before starting)
        public string Prompt;      // what to notice to finish it
        public bool Optional;
        public ObjectiveKind Kind;
        /// <summary>
        /// Empty by default, so HasSteps is false without steps. Assigning null here would make
        /// HasSteps throw.
        /// </summary>
        public string[] StepIds = Array.Empty<string>();
        public bool HasSteps => StepIds.Length > 0;
        public string[] RequiresIds = Array.Empty<string>();
        public string ParentId;
        public string SequenceName;
        public NarrationLine[] Lines = Array.Empty<NarrationLine>();
    }

    public sealed class MemoryInfo
    {
        public string Id;
        public ChapterId Chapter;
        public string Title;
        /// <summary>
        /// Unlike ObjectiveInfo.Lines, this has no empty default and stays null unless set.
        /// </summary>
        public NarrationLine[] Lines;
        /// <summary>
        /// An Id of "ch1_photo" gives "mem_ch1_photo".
        /// </summary>
        public string ArtKey => "mem_" + Id;
    }

    public sealed class KeepsakeInfo
    {
        public string Id;
        public ChapterId Chapter;
        public string Title;
        public string Description;
        public string IconKey;
    }

    public sealed class ChoiceInfo
    {
        public string Id;
        public string Title;
        public string Covers;
        public string LeavesLess;
        public string ArtKey;
    }
}
