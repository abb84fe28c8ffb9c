/*
 * Builds a skill list panel at runtime and fetches its contents from the server each time it is
 * opened with the K key. Build sets the font and art, and Construct lays out a panel with a title,
 * a footer, a clamped vertical scroll view with a masked viewport, and a hidden scrollbar, then
 * leaves the panel inactive. Opening sends a SkillbookRequest, and the SkillbookResponse handler
 * stores the rows and calls Dress. Dress fills pooled row views, adds a "Spells" heading, sizes
 * the panel and decides whether the scrollbar shows. The handler is registered in BeginSession,
 * which OnEnable calls, and removed in OnDisable.
 */
using System;
using System.Collections.Generic;
using SelroVan.Game;
using SelroVan.Net;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SelroVan.UI
{
    /// <summary>
    /// K. Every skill and spell the session's character knows, as rows the
    /// hotbar accepts by drag. The window keeps no copy of what is known:
    /// each open asks the server, and the reply is what gets drawn.
    /// </summary>
    [AddComponentMenu("SelroVan/Skillbook Window")]
    public class SkillbookWindow : MonoBehaviour, IClientSession
    {
        /// <summary>
        /// PanelWidth less twice ContentInset gives the text line width: 286 - 36 = 250. RowHeight
        /// spaces the rows, sizes the footer and sets the wheel step. MaxRows caps the pooled views
        /// used, and the heading counts toward it.
        /// </summary>
        public const float PanelWidth = 286f;
        public const float RowHeight = 30f;
        public const float TileSize = 26f;
        public const float Padding = 10f;
        public const float TitleHeight = 24f;
        public const float ContentInset = 18f;
        public const float MaxContentHeight = 420f;
        public const float ScrollbarWidth = 8f;
        public const int MaxRows = 200;

        [SerializeField] private RectTransform panel;
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI footer;
        [SerializeField] private RectTransform rowHolder;
        [SerializeField] private RectTransform scrollView;
        [SerializeField] private ScrollRect scroll;
        [SerializeField] private Scrollbar scrollbar;
        [SerializeField] private TMP_FontAsset font;
        [SerializeField] private float fontSize = 16f;
        [SerializeField] private Sprite frameArt;

        /// <summary>
        /// The open flag tracks whether the panel is active. The pool only grows: views past the
        /// current count are hidden, not destroyed.
        /// </summary>
        private bool open;
        private SkillbookRow[] rows = Array.Empty<SkillbookRow>();
        private readonly List<SkillbookRowView> pool = new List<SkillbookRowView>();

        /// <summary>
        /// Font, size and art are assigned before Construct because Construct reads them through
        /// Line and UiFactory.Frame.
        /// </summary>
        public static SkillbookWindow Build(Transform parent, TMP_FontAsset font, float fontSize = 16f,
            Sprite frameArt = null)
        {
            var go = new GameObject("Skillbook Window", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var window = go.AddComponent<SkillbookWindow>();
            window.font = font;
            window.fontSize = fontSize;
            window.frameArt = frameArt;
            window.Construct();
            return window;
        }

        private void Construct()
        {
            // Stretches the window over its parent so the panel's top-left anchor refers to the
            // parent's top-left corner.
            var rect = (RectTransform)transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            panel = UiFactory.Rect("Panel", rect);
            panel.anchorMin = panel.anchorMax = new Vector2(0f, 1f);
            panel.pivot = new Vector2(0f, 1f);
            panel.anchoredPosition = new Vector2(Padding, -130f);
            // The height of 120 is only a placeholder until Dress computes the real one.
            panel.sizeDelta = new Vector2(PanelWidth, 120f);
            UiFactory.Panel(panel, UiFactory.Backing);
            UiFactory.Frame(panel, frameArt);
            UiFactory.Draggable(panel, "skillbook");

            title = Line("Title", "Skills");
            footer = Line("Footer", "");
            footer.color = UiFactory.Quiet;

            scrollView = UiFactory.Rect("Scroll", panel);
            scrollView.anchorMin = new Vector2(0f, 0f);
            scrollView.anchorMax = new Vector2(1f, 1f);
            // Leaves 40 units at the bottom for the footer (RowHeight + Padding) and 34 at the top
            // for the title (TitleHeight + Padding).
            scrollView.offsetMin = new Vector2(0f, RowHeight + Padding);
            scrollView.offsetMax = new Vector2(0f, -(TitleHeight + Padding));
            scroll = scrollView.gameObject.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            scroll.vertical = true;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = RowHeight;

            var viewport = UiFactory.Rect("Viewport", scrollView);
            viewport.anchorMin = Vector2.zero;
            viewport.anchorMax = Vector2.one;
            viewport.offsetMin = new Vector2(0f, 0f);
            // The viewport stops ScrollbarWidth short of the right edge so rows never sit under
            // the bar, and the RectMask2D clips rows scrolled out of view.
            viewport.offsetMax = new Vector2(-ScrollbarWidth, 0f);
            viewport.gameObject.AddComponent<RectMask2D>();
            // Drags on the empty space between rows scroll the list rather than reach the world.
            viewport.gameObject.AddComponent<ScrollCatcher>();
            scroll.viewport = viewport;

            rowHolder = UiFactory.Rect("Rows", viewport);
            // Anchored across the top with a top pivot, so the holder grows downward from the
            // viewport's top edge as Dress sets its height.
            rowHolder.anchorMin = new Vector2(0f, 1f);
            rowHolder.anchorMax = new Vector2(1f, 1f);
            rowHolder.pivot = new Vector2(0f, 1f);
            rowHolder.anchoredPosition = Vector2.zero;
            rowHolder.sizeDelta = new Vector2(0f, 0f);
            scroll.content = rowHolder;

            BuildScrollbar();
            panel.gameObject.SetActive(false);
        }

        private void BuildScrollbar()
        {
            var bar = UiFactory.Rect("Scrollbar", scrollView);
            bar.anchorMin = new Vector2(1f, 0f);
            bar.anchorMax = new Vector2(1f, 1f);
            bar.pivot = new Vector2(1f, 0.5f);
            bar.anchoredPosition = Vector2.zero;
            bar.sizeDelta = new Vector2(ScrollbarWidth, 0f);
            UiFactory.Panel(bar, UiFactory.Backing);
            scrollbar = bar.gameObject.AddComponent<Scrollbar>();
            // With BottomToTop, a value of 1 is the top, which matches the
            // verticalNormalizedPosition of 1 that Dress sets.
            scrollbar.direction = Scrollbar.Direction.BottomToTop;

            var slide = UiFactory.Rect("Sliding Area", bar);
            slide.anchorMin = Vector2.zero;
            slide.anchorMax = Vector2.one;
            slide.offsetMin = Vector2.zero;
            slide.offsetMax = Vector2.zero;

            var handle = UiFactory.Rect("Handle", slide);
            handle.sizeDelta = Vector2.zero;
            var image = UiFactory.Panel(handle, UiFactory.Control);
            scrollbar.targetGraphic = image;
            scrollbar.handleRect = handle;
            // Stays hidden until Dress finds more rows than fit.
            bar.gameObject.SetActive(false);
        }

        private TextMeshProUGUI Line(string name, string content)
        {
            var rect = UiFactory.Rect(name, panel);
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            // Place later sizes and positions this text through the text's parent transform.
            return UiFactory.Text(rect, font, fontSize, content,
                TextAlignmentOptions.Left | TextAlignmentOptions.Midline);
        }

        private void OnEnable()
        {
            BeginSession();
        }

        public void BeginSession()
        {
            // ReplaceHandler swaps out any SkillbookResponse handler already registered. Rows are
            // then cleared and the panel closed, so a new session starts empty.
            NetworkClient.ReplaceHandler<SkillbookResponse>(OnSkillbook);
            rows = Array.Empty<SkillbookRow>();
            Close();
        }

        private void OnDisable()
        {
            // While disabled, replies are no longer routed to this window.
            NetworkClient.UnregisterHandler<SkillbookResponse>();
        }

        private void Update()
        {
            // Without an active client and a local player, the window is forced shut and K is
            // ignored.
            if (!NetworkClient.active || NetworkClient.localPlayer == null)
            {
                if (open) Close();
                return;
            }

            // Keeps a K typed into a text field from toggling the window.
            if (KeyboardFocus.IsTyping) return;
            if (Keyboard.current != null && Keyboard.current.kKey.wasPressedThisFrame)
            {
                if (open) Close();
                else Open();
            }
        }

        private void Open()
        {
            open = true;
            if (panel != null) panel.gameObject.SetActive(true);
            // The panel shows the previous rows until the reply arrives. When the client is not
            // connected, no request is sent and those old rows remain.
            if (NetworkClient.isConnected)
                NetworkClient.Send(new SkillbookRequest());
        }

        private void Close()
        {
            open = false;
            if (panel != null) panel.gameObject.SetActive(false);
        }

        private void OnSkillbook(SkillbookResponse message)
        {
            // A null list is treated as empty, which produces the footer's "nothing yet" message.
            rows = message.Skills ?? Array.Empty<SkillbookRow>();
            Dress();
        }

        private void Dress()
        {
            if (panel == null) return;

            // The shown count covers every view used, including the heading, and y steps down by
            // RowHeight for each one. For example, 2 skills then 3 spells place skills at 0 and
            // -30, the heading at -60, and the spells at -90, -120 and -150, giving a shown count
            // of 6.
            int shown = 0;
            float y = 0f;
            bool spellsSeen = false;
            foreach (var row in rows)
            {
                if (shown >= MaxRows) break;
                // Only one heading is added, just before the first row flagged as a spell. Rows
                // after it, spell or not, get no further heading.
                if (row.IsSpell && !spellsSeen)
                {
                    spellsSeen = true;
                    ViewAt(shown++).ShowHeading("Spells", y);
                    y += -RowHeight;
                    // The heading used up a view, so the cap is checked again before the spell row
                    // itself is placed.
                    if (shown >= MaxRows) break;
                }
                ViewAt(shown++).Show(row, y);
                y += -RowHeight;
            }
            for (int i = shown; i < pool.Count; i++) pool[i].Hide();

            // The footer test uses the number of rows received, not the number shown.
            footer.text = rows.Length == 0 ? "Nothing you can put on a bar yet." : "Drag onto the bar below.";

            float content = RowHeight * shown;
            // With 6 views, content is 180 and the panel is 24 + 20 + 180 + 30 = 254. With 20
            // views, content is 600, visible is capped at 420, and the panel is 494.
            float visible = Mathf.Min(content, MaxContentHeight);
            rowHolder.sizeDelta = new Vector2(0f, content);
            float panelHeight = TitleHeight + 2 * Padding + visible + RowHeight;
            panel.sizeDelta = new Vector2(PanelWidth, panelHeight);
            //A bar for a list that fits is noise.
            bool scrolls = content > visible + 0.5f;
            // The scrollbar's active state is changed only when it differs from what is needed.
            if (scrollbar != null && scrollbar.gameObject.activeSelf != scrolls)
                scrollbar.gameObject.SetActive(scrolls);
            // The scrollbar is detached when the list fits, and each redraw scrolls back to the
            // top.
            if (scroll != null) scroll.verticalScrollbar = scrolls ? scrollbar : null;
            if (scroll != null) scroll.verticalNormalizedPosition = 1f;

            Place(title, -Padding, TitleHeight);
            // With a panel of 254, the footer sits at -214 and spans down to 244, leaving Padding
            // below it.
            Place(footer, -(panelHeight - Padding - RowHeight), RowHeight);
        }

        private void Place(TextMeshProUGUI text, float y, float lineHeight)
        {
            var r = (RectTransform)text.transform.parent;
            r.anchoredPosition = new Vector2(ContentInset, y);
            r.sizeDelta = new Vector2(PanelWidth - 2 * ContentInset, lineHeight);
        }

        private SkillbookRowView ViewAt(int index)
        {
            // The pool grows lazily. Dress asks for indices in order, so each pass adds at most
            // one view.
            while (pool.Count <= index)
                pool.Add(SkillbookRowView.Build(rowHolder, font, fontSize));
            return pool[index];
        }
    }
}
