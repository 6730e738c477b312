/*
 * Builds the hub's collection pages. A shared base draws a chapter filter row, a count line and a
 * grid of tiles, and it swaps to a detail card when a found tile is clicked. Subclasses supply
 * flat Entry records built from the catalog and GameManager, plus wording, art keys and scales.
 * Build must run first. Refresh then rebuilds the grid for the current filter, OpenDetail hides
 * the grid and marks the entry viewed, and CloseDetail restores the grid and refocuses the tile
 * that was opened.
 */
namespace LucillesJourney.Gamification.UI
{
    using System.Collections.Generic;
    using System.Linq;
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using LucillesJourney.Core;

    // =====================================================================
    // Memories and Keepsakes.
    //
    // These pages put the count right at the top and give every tile a
    // clear state: found is a button with its art, missing is a quiet
    // locked tile, and tiles not yet opened wear a NEW badge.
    // =====================================================================
    public abstract class CollectionPage : HubPage
    {
        /// <summary>
        /// Shared art scale. MemoriesPage uses it for tiles and twice it for the detail card.
        /// </summary>
        protected const int S = 3;

        protected abstract string Noun { get; }              // "Memories" / "Keepsakes"
        protected abstract string EntryPrefix { get; }       // "memory" / "keepsake"
        protected abstract string ClosedArtKey { get; }      // what a missing tile shows (may be "")
        protected abstract bool TintClosedArt { get; }       // darken the item's own art on a missing tile
        protected abstract int ArtScale { get; }             // tile art scale
        protected abstract int DetailArtScale { get; }       // detail art scale

        /// <summary>
        /// Flat view of one collectible, so the grid and detail code never touch memory or keepsake
        /// types. Id also names the tile's GameObject, which CloseDetail relies on to find the tile
        /// again.
        /// </summary>
        protected struct Entry
        {
            public string Id;
            public ChapterId Chapter;
            public string Title;
            public string ArtKey;
            public string Body;
            public bool Discovered;
        }

        protected abstract IEnumerable<Entry> Entries();

        private RectTransform gridView;
        private RectTransform detailView;
        private RectTransform grid;
        private RectTransform detailBody;
        private TMP_Text countLabel;
        private TMP_Text emptyLabel;
        /// <summary>
        /// -1 means all chapters. Any other value is compared with (int)Entry.Chapter and passed to
        /// IsChapterUnlocked as a ChapterId.
        /// </summary>
        private int filter = -1;
        /// <summary>
        /// Maps each filter tab to its chapter index, so Refresh can highlight the tab whose value
        /// equals filter.
        /// </summary>
        private readonly Dictionary<Button, int> filterButtons = new Dictionary<Button, int>();

        private Image detailArt;
        private TMP_Text detailTitle;
        private TMP_Text detailMeta;
        private Button backButton;
        /// <summary>
        /// Reset at the start of each Refresh and then set to the first found card built, so it
        /// never points at a tile from an earlier build.
        /// </summary>
        private Selectable firstCard;
        /// <summary>
        /// Id of the entry shown in the detail card, kept so CloseDetail can refocus its tile.
        /// </summary>
        private string openEntryId;

        protected abstract Vector2 CardSize { get; }
        /// <summary>
        /// Grid column count. Subclasses can override it.
        /// </summary>
        protected virtual int Columns => 5;

        // The first found card is the opening focus target; without one,
        // the first filter button.
        public override Selectable DefaultSelection
        {
            get
            {
                if (firstCard != null && firstCard.IsInteractable())
                {
                    return firstCard;
                }
                return filterButtons.Keys.FirstOrDefault();
            }
        }

        protected override void Build(RectTransform root)
        {
            // The grid view and the detail view are siblings filling the root. The detail view is
            // hidden at the end of Build, so only one of them shows at a time.
            gridView = UIFactory.Rect(root, "GridView");
            UIFactory.Stretch(gridView, 0f);
            UIFactory.VBox(gridView.gameObject, 9, 0, TextAnchor.UpperLeft, true, false);

            var filters = UIFactory.Rect(gridView, "Filters");
            UIFactory.Size(filters.gameObject, -1f, 54f, -1f, -1f, -1f, -1f);
            UIFactory.HBox(filters.gameObject, 6, 0, TextAnchor.MiddleLeft, true, true);
            AddFilter(filters, "All", -1);
            // One tab per catalog chapter, labelled from 1 but carrying the zero-based index, so
            // "Ch 1" filters to chapter value 0.
            for (var c = 0; c < JourneyCatalog.Chapters.Count; c++)
            {
                AddFilter(filters, $"Ch {c + 1}", c);
            }

            countLabel = UIFactory.Text(gridView, "Count", "", TextStyle.Body, PixelTheme.Sand, TextAlignmentOptions.MidlineLeft);
            UIFactory.Size(countLabel.gameObject, -1f, 42f, -1f, -1f, -1f, -1f);

            var body = UIFactory.ScrollView(gridView, "Scroll", out _);
            UIFactory.VBox(body.gameObject, 9, 6, TextAnchor.UpperLeft, true, false);
            UIFactory.FitHeight(body.gameObject);
            grid = UIFactory.Rect(body, "Grid");
            UIFactory.Grid(grid.gameObject, CardSize, new Vector2(12, 12), Columns, true);
            UIFactory.FitHeight(grid.gameObject);
            emptyLabel = UIFactory.Text(body, "Empty", "", TextStyle.Body, PixelTheme.Muted, TextAlignmentOptions.TopLeft);
            UIFactory.Size(emptyLabel.gameObject, -1f, -1f, 1f, -1f, -1f, -1f);

            // ------------------------- detail (card view) -----------------
            detailView = UIFactory.Rect(root, "DetailView");
            UIFactory.Stretch(detailView, 0f);
            UIFactory.VBox(detailView.gameObject, 12, 0, TextAnchor.UpperLeft, true, false);

            var main = UIFactory.Rect(detailView, "Main");
            UIFactory.Size(main.gameObject, flexWidth: 1, flexHeight: 1);
            UIFactory.HBox(main.gameObject, 18, 0, TextAnchor.UpperLeft, false, false);

            var artFrame = UIFactory.Panel(main, "ArtFrame", PixelTheme.SlotOpen, null, false);
            UIFactory.VBox(artFrame.gameObject, 0, 12, TextAnchor.MiddleCenter, false, false);
            detailArt = UIFactory.Icon(artFrame.transform, "Art", null, DetailArtScale);

            var text = UIFactory.Rect(main, "Text");
            UIFactory.Size(text.gameObject, flexWidth: 1, flexHeight: 1);
            UIFactory.VBox(text.gameObject, 6, 0, TextAnchor.UpperLeft, true, false);
            detailTitle = UIFactory.Text(text, "Title", "", TextStyle.Heading, PixelTheme.Gold, TextAlignmentOptions.TopLeft);
            detailMeta = UIFactory.Text(text, "Meta", "", TextStyle.Meta, PixelTheme.Sand, TextAlignmentOptions.TopLeft);
            // The body scrolls so long text never runs over the button below it.
            var detailScroll = UIFactory.ScrollView(text, "BodyScroll", out _);
            UIFactory.VBox(detailScroll.gameObject, 6, 0, TextAnchor.UpperLeft, true, false);
            UIFactory.FitHeight(detailScroll.gameObject);
            detailBody = detailScroll;

            // Closes the detail card. OpenDetail gives this button focus so a controller can leave
            // at once.
            backButton = UIFactory.MakeButton(detailView, "Back", "Back to " + Noun.ToLower(), () => CloseDetail(), ButtonKind.Primary, IconKeys.ArrowLeft, 330, 60, TextAlignmentOptions.Center);

            // Starting hidden matters, because Refresh skips its work while the detail view is
            // active.
            detailView.gameObject.SetActive(false);
        }

        private void AddFilter(RectTransform parent, string label, int chapterIndex)
        {
            // The object name drops spaces, so "Ch 1" becomes "Ch1". A click sets the filter and
            // rebuilds the grid immediately.
            var b = UIFactory.MakeButton(parent, label.Replace(" ", ""), label, () => { filter = chapterIndex; Refresh(); }, ButtonKind.Tab, null, -1, 54, TextAlignmentOptions.Center);
            filterButtons[b] = chapterIndex;
        }

        public override void OnShow()
        {
            // Reopening the page always lands on the grid. CloseDetail also refreshes it.
            if (detailView != null && detailView.gameObject.activeSelf)
            {
                CloseDetail();
            }
        }

        public override bool HandleBack()
        {
            // Returns false while the grid is showing, leaving Back to the caller. Otherwise Back
            // closes the card and is consumed.
            if (detailView == null || !detailView.gameObject.activeSelf)
            {
                return false;
            }
            CloseDetail();
            return true;
        }

        public override void Refresh()
        {
            // Guards against calls made before Build has created the views.
            if (grid == null)
            {
                return;
            }
            if (detailView.gameObject.activeSelf)
            {
                // The grid is rebuilt when the detail view closes.
                return;
            }

            var all = Entries().ToList();
            // Entries is enumerated afresh each refresh, so discovery flags are current. The full
            // list feeds the overall count and the filtered list feeds the tiles.
            var inScope = all.Where(e => filter < 0 || (int)e.Chapter == filter).ToList();

            foreach (var pair in filterButtons)
            {
                UIFactory.SetTabActive(pair.Key, pair.Value == filter);
            }

            var found = all.Count(e => e.Discovered);
            var scopedFound = inScope.Count(e => e.Discovered);
            // With 4 of 10 found overall and chapter 2 holding 1 of 3, the label reads "Memories
            // found: 4 of 10   Chapter 2: 1 of 3 (33%)". The percentage is left out for a chapter
            // with no entries, which avoids dividing by zero.
            var chapterSuffix = filter < 0 ? "" : $"   Chapter {filter + 1}: {scopedFound} of {inScope.Count}"
                + (inScope.Count > 0 ? " (" + JourneyStats.Percent((float)scopedFound / inScope.Count) + ")" : "");
            countLabel.text = $"{Noun} found: {found} of {all.Count}{chapterSuffix}";

            UIFactory.ClearChildren(grid);
            firstCard = null;

            // Locked takes precedence over empty, and empty over nothing found. With All selected,
            // the label shows only when the page has no entries at all.
            var unlocked = filter < 0 || JourneyStats.IsChapterUnlocked((ChapterId)filter);
            emptyLabel.gameObject.SetActive(inScope.Count == 0 || !unlocked || (inScope.All(e => !e.Discovered) && filter >= 0));
            emptyLabel.text = !unlocked
                ? "This chapter has not been reached yet."
                : inScope.Count == 0
                    ? "Nothing to show here."
                    : inScope.All(e => !e.Discovered)
                        ? "Nothing found in this chapter yet. Look closely at the world around Lucille."
                        : "";

            // Tiles are still built for a locked chapter, all as undiscovered, beneath the notice.
            foreach (var entry in inScope)
            {
                BuildCard(entry);
            }
        }

        private void BuildCard(Entry e)
        {
            // The prefix keeps the viewed flags of memories and keepsakes apart even when their
            // ids match.
            var seenId = EntryPrefix + ":" + e.Id;
            // Only found entries can be new. The flag clears once OpenDetail marks the entry
            // viewed and the grid is rebuilt.
            var isNew = e.Discovered && !GameManager.Instance.IsEntryViewed(seenId);

            // A found card is a real, focusable button.
            Image slot;
            if (e.Discovered)
            {
                // Named after the entry id so CloseDetail can find this tile by name.
                slot = UIFactory.Panel(grid, e.Id, PixelTheme.SlotOpen, null, true);
                var button = slot.gameObject.AddComponent<Button>();
                button.targetGraphic = slot;
                button.transition = Selectable.Transition.ColorTint;
                // Colour-tint so the focused tile stands out from the rest.
                var colors = button.colors;
                colors.highlightedColor = new Color(1f, 0.96f, 0.8f, 1f);
                colors.selectedColor = new Color(1f, 0.9f, 0.55f, 1f);
                colors.pressedColor = new Color(0.9f, 0.8f, 0.5f, 1f);
                button.colors = colors;
                button.onClick.AddListener(() => { UISound.Click(); OpenDetail(e); });
                // Cards are built in entry order, so the first found entry in the current filter
                // becomes the opening focus.
                if (firstCard == null)
                {
                    firstCard = button;
                }
            }
            else
            {
                // Missing tiles get no Button, so they cannot take focus or open the detail card.
                slot = UIFactory.Panel(grid, e.Id, "ui_slot", null, false);
            }
            UIFactory.VBox(slot.gameObject, 6, 9, TextAnchor.MiddleCenter, false, false);

            // A missing tile shows either the page's closed art or, when the
            // page tints, the item's own art darkened to a silhouette.
            var artKey = e.Discovered ? e.ArtKey : TintClosedArt ? e.ArtKey : ClosedArtKey;
            var art = UIFactory.Icon(slot.transform, "Art", artKey, ArtScale);
            if (!e.Discovered && TintClosedArt)
            {
                // Multiplies the sprite toward near-black while keeping full alpha, so only its
                // outline reads.
                art.color = new Color(0.07f, 0.07f, 0.08f, 1f);
            }

            var name = e.Discovered ? e.Title : "Undiscovered";
            UIFactory.Size(UIFactory.Text(slot.transform, "Title", name, TextStyle.BodySmall, e.Discovered ? PixelTheme.DeepBrown : PixelTheme.Muted, TextAlignmentOptions.Top).gameObject,
                -1f, -1f, 1f, -1f, -1f, -1f);

            if (!e.Discovered)
            {
                var lockIcon = UIFactory.Icon(slot.transform, "Lock", "icon_lock", 2);
                // ignoreLayout keeps the tile's VBox from stacking the icon, so it can be anchored
                // to the top-right corner.
                lockIcon.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
                UIFactory.Anchor(lockIcon.rectTransform, new Vector2(1, 1), new Vector2(1, 1), new Vector2(-6, -6), new Vector2(32, 32));
            }
            // Lock and NEW share the same corner and size. They never collide, because a lock
            // needs a missing entry and NEW needs a found one.
            if (isNew)
            {
                var badge = UIFactory.Icon(slot.transform, "New", "ui_badge_new", 2);
                badge.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
                UIFactory.Anchor(badge.rectTransform, new Vector2(1, 1), new Vector2(1, 1), new Vector2(-6, -6), new Vector2(32, 32));
            }
        }

        private void OpenDetail(Entry e)
        {
            // Remembered for CloseDetail. Marking the entry viewed here clears its NEW badge on
            // the next rebuild.
            openEntryId = e.Id;
            GameManager.Instance.MarkEntryViewed(EntryPrefix + ":" + e.Id);

            // Refresh checks whether the detail view is active and skips rebuilding the grid while
            // the card is up.
            gridView.gameObject.SetActive(false);
            detailView.gameObject.SetActive(true);

            var sprite = PixelTheme.Sprite(e.ArtKey);
            detailArt.sprite = sprite;
            if (sprite != null)
            {
                // Preserve each artwork's own aspect ratio instead of
                // stretching everything into one square.
                var native = new Vector2(sprite.rect.width, sprite.rect.height) * DetailArtScale;
                // A 32 by 24 sprite on the memories page, where DetailArtScale is 6, asks for 192
                // by 144.
                var le = detailArt.GetComponent<LayoutElement>();
                le.preferredWidth = native.x;
                le.preferredHeight = native.y;
            }
            detailTitle.text = e.Title;
            var chapter = JourneyCatalog.GetChapter(e.Chapter);
            // The meta line is the chapter title, or empty when the catalog has no such chapter.
            detailMeta.text = chapter != null ? chapter.Title : "";

            UIFactory.ClearChildren(detailBody);
            // Each non-blank line of the body becomes its own text element. The newlines Entries
            // inserts turn into paragraphs, and blank lines add no empty gaps.
            foreach (var line in e.Body.Split('\n'))
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }
                UIFactory.Text(detailBody, "Paragraph", line, TextStyle.Body, PixelTheme.Cream, TextAlignmentOptions.TopLeft);
            }

            // The null-conditional skips focus when no EventSystem exists.
            EventSystem.current?.SetSelectedGameObject(backButton.gameObject);
        }

        private void CloseDetail()
        {
            // The detail view is deactivated before Refresh, because Refresh returns early while
            // it is active.
            detailView.gameObject.SetActive(false);
            gridView.gameObject.SetActive(true);
            Refresh();
            // Put focus back on the card we came from.
            Selectable back = null;
            // Tiles are matched by GameObject name. If the entry is no longer in the filtered
            // grid, focus falls back to DefaultSelection.
            foreach (Transform child in grid)
            {
                if (child.name == openEntryId)
                {
                    back = child.GetComponent<Selectable>();
                }
            }
            back = back ?? DefaultSelection;
            if (back != null)
            {
                EventSystem.current?.SetSelectedGameObject(back.gameObject);
            }
        }
    }

    /// <summary>
    /// Memory tiles use the shared unknown art at scale 3, and the detail card uses scale 6.
    /// </summary>
    public class MemoriesPage : CollectionPage
    {
        public override HubTab Tab => HubTab.Memories;
        protected override string Noun => "Memories";
        protected override string EntryPrefix => "memory";
        protected override string ClosedArtKey => "mem_unknown";
        protected override bool TintClosedArt => false;
        protected override int ArtScale => S;
        protected override int DetailArtScale => S * 2;
        protected override Vector2 CardSize => new Vector2(234, 246);

        protected override IEnumerable<Entry> Entries()
        {
            // Narrator lines keep their bare text, and other speakers become Speaker: "Text". A
            // line by Lucille saying Hi becomes Lucille: "Hi". Lines are joined with newlines, and
            // OpenDetail splits them back into one paragraph each.
            return JourneyCatalog.Memories.Select(m => new Entry
            {
                Id = m.Id,
                Chapter = m.Chapter,
                Title = m.Title,
                ArtKey = m.ArtKey,
                Body = string.Join("\n", m.Lines.Select(l => l.Speaker == "Narrator" ? l.Text : $"{l.Speaker}: \"{l.Text}\"")),
                Discovered = GameManager.Instance.IsMemoryDiscovered(m.Id),
            });
        }
    }

    /// <summary>
    /// Keepsakes show a missing item as a dark silhouette of its own icon, at tile scale 4 and
    /// detail scale 8.
    /// </summary>
    public class KeepsakesPage : CollectionPage
    {
        public override HubTab Tab => HubTab.Keepsakes;
        protected override string Noun => "Keepsakes";
        protected override string EntryPrefix => "keepsake";
        protected override string ClosedArtKey => ""; // silhouette built from the item's own icon
        protected override bool TintClosedArt => true;
        protected override int ArtScale => 4;
        protected override int DetailArtScale => 8;
        protected override Vector2 CardSize => new Vector2(234, 246);

        protected override IEnumerable<Entry> Entries()
        {
            // The keepsake icon serves as both tile art and detail art. Its description becomes
            // the body, which OpenDetail splits into paragraphs on newlines.
            return JourneyCatalog.Keepsakes.Select(k => new Entry
            {
                Id = k.Id,
                Chapter = k.Chapter,
                Title = k.Title,
                ArtKey = k.IconKey,
                Body = k.Description,
                Discovered = GameManager.Instance.IsKeepsakeCollected(k.Id),
            });
        }
    }
}
