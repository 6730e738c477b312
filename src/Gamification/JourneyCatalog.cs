/*
 * Builds the game's fixed chapter, objective, memory, keepsake and choice content once, in static
 * field initializers, and serves it through lookup and per-chapter query methods. BuildObjectives
 * creates required and optional objectives with the Req and Opt helpers and attaches three step
 * objectives under the packing objective. It then copies narration lines and sequence names from
 * BuildMemories and BuildKeepsakes onto the matching optional entries. The id dictionaries are
 * built from the public lists, so those lists must be initialized first, which the textual order
 * of the field declarations ensures. Per-chapter queries filter the lists lazily and leave step
 * objectives out.
 */
using System.Collections.Generic;
using System.Linq;
using LucillesJourney.Core;

namespace LucillesJourney.Gamification
{
    /// <summary>
    /// Hardcoded journey content: six chapters and the objectives that belong to each,
    /// plus memories, keepsakes and the final spending choices. Kept in code.
    /// </summary>
    public static class JourneyCatalog
    {
        /// <summary>
        /// ThumbnailKey comes from the enum's integer value plus one, so an id whose value is 0
        /// gets "chapter_1".
        /// </summary>
        static ChapterInfo Chapter(ChapterId id, string title, string shortTitle, string scene, string description) =>
            new ChapterInfo
            {
                Id = id, Title = title, ShortTitle = shortTitle, SceneName = scene,
                Description = description, ThumbnailKey = "chapter_" + ((int)id + 1)
            };

        /// <summary>
        /// Array position is the index GetChapter(int) uses, and entries are listed so that index i
        /// holds the chapter titled i + 1.
        /// </summary>
        public static readonly IReadOnlyList<ChapterInfo> Chapters = new[]
        {
            Chapter(ChapterId.OrdinaryLife, "Chapter 1: Ordinary Life", "Ordinary Life",
                "Chapter1_OrdinaryLife", "Everyday routines: tending the garden and preparing breakfast."),
            Chapter(ChapterId.TheMarket, "Chapter 2: The Market", "The Market",
                "Chapter2_TheMarket", "Ordinary errands, interrupted by a growing sense of danger."),
            Chapter(ChapterId.BombingAndHiding, "Chapter 3: Bombing and Hiding", "Bombing and Hiding",
                "Chapter3_BombingAndHiding", "Seeking shelter for the children amid danger."),
            Chapter(ChapterId.Displacement, "Chapter 4: Displacement", "Displacement",
                "Chapter4_Displacement", "Leaving home, and deciding what can be carried."),
            Chapter(ChapterId.Survival, "Chapter 5: Survival", "Survival",
                "Chapter5_Survival", "Temporary shelter, and the daily search for food and water."),
            Chapter(ChapterId.SecondChance, "Chapter 6: A Second Chance", "A Second Chance",
                "Chapter6_SecondChance", "A new start, and a decision about school fees, electricity and water, and groceries.")
        };

        /// <summary>
        /// Both helpers wrap one line with a fixed speaker string; they supply the narration for
        /// steps, memories and keepsakes.
        /// </summary>
        static NarrationLine N(string text) => new NarrationLine("Narrator", text);
        static NarrationLine L(string text) => new NarrationLine("Lucille", text);

        /// <summary>
        /// Trailing arguments become RequiresIds. With none given, params already passes an empty
        /// array, so the ?? only covers an explicit null array. Because kind sits before the params
        /// list, any caller that lists requirements must also pass kind, as ch4_depart and
        /// ch6_decision do.
        /// </summary>
        static ObjectiveInfo Req(string id, ChapterId ch, string title, string hint, string prompt, string seq,
            ObjectiveKind kind = ObjectiveKind.Interaction, params string[] requires) => new ObjectiveInfo
            {
                Id = id, Chapter = ch, Title = title, Hint = hint, Prompt = prompt, SequenceName = seq,
                Kind = kind, Optional = false, RequiresIds = requires ?? System.Array.Empty<string>()
            };

        /// <summary>
        /// SequenceName and Lines are left unset here; BuildObjectives fills them from the memory
        /// and keepsake lists, which hold one entry for every optional objective in the list below.
        /// </summary>
        static ObjectiveInfo Opt(string id, ChapterId ch, string title, string hint, string prompt, ObjectiveKind kind) =>
            new ObjectiveInfo { Id = id, Chapter = ch, Title = title, Hint = hint, Prompt = prompt, Kind = kind, Optional = true };

        /// <summary>
        /// Steps get an empty Hint, Kind Step and a ParentId. Because ObjectivesFor drops the Step
        /// kind, they never count toward chapter totals and are reached only through StepsOf or the
        /// parent's StepIds.
        /// </summary>
        static ObjectiveInfo Step(string id, string parent, ChapterId ch, string title, string prompt, string seq,
            params NarrationLine[] lines) => new ObjectiveInfo
            {
                Id = id, ParentId = parent, Chapter = ch, Title = title, Hint = "", Prompt = prompt,
                SequenceName = seq, Kind = ObjectiveKind.Step, Optional = false, Lines = lines
            };

        static List<ObjectiveInfo> BuildObjectives()
        {
            // ch4_pack and ch6_decision pass null as the sequence name, so they have none of their
            // own. The pack objective is made of the steps attached below, and the decision lists
            // ch6_settle and ch6_work as its requirements.
            var list = new List<ObjectiveInfo>
            {
                // === Chapter 1: Ordinary Life ===
                Req("ch1_garden", ChapterId.OrdinaryLife, "Water the garden",
                    "Find the planter in the garden.", "Water Garden", "Ch1_Garden"),
                Req("ch1_breakfast", ChapterId.OrdinaryLife, "Share breakfast with the children",
                    "Breakfast is waiting at the table.", "Share Breakfast", "Ch1_Breakfast"),

                Opt("ch1_photo", ChapterId.OrdinaryLife, "Look at the family photograph",
                    "Something is kept on the wall.", "Look at Photograph", ObjectiveKind.Memory),
                Opt("ch1_shelf", ChapterId.OrdinaryLife, "Look over the kitchen shelf",
                    "Everyday things are kept on the shelf.", "Look at Shelf", ObjectiveKind.Memory),
                Opt("ch1_ks_wateringcan", ChapterId.OrdinaryLife, "Pick up the watering can",
                    "Kept by the door.", "Examine Watering Can", ObjectiveKind.Keepsake),

                // === Chapter 2: The Market ===
                Req("ch2_stall", ChapterId.TheMarket, "Buy vegetables from the market stall",
                    "Visit the vegetable stall.", "Buy Vegetables", "Ch2_Stall"),
                Req("ch2_greet", ChapterId.TheMarket, "Greet a familiar face",
                    "A neighbour is nearby.", "Greet Neighbour", "Ch2_Greet"),

                Opt("ch2_rumor", ChapterId.TheMarket, "Overhear worried talk among neighbours",
                    "Voices are lowered near the grain stall.", "Listen Closely", ObjectiveKind.Memory),
                Opt("ch2_bread", ChapterId.TheMarket, "Stop at the bread stall",
                    "Something warm is baking.", "Look at Bread", ObjectiveKind.Memory),
                Opt("ch2_ks_basket", ChapterId.TheMarket, "Look at the market basket",
                    "Left near the entrance.", "Examine Basket", ObjectiveKind.Keepsake),

                // === Chapter 3: Bombing and Hiding ===
                Req("ch3_alarm", ChapterId.BombingAndHiding, "React to the first explosion",
                    "Take cover.", "Take Cover", "Ch3_Alarm"),
                Req("ch3_shelter", ChapterId.BombingAndHiding, "Find shelter for the children",
                    "Somewhere safer must be close.", "Find Shelter", "Ch3_Shelter"),

                Opt("ch3_wait", ChapterId.BombingAndHiding, "Wait out the attack in hiding",
                    "Stay still, stay quiet.", "Wait It Out", ObjectiveKind.Memory),
                Opt("ch3_counting", ChapterId.BombingAndHiding, "Steady the children's breathing",
                    "Stay close to them.", "Stay Close", ObjectiveKind.Memory),
                Opt("ch3_ks_blanket", ChapterId.BombingAndHiding, "Look at the folded blanket",
                    "Within reach of the shelter.", "Examine Blanket", ObjectiveKind.Keepsake),

                // === Chapter 4: Displacement ===
                Req("ch4_pack", ChapterId.Displacement, "Pack only what can be carried",
                    "Gather what matters most.", "Pack Bag", null),
                Req("ch4_depart", ChapterId.Displacement, "Begin the journey away from danger",
                    "Once the bag is packed, head out.", "Head Out", "Ch4_Depart", ObjectiveKind.Interaction, "ch4_pack"),

                Opt("ch4_farewell", ChapterId.Displacement, "Say goodbye to home",
                    "One last look before leaving.", "Say Goodbye", ObjectiveKind.Memory),
                Opt("ch4_shelf", ChapterId.Displacement, "Look at the empty shelf",
                    "A mark is left on the wall.", "Look at Shelf", ObjectiveKind.Memory),
                Opt("ch4_ks_clothbag", ChapterId.Displacement, "Look at the small cloth bag",
                    "Left behind a chair.", "Examine Cloth Bag", ObjectiveKind.Keepsake),

                // === Chapter 5: Survival ===
                Req("ch5_water", ChapterId.Survival, "Find clean water",
                    "Water is far, but not impossible.", "Find Water", "Ch5_Water"),
                Req("ch5_shelter", ChapterId.Survival, "Build a temporary shelter for the night",
                    "Find a place to rest.", "Build Shelter", "Ch5_Shelter"),

                Opt("ch5_share", ChapterId.Survival, "Share what little food remains",
                    "Another family is nearby.", "Share Food", ObjectiveKind.Memory),
                Opt("ch5_neighbours", ChapterId.Survival, "Look around the camp",
                    "People are gathered nearby.", "Look Around", ObjectiveKind.Memory),
                Opt("ch5_ks_jug", ChapterId.Survival, "Look at the water jug",
                    "Set down by the stream.", "Examine Jug", ObjectiveKind.Keepsake),

                // === Chapter 6: A Second Chance ===
                Req("ch6_settle", ChapterId.SecondChance, "Settle into the new, unfamiliar room",
                    "Take a moment to settle.", "Settle In", "Ch6_Settle"),
                Req("ch6_work", ChapterId.SecondChance, "Find work to support the family",
                    "Look for work nearby.", "Find Work", "Ch6_Work"),
                Req("ch6_decision", ChapterId.SecondChance, "Decide how to spend what little money remains",
                    "Once settled and working, the decision waits.", "Decide", null, ObjectiveKind.Decision, "ch6_settle", "ch6_work"),

                Opt("ch6_lock", ChapterId.SecondChance, "Try the lock on the door",
                    "The door has a lock.", "Try Lock", ObjectiveKind.Memory),
                Opt("ch6_window", ChapterId.SecondChance, "Look at the desk by the window",
                    "A small desk sits by the window.", "Look at Desk", ObjectiveKind.Memory),
                Opt("ch6_ks_key", ChapterId.SecondChance, "Look at the room key",
                    "Placed on the table.", "Examine Key", ObjectiveKind.Keepsake)
            };

            // Packing-the-bag is composed of three member interactions.
            var pack = list.First(o => o.Id == "ch4_pack");
            // These ids must match the Step entries added next. StepIds on the parent and ParentId
            // on each step are two separate links, so adding or renaming a step means changing
            // both.
            pack.StepIds = new[] { "ch4_pack_documents", "ch4_pack_food", "ch4_pack_photo" };

            // Steps are appended after every chapter's entries, so Objectives ends with them and
            // StepsOf returns them in documents, food, photograph order.
            list.Add(Step("ch4_pack_documents", "ch4_pack", ChapterId.Displacement, "Pack the documents",
                "Pack Documents", "Ch4_Pack_Documents",
                N("Papers that prove who they are, folded flat and placed at the bottom of the bag."),
                L("These come first.")));
            list.Add(Step("ch4_pack_food", "ch4_pack", ChapterId.Displacement, "Pack some food",
                "Pack Food", "Ch4_Pack_Food",
                N("A little bread and a tin, wrapped in cloth. It will have to last."),
                L("Only what we can carry.")));
            list.Add(Step("ch4_pack_photo", "ch4_pack", ChapterId.Displacement, "Pack the photograph",
                "Pack Photograph", "Ch4_Pack_Photo",
                N("The photograph from the shelf, slid carefully between two pages so it won't crease."),
                L("There is room for this.")));

            // Give every memory and keepsake its playable content (lines + sequence name).
            foreach (var m in BuildMemories())
            {
                // First throws InvalidOperationException when no objective has this id, so every
                // memory needs a matching Opt entry. BuildMemories runs again here, so these
                // MemoryInfo objects are separate from the ones in Memories.
                var o = list.First(x => x.Id == m.Id);
                o.Lines = m.Lines;
                // The five ids known to LegacySequenceName keep their fixed name, e.g. "ch1_photo"
                // gives "Ch1_Photo", while any other memory gets a prefix, e.g. "ch1_shelf" gives
                // "Mem_ch1_shelf".
                o.SequenceName = LegacySequenceName(m.Id) ?? ("Mem_" + m.Id);
            }
            foreach (var k in BuildKeepsakes())
            {
                var o = list.First(x => x.Id == k.Id);
                // A keepsake has no scripted lines, so its Description becomes its single narrator
                // line, and its sequence name is the prefixed id, e.g. "Ks_ch1_ks_wateringcan".
                o.Lines = new[] { N(k.Description) };
                o.SequenceName = "Ks_" + k.Id;
            }
            return list;
        }

        /// <summary>
        /// Five memory ids map to names in the same "ChN_" style as the required sequences. A null
        /// result for any other id makes the caller fall back to the "Mem_" prefix.
        /// </summary>
        static string LegacySequenceName(string id) => id switch
        {
            "ch1_photo"  => "Ch1_Photo",
            "ch2_rumor"  => "Ch2_Rumor",
            "ch3_wait"   => "Ch3_Wait",
            "ch4_farewell" => "Ch4_Farewell",
            "ch5_share"  => "Ch5_Share",
            _ => null
        };

        /// <summary>
        /// BuildObjectives only calls builder methods, never the Memories or Keepsakes fields
        /// declared further down. That matters because those fields are still unset when this
        /// initializer runs.
        /// </summary>
        public static readonly IReadOnlyList<ObjectiveInfo> Objectives = BuildObjectives();

        /// <summary>
        /// This must stay below Objectives, because static initializers run in textual order and
        /// ToDictionary on a null list would throw. It also throws on a duplicate id, and that
        /// check includes the step ids.
        /// </summary>
        static readonly Dictionary<string, ObjectiveInfo> ObjectiveById =
            Objectives.ToDictionary(o => o.Id);

        static MemoryInfo M(string id, ChapterId ch, string title, params NarrationLine[] lines) =>
            new MemoryInfo { Id = id, Chapter = ch, Title = title, Lines = lines };

        /// <summary>
        /// There are twelve entries, two per chapter, one for each Memory-kind optional objective.
        /// The ids must equal the objective ids, or the lookup in BuildObjectives throws.
        /// </summary>
        static List<MemoryInfo> BuildMemories() => new List<MemoryInfo>
        {
            M("ch1_photo", ChapterId.OrdinaryLife, "The Family Photograph",
                N("A photograph, a little creased at the corner. A celebration, long before any of this."),
                L("I keep meaning to find a frame for this one.")),
            M("ch1_shelf", ChapterId.OrdinaryLife, "The Kitchen Shelf",
                N("Cups, a jar of spices, a bowl with a chipped edge. Nothing precious, and all of it used every day."),
                N("Ordinary things are what a home is made from.")),
            M("ch2_rumor", ChapterId.TheMarket, "Talk by the Grain Stall",
                N("Two voices, lowered, near the grain stall - talk of fighting on the road from the north."),
                N("Lucille tells herself it is only talk.")),
            M("ch2_bread", ChapterId.TheMarket, "The Smell of Bread",
                N("Warm bread, stacked at the front of the stall, pulls people in from across the market."),
                N("For a moment the market feels exactly the way it always has.")),
            M("ch3_wait", ChapterId.BombingAndHiding, "Waiting in Hiding",
                N("Minutes stretch into what feels like hours. Nobody speaks."),
                N("Lucille holds on to the only plan that matters: keep them safe, one minute at a time.")),
            M("ch3_counting", ChapterId.BombingAndHiding, "Counting Breaths",
                N("Counting breaths is something to do with the mind when the body can do nothing else."),
                N("Slow in. Slow out. The children's breathing slowly follows.")),
            M("ch4_farewell", ChapterId.Displacement, "A Hand on the Doorframe",
                N("Lucille rests a hand on the doorframe for a moment longer than she means to."),
                L("We'll come back. Somehow, we'll come back.")),
            M("ch4_shelf", ChapterId.Displacement, "The Empty Shelf",
                N("A pale rectangle on the wall where the photograph used to hang."),
                N("A home looks different the moment its things start to leave it.")),
            M("ch5_share", ChapterId.Survival, "Sharing What Remains",
                N("Another family nearby has even less. Lucille splits what remains without being asked."),
                L("We'll manage. You take this.")),
            M("ch5_neighbours", ChapterId.Survival, "Strangers Nearby",
                N("Tents in uneven rows, a small fire, quiet conversations between people who met only days ago."),
                N("Nobody here is where they planned to be, and for now, that is something they share.")),
            M("ch6_lock", ChapterId.SecondChance, "A Lock That Works",
                N("The key turns smoothly. The door closes. For the first time in a long while, the sound is reassuring."),
                N("Safety can be as small as a door that stays shut.")),
            M("ch6_window", ChapterId.SecondChance, "A Place to Do Homework",
                N("A small desk by the window, a lamp, a few school books lined up."),
                N("Whatever else is uncertain, this corner is for learning."))
        };

        /// <summary>
        /// This is a separate call, so it produces new MemoryInfo and line arrays with the same
        /// content as those copied onto the objectives.
        /// </summary>
        public static readonly IReadOnlyList<MemoryInfo> Memories = BuildMemories();

        static KeepsakeInfo K(string id, ChapterId ch, string title, string description, string icon) =>
            new KeepsakeInfo { Id = id, Chapter = ch, Title = title, Description = description, IconKey = icon };

        /// <summary>
        /// There are six entries, one per chapter, each id matching a Keepsake-kind optional
        /// objective.
        /// </summary>
        static List<KeepsakeInfo> BuildKeepsakes() => new List<KeepsakeInfo>
        {
            K("ch1_ks_wateringcan", ChapterId.OrdinaryLife, "Watering Can",
                "A dented watering can kept by the door, used for the garden almost every morning.", "ks_watering_can"),
            K("ch2_ks_basket", ChapterId.TheMarket, "Market Basket",
                "A woven basket carried to the market and home again, week after week.", "ks_basket"),
            K("ch3_ks_blanket", ChapterId.BombingAndHiding, "Folded Blanket",
                "A blanket for the children while they waited. Soft, and a little worn.", "ks_blanket"),
            K("ch4_ks_clothbag", ChapterId.Displacement, "Cloth Bag",
                "A small cloth bag with a drawstring, light enough to carry a long way.", "ks_bag"),
            K("ch5_ks_jug", ChapterId.Survival, "Water Jug",
                "A jug for carrying water from wherever it can be found.", "ks_jug"),
            K("ch6_ks_key", ChapterId.SecondChance, "Room Key",
                "The key to a single room. Small, plain, and theirs for now.", "ks_key")
        };

        public static readonly IReadOnlyList<KeepsakeInfo> Keepsakes = BuildKeepsakes();

        /// <summary>
        /// Declared after Memories and Keepsakes so both lists exist when these initializers run; a
        /// duplicate id would make ToDictionary throw.
        /// </summary>
        static readonly Dictionary<string, MemoryInfo> MemoryById = Memories.ToDictionary(m => m.Id);
        static readonly Dictionary<string, KeepsakeInfo> KeepsakeById = Keepsakes.ToDictionary(k => k.Id);

        /// <summary>
        /// There are three choices, and each one's LeavesLess names the other two, so adding a
        /// choice means updating every existing LeavesLess text.
        /// </summary>
        static List<ChoiceInfo> BuildChoices() => new List<ChoiceInfo>
        {
            new ChoiceInfo { Id = "school_fees", Title = "School fees",
                ArtKey = "choice_school_fees", Covers = "The children's school fees, so they can stay in class.",
                LeavesLess = "Electricity and water, and groceries." },
            new ChoiceInfo { Id = "utilities", Title = "Electricity and water",
                ArtKey = "choice_utilities", Covers = "Light, and running water in the room.",
                LeavesLess = "School fees, and groceries." },
            new ChoiceInfo { Id = "groceries", Title = "Groceries",
                ArtKey = "choice_groceries", Covers = "Food for the week.",
                LeavesLess = "School fees, and electricity and water." }
        };

        public static readonly IReadOnlyList<ChoiceInfo> Choices = BuildChoices();

        /// <summary>
        /// A linear scan of six entries that returns null for an id missing from Chapters.
        /// </summary>
        public static ChapterInfo GetChapter(ChapterId id) => Chapters.FirstOrDefault(c => c.Id == id);
        /// <summary>
        /// The index is the position in Chapters, not the enum value; any index outside 0 to Count
        /// - 1, such as -1 or 6, returns null instead of throwing.
        /// </summary>
        public static ChapterInfo GetChapter(int index) =>
            index >= 0 && index < Chapters.Count ? Chapters[index] : null;
        /// <summary>
        /// Matching uses ordinal, case-sensitive string equality on SceneName, so
        /// "chapter1_ordinarylife" or a null name returns null.
        /// </summary>
        public static ChapterInfo GetChapterBySceneName(string sceneName) =>
            Chapters.FirstOrDefault(c => c.SceneName == sceneName);

        public static bool TryGetObjective(string id, out ObjectiveInfo info)
        {
            // The && short-circuit skips TryGetValue for a null or empty id, so info must be set
            // beforehand. The guard also keeps a null key away from the dictionary, which would
            // throw ArgumentNullException.
            info = null;
            return !string.IsNullOrEmpty(id) && ObjectiveById.TryGetValue(id, out info);
        }

        public static bool TryGetMemory(string id, out MemoryInfo info)
        {
            // Same guard and null result as TryGetObjective; memory ids are the same strings as
            // their optional objective ids.
            info = null;
            return !string.IsNullOrEmpty(id) && MemoryById.TryGetValue(id, out info);
        }

        public static bool TryGetKeepsake(string id, out KeepsakeInfo info)
        {
            // Keepsake ids likewise match their optional objective ids, so one id can be looked up
            // in both places.
            info = null;
            return !string.IsNullOrEmpty(id) && KeepsakeById.TryGetValue(id, out info);
        }

        /// <summary>
        /// Returns null for an unknown or null id, since no choice has a null Id.
        /// </summary>
        public static ChoiceInfo GetChoice(string id) => Choices.FirstOrDefault(c => c.Id == id);

        /// <summary>
        /// Lazy and re-filtered on every enumeration, with steps excluded. For Displacement it
        /// yields five: ch4_pack, ch4_depart, ch4_farewell, ch4_shelf and ch4_ks_clothbag.
        /// </summary>
        public static IEnumerable<ObjectiveInfo> ObjectivesFor(ChapterId chapter) =>
            Objectives.Where(o => o.Chapter == chapter && o.Kind != ObjectiveKind.Step);

        /// <summary>
        /// Yields three objectives for SecondChance (settle, work, decision) and two for each other
        /// chapter.
        /// </summary>
        public static IEnumerable<ObjectiveInfo> RequiredFor(ChapterId chapter) =>
            ObjectivesFor(chapter).Where(o => !o.Optional);

        /// <summary>
        /// Yields three per chapter: two Memory-kind entries and one Keepsake-kind entry.
        /// </summary>
        public static IEnumerable<ObjectiveInfo> OptionalFor(ChapterId chapter) =>
            ObjectivesFor(chapter).Where(o => o.Optional);

        public static IEnumerable<MemoryInfo> MemoriesFor(ChapterId chapter) =>
            Memories.Where(m => m.Chapter == chapter);

        public static IEnumerable<KeepsakeInfo> KeepsakesFor(ChapterId chapter) =>
            Keepsakes.Where(k => k.Chapter == chapter);

        /// <summary>
        /// StepsOf("ch4_pack") yields the three packing steps; any other objective id in the
        /// catalog yields an empty sequence.
        /// </summary>
        public static IEnumerable<ObjectiveInfo> StepsOf(string parentId) =>
            Objectives.Where(o => o.ParentId == parentId);
    }
}
