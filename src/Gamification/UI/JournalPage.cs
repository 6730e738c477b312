/*
 * Builds and maintains a two-column journal: on the left, a scrolling list of discovered memories
 * and collected keepsakes under chapter headings, and on the right, a detail view of the selected
 * entry. Build creates the widgets once. Refresh rebuilds the list from the catalog, keeping only
 * what GameManager reports as found. Each row is made by AddEntry, which wires both clicks and
 * keyboard or gamepad selection to ShowMemory or ShowKeepsake. Those record the entry's key in
 * selectedKey and pass text and art to Show. Because selectedKey survives rebuilds, a refresh
 * reopens the same entry instead of jumping back to the top.
 */
using System.Collections.Generic;
using System.Linq;
using LucillesJourney.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>What has actually been written down: every memory read and every keepsake
    /// gathered, grouped by chapter. An entry exists only because the corresponding
    /// memory was discovered or the keepsake was collected.</summary>
    public class JournalPage : HubPage
    {
        /// <summary>
        /// Content of the left scroll view; Refresh empties it and refills it with chapter headings
        /// and entry rows.
        /// </summary>
        private RectTransform list;
        private TMP_Text     emptyLabel;
        private TMP_Text     detailTitle;
        private TMP_Text     detailMeta;
        private RectTransform detailBody;
        private Image        detailArt;
        /// <summary>
        /// First entry row built by the latest Refresh, or null when nothing is found; it is handed
        /// out as the default selection for focus.
        /// </summary>
        private Selectable   first;
        /// <summary>
        /// Key of the entry in the detail panel, in the form "memory:&lt;id&gt;" or
        /// "keepsake:&lt;id&gt;". It lives across Refresh calls so that a rebuilt list reopens the
        /// same entry.
        /// </summary>
        private string       selectedKey;

        public override HubTab      Tab              => HubTab.Journal;
        public override Selectable  DefaultSelection => first;

        protected override void Build(RectTransform root)
        {
            UIFactory.HBox(root.gameObject, 18, align: TextAnchor.UpperLeft, expandWidth: false, expandHeight: true);

            // ---------------------------------------------------------------- entries
            var left = UIFactory.Rect(root, "Left");
            UIFactory.Size(left.gameObject, 450, flexWidth: 1, flexHeight: 1, minWidth: 240);
            UIFactory.VBox(left.gameObject, 9, align: TextAnchor.UpperLeft, expandWidth: true);
            list = UIFactory.ScrollView(left, "List", out _);
            UIFactory.VBox(list.gameObject, 6, padding: 6, align: TextAnchor.UpperLeft, expandWidth: true);
            UIFactory.FitHeight(list.gameObject);

            // ---------------------------------------------------------------- detail
            var right = UIFactory.Rect(root, "Detail");
            UIFactory.Size(right.gameObject, 450, flexWidth: 1, flexHeight: 1, minWidth: 240);
            UIFactory.VBox(right.gameObject, 9, align: TextAnchor.UpperLeft, expandWidth: true);

            emptyLabel = UIFactory.Text(right, "Empty",
                "Nothing has been written here yet. Look closely at the objects around Lucille, " +
                "and what you find will be kept in this journal.",
                TextStyle.Body, PixelTheme.Muted, TextAlignmentOptions.TopLeft);
            detailTitle = UIFactory.Text(right, "Title", "", TextStyle.Heading, PixelTheme.Gold, TextAlignmentOptions.TopLeft);
            detailMeta  = UIFactory.Text(right, "Meta", "", TextStyle.Meta, PixelTheme.Sand, TextAlignmentOptions.TopLeft);
            detailArt   = UIFactory.Icon(right, "Art", null, scale: 4);

            // detailBody is this scroll view's content, so long memories scroll; Refresh hides its
            // ancestors when the journal is empty.
            var body = UIFactory.ScrollView(right, "BodyScroll", out _);
            UIFactory.VBox(body.gameObject, 6, align: TextAnchor.UpperLeft, expandWidth: true);
            UIFactory.FitHeight(body.gameObject);
            detailBody = body;
        }

        public override void Refresh()
        {
            // Refresh can be called before Build has made the list, and with no widgets there is
            // nothing to update.
            if (list == null) return;
            UIFactory.ClearChildren(list);
            // Reset so the default selection becomes the first row built below, not a row from the
            // previous pass that was just cleared.
            first = null;

            var game = GameManager.Instance;
            bool any = false;

            foreach (var chapter in JourneyCatalog.Chapters)
            {
                var memories   = JourneyCatalog.MemoriesFor(chapter.Id).Where(m => game.IsMemoryDiscovered(m.Id)).ToList();
                var keepsakes  = JourneyCatalog.KeepsakesFor(chapter.Id).Where(k => game.IsKeepsakeCollected(k.Id)).ToList();
                // A chapter with nothing found gets no heading at all.
                if (memories.Count + keepsakes.Count == 0) continue;
                any = true;

                var heading = UIFactory.Text(list, "Heading", chapter.Title, TextStyle.Label, PixelTheme.Gold, TextAlignmentOptions.TopLeft);
                UIFactory.Size(heading.gameObject, flexWidth: 1);

                // Within a chapter, memories always come before keepsakes, each kept in the order
                // the catalog returns them.
                foreach (var m in memories)
                    AddEntry("memory:" + m.Id, m.Title, "icon_memory", () => ShowMemory(m));
                foreach (var k in keepsakes)
                    AddEntry("keepsake:" + k.Id, k.Title, IconKeys.Keepsake, () => ShowKeepsake(k));
            }

            // With no entries, the explanatory text takes the place of the detail widgets;
            // otherwise it is the reverse.
            emptyLabel.gameObject.SetActive(!any);
            detailTitle.gameObject.SetActive(any);
            detailMeta.gameObject.SetActive(any);
            detailArt.gameObject.SetActive(any);
            // Hides the body's grandparent rather than the body itself, so the enclosing scroll
            // structure goes as well.
            detailBody.parent.parent.gameObject.SetActive(any);
        }

        private void AddEntry(string key, string title, string icon, System.Action show)
        {
            var row = UIFactory.MakeCardButton(list, key, show, spriteName: PixelTheme.SlotOpen);
            UIFactory.HBox(row.gameObject, 9, padding: 9, align: TextAnchor.MiddleLeft, expandWidth: false, expandHeight: true);
            UIFactory.Icon(row.transform, "Icon", icon, scale: 2);
            var t = UIFactory.Text(row.transform, "Title", title, TextStyle.BodySmall, PixelTheme.DeepBrown, TextAlignmentOptions.MidlineLeft);
            UIFactory.Size(t.gameObject, flexWidth: 1);

            // Keyboard or gamepad selection runs the same callback as a click, so moving focus
            // through the list updates the detail panel.
            var note = row.gameObject.AddComponent<SelectNotifier>();
            note.OnSelected = show;

            if (first == null) first = row;
            // On the first pass selectedKey is null, so the first row claims it and shows itself;
            // later rows then differ and stay quiet. On later refreshes only the row whose key
            // matches the stored one calls show, which redraws the entry that was already open.
            if (selectedKey == null || selectedKey == key) { selectedKey = key; show(); }
        }

        private void ShowMemory(MemoryInfo m)
        {
            selectedKey = "memory:" + m.Id;
            // Narrator lines appear as bare text, while other speakers are quoted; a line by
            // "Guide" saying Hello becomes Guide: "Hello".
            Show(m.Title, m.Chapter, m.ArtKey, 4, m.Lines.Select(l =>
                l.Speaker == "Narrator" ? l.Text : l.Speaker + ": \"" + l.Text + "\""));
        }

        private void ShowKeepsake(KeepsakeInfo k)
        {
            selectedKey = "keepsake:" + k.Id;
            Show(k.Title, k.Chapter, k.IconKey, 6, new[] { k.Description });
        }

        private void Show(string title, ChapterId chapter, string artKey, int artScale, IEnumerable<string> paragraphs)
        {
            detailTitle.text = title;
            // Uses an empty meta line when the chapter id is not in the catalog.
            detailMeta.text  = JourneyCatalog.GetChapter(chapter)?.Title ?? "";

            var art = PixelTheme.Sprite(artKey);
            detailArt.sprite = art;
            // Without a sprite, the image is cleared and keeps its last layout size. A 16x16
            // sprite at memory scale 4 asks for 64x64, and at keepsake scale 6 for 96x96.
            if (art != null)
            {
                var le = detailArt.GetComponent<LayoutElement>();
                le.preferredWidth  = art.rect.width  * artScale;
                le.preferredHeight = art.rect.height * artScale;
            }

            // Old paragraphs are removed first, so switching entries never stacks text.
            UIFactory.ClearChildren(detailBody);
            foreach (var p in paragraphs)
                UIFactory.Text(detailBody, "Paragraph", p, TextStyle.Body, PixelTheme.Cream, TextAlignmentOptions.TopLeft);
        }
    }
}
