/*
 * Provides the hub: a single screen with a sidebar of seven tab buttons, a Back button and a page
 * host, where each tab owns one HubPage. HubPage.Create stores the UI, makes a stretched root
 * named after its tab, and calls the subclass's Build. Only the first page is built with the
 * screen. EnsurePage builds the others, hidden, the first time they are asked for. SelectTab hides
 * the old page, shows the new one, calls its OnShow and then its Refresh, and updates the tab
 * highlights and the title.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.Gamification.UI
{
    /// <summary>A page inside the hub. Pages are built once and merely shown or hidden.</summary>
    public abstract class HubPage
    {
        protected JourneyUI Ui { get; private set; }
        public RectTransform Root { get; private set; }

        /// <summary>
        /// Ui is assigned before Build runs so page builders can use it. Tab is read to name the
        /// root before Build.
        /// </summary>
        public void Create(JourneyUI ui, Transform parent)
        {
            Ui = ui;
            Root = UIFactory.Rect(parent, Tab + "Page");
            UIFactory.Stretch(Root);
            Build(Root);
        }

        public abstract HubTab Tab { get; }

        /// <summary>The control this page selects by default.</summary>
        public abstract Selectable DefaultSelection { get; }

        protected abstract void Build(RectTransform root);
        /// <summary>
        /// SelectTab calls OnShow and then Refresh each time a page is switched to.
        /// </summary>
        public virtual void OnShow() { }
        public virtual void Refresh() { }

        /// <summary>Handles Back presses that belong to the page; returns whether it did.</summary>
        public virtual bool HandleBack() => false;
    }

    /// <summary>
    /// The main hub. One screen, seven pages, switched in place: changing tab does not stack
    /// screens, it changes which page this frame shows.
    /// </summary>
    public class HubScreen : JourneyScreen
    {
        private const int S = 3;

        /// <summary>
        /// This order sets both the sidebar order and the order CycleIfOpen steps through.
        /// </summary>
        private readonly List<TabInfo> tabs;
        private RectTransform pageHost;
        private TMP_Text title;
        private Image titleIcon;
        /// <summary>
        /// Set to the first tab in Build. Before that it is null, and the members that read it
        /// guard for null or fall back to Quests.
        /// </summary>
        private TabInfo current;

        private sealed class TabInfo
        {
            public HubTab Tab;
            public string Label;
            public string Icon;
            public Button Button;
            public HubPage Page;
        }

        public HubScreen()
        {
            tabs = new List<TabInfo>
            {
                new TabInfo { Tab = HubTab.Quests, Label = "Quests", Icon = IconKeys.Scroll },
                new TabInfo { Tab = HubTab.Memories, Label = "Memories", Icon = IconKeys.Album },
                new TabInfo { Tab = HubTab.Keepsakes, Label = "Keepsakes", Icon = IconKeys.Keepsake },
                new TabInfo { Tab = HubTab.Achievements, Label = "Achievements", Icon = IconKeys.Trophy },
                new TabInfo { Tab = HubTab.Journey, Label = "Journey", Icon = IconKeys.Journey },
                new TabInfo { Tab = HubTab.Statistics, Label = "Statistics", Icon = IconKeys.Stats },
                new TabInfo { Tab = HubTab.Journal, Label = "Journal", Icon = IconKeys.Journal }
            };
        }

        public HubTab CurrentTab => current == null ? HubTab.Quests : current.Tab;

        protected override Selectable DefaultSelection
        {
            get
            {
                Selectable page = current?.Page?.DefaultSelection;
                // Falls back to the current tab's button when the page has no default control or
                // that control is not interactable.
                return page != null && page.IsInteractable() ? page : current?.Button;
            }
        }

        protected override void Build(RectTransform root)
        {
            RectTransform frame = BuildFrame(root, "Journey", IconKeys.Journey, new Vector2(1780, 960),
                out RectTransform panel);
            // Relies on BuildFrame's header panel having children named "Title" and "Icon".
            // ApplyTabVisuals updates both.
            title = panel.Find("Title").GetComponent<TMP_Text>();
            titleIcon = panel.Find("Icon").GetComponent<Image>();

            UIFactory.HBox(frame.gameObject, 18, 0, TextAnchor.MiddleLeft);

            // Sidebar navigation.
            RectTransform side = UIFactory.Rect(frame, "Sidebar");
            UIFactory.Size(side.gameObject, 132 * S, -1, -1, 1, -1, -1);
            UIFactory.VBox(side.gameObject, 6, 0);
            foreach (TabInfo tab in tabs)
            {
                // Each foreach iteration captures its own variable, so each button selects its own
                // tab. Passing true plays the tab sound and moves focus.
                tab.Button = UIFactory.MakeButton(side, tab.Label + "Tab", tab.Label, () => SelectTab(tab.Tab, true),
                    ButtonKind.Tab, tab.Icon, -1, 17 * S, TextAlignmentOptions.MidlineLeft);
            }
            UIFactory.Spacer(side, 0, 1);
            UIFactory.MakeButton(side, "Back", "Back", () => Ui.Back(), ButtonKind.Secondary, IconKeys.ArrowLeft,
                -1, 17 * S, TextAlignmentOptions.Center);
            AddHint(side, "Tab switches section");

            // Divider between navigation and content.
            UIFactory.Size(UIFactory.Solid(frame, "Divider", PixelTheme.Tan).gameObject, 3, -1, -1, 1, -1, -1);

            // Page host holds the tab pages.
            pageHost = UIFactory.Rect(frame, "Pages");
            UIFactory.Size(pageHost.gameObject, -1, -1, 1, 1, -1, -1);

            // Create only the first page now; others are built on first visit.
            current = tabs[0];
            // EnsurePage leaves the new page inactive. Pages are made visible only through
            // SelectTab.
            EnsurePage(current);
            ApplyTabVisuals();
        }

        private void EnsurePage(TabInfo tab)
        {
            // A page is built only once. Later calls return immediately and keep its existing
            // objects.
            if (tab.Page != null) return;
            // Any tab value without its own case gets a JournalPage.
            tab.Page = tab.Tab switch
            {
                HubTab.Quests => new QuestsPage(),
                HubTab.Memories => new MemoriesPage(),
                HubTab.Keepsakes => new KeepsakesPage(),
                HubTab.Achievements => new AchievementsPage(),
                HubTab.Journey => new JourneyPage(),
                HubTab.Statistics => new StatisticsPage(),
                _ => new JournalPage()
            };
            tab.Page.Create(Ui, pageHost);
            tab.Page.Root.gameObject.SetActive(false);
        }

        public void SelectTab(HubTab tab, bool focusButton = false)
        {
            // A tab that is not in the list is ignored.
            TabInfo found = tabs.Find(t => t.Tab == tab);
            if (found == null) return;

            EnsurePage(found);
            // The old page is hidden before switching. Selecting the current tab again hides it
            // and shows it at once, and it still gets OnShow and Refresh.
            if (current != null && current.Page != null) current.Page.Root.gameObject.SetActive(false);

            current = found;
            current.Page.Root.gameObject.SetActive(true);
            if (focusButton) UISound.Play(UISound.Tab);
            current.Page.OnShow();
            current.Page.Refresh();
            ApplyTabVisuals();

            // Keyboard and gamepad focus follow the chosen tab, so it is not left stranded on the
            // old page or on nothing at all.
            if (Root != null && Root.activeInHierarchy && focusButton)
                UnityEngine.EventSystems.EventSystem.current?.SetSelectedGameObject(current.Button.gameObject);
        }

        public void CycleIfOpen(int direction, JourneyUI ui)
        {
            if (ui.CurrentScreen != this) return;
            // Adding the count before the modulo keeps a step back from the first tab in range: (0
            // - 1 + 7) % 7 = 6, which is Journal.
            int index = (tabs.IndexOf(current) + direction + tabs.Count) % tabs.Count;
            SelectTab(tabs[index].Tab, true);
        }

        private void ApplyTabVisuals()
        {
            foreach (TabInfo t in tabs) UIFactory.SetTabActive(t.Button, t == current);
            // Only the Journey tab uses a different title, "Journey Overview". The others show
            // their label.
            title.text = current.Label == "Journey" ? "Journey Overview" : current.Label;
            Sprite s = PixelTheme.Sprite(current.Icon);
            // A missing sprite keeps the previous title icon instead of clearing it.
            if (s != null) titleIcon.sprite = s;
        }

        public override void OnOpen()
        {
            current?.Page?.OnShow();
        }

        public override void Refresh()
        {
            current?.Page?.Refresh();
        }

        public override bool HandleBack()
        {
            // Returns false when there is no current page, so the Back press stays unhandled here.
            return current != null && current.Page != null && current.Page.HandleBack();
        }
    }
}
