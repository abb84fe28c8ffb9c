/*
 * Shows a centred, draggable panel that the N key toggles, filled with war data from the server in
 * one of two tabs: a table of kingdom columns with labelled rows, or a ranked player list. Build
 * makes the object and calls Construct, which lays out a hidden, empty panel with a tab strip and
 * a row area. Open only sends a WarRequest, and the panel appears when OnWar stores the reply and
 * Draw rebuilds every tab and row from scratch. BeginSession, which OnEnable also runs, rebinds
 * the reply handler, drops the stored reply, selects the first tab and closes.
 */
using System;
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
    /// War readout. N opens it. The War tab shows every kingdom's ledger; Top Players is the
    /// leaderboard by warpoints.
    /// </summary>
    public class WarWindow : MonoBehaviour, IClientSession
    {
        /// <summary>
        /// Draw sets the panel height from Padding, TabHeight and RowHeight, and RowRect places
        /// rows with the same three values, so changing one moves the rows and the panel together.
        /// </summary>
        public const float PanelWidth = 500f;
        public const float RowHeight = 18f;
        public const float Padding = 12f;
        public const float TabHeight = 22f;
        public const float TabWidth = 110f;
        public const float ColumnWidth = 100f;
        /// <summary>
        /// Top Players shows at most this many ranked rows, and the rest are summed up in one
        /// trailing line.
        /// </summary>
        public const int VisibleLeaders = 15;

        [SerializeField] private RectTransform panel;
        [SerializeField] private RectTransform tabHolder;
        [SerializeField] private RectTransform rowHolder;
        [SerializeField] private TMP_FontAsset font;
        [SerializeField] private Sprite frameArt;
        [SerializeField] private float fontSize = 13f;

        private bool open;
        private WarResponse war;
        /// <summary>
        /// Tells whether war holds a reply for the current session; Draw does nothing without it.
        /// </summary>
        private bool hasWar;
        private int tab; // 0 = War, 1 = Top Players.

        public static WarWindow Build(Transform parent, TMP_FontAsset font, float fontSize = 13f, Sprite frameArt = null)
        {
            GameObject go = new GameObject("War Window", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            // Unity runs OnEnable inside AddComponent, so BeginSession and Close run here, before
            // Construct has made the panel.
            WarWindow window = go.AddComponent<WarWindow>();
            window.font = font;
            window.fontSize = fontSize;
            window.frameArt = frameArt;
            // Construct reads frameArt, so the fields are set before it runs.
            window.Construct();
            return window;
        }

        void Construct()
        {
            RectTransform root = (RectTransform)transform;
            // Stretches the root over the whole parent, so the centred panel is placed against the
            // parent's full area.
            root.anchorMin = Vector2.zero;
            root.anchorMax = Vector2.one;
            root.offsetMin = Vector2.zero;
            root.offsetMax = Vector2.zero;

            panel = UiFactory.Rect("Panel", root);
            panel.anchorMin = panel.anchorMax = new Vector2(0.5f, 0.5f);
            panel.pivot = new Vector2(0.5f, 0.5f);
            panel.anchoredPosition = Vector2.zero;
            // This starting height is replaced by Draw on every redraw.
            panel.sizeDelta = new Vector2(PanelWidth, 72f);
            UiFactory.Panel(panel, UiFactory.Backing);
            UiFactory.Frame(panel, frameArt);
            UiFactory.Draggable(panel, "war");

            tabHolder = UiFactory.Rect("Tabs", panel);
            tabHolder.anchorMin = tabHolder.anchorMax = new Vector2(0f, 1f);
            tabHolder.pivot = new Vector2(0f, 1f);
            tabHolder.anchoredPosition = new Vector2(Padding, -Padding);
            tabHolder.sizeDelta = new Vector2(PanelWidth, TabHeight);

            rowHolder = UiFactory.Rect("Rows", panel);
            rowHolder.anchorMin = rowHolder.anchorMax = new Vector2(0f, 1f);
            rowHolder.pivot = new Vector2(0f, 1f);
            // The row holder sits at the panel's top-left corner with no offset, because RowRect
            // adds Padding and TabHeight to each row itself.
            rowHolder.anchoredPosition = Vector2.zero;
            rowHolder.sizeDelta = new Vector2(PanelWidth, 0f);

            // The panel stays hidden until Draw has a reply to show.
            panel.gameObject.SetActive(false);
        }

        void OnEnable()
        {
            BeginSession();
        }

        public void BeginSession()
        {
            // ReplaceHandler swaps out any WarResponse handler registered earlier, so repeated
            // calls to BeginSession do not stack handlers.
            NetworkClient.ReplaceHandler<WarResponse>(OnWar, requireAuthentication: false);
            // Forgets the last reply, so data from an earlier session is never drawn.
            hasWar = false;
            tab = 0;
            Close();
        }

        void OnDisable()
        {
            if (NetworkClient.active) NetworkClient.UnregisterHandler<WarResponse>();
        }

        void Update()
        {
            // While the client is disconnected or has no local player, the window is closed every
            // frame and the key is ignored.
            if (!NetworkClient.active || NetworkClient.localPlayer == null)
            {
                if (open) Close();
                return;
            }

            // While a text field has focus, N is typed text and does not toggle the window.
            if (KeyboardFocus.IsTyping) return;

            // Keyboard.current is null when no keyboard is present.
            if (Keyboard.current != null && Keyboard.current.nKey.wasPressedThisFrame)
            {
                if (open) Close();
                else Open();
            }
        }

        void Open()
        {
            open = true;
            // Every open asks the server again, and the panel only becomes visible once OnWar
            // receives the answer.
            NetworkClient.Send(new WarRequest());
        }

        void Close()
        {
            open = false;
            // The null check covers the Close that BeginSession makes during Build, before
            // Construct has run.
            if (panel != null) panel.gameObject.SetActive(false);
        }

        void OnWar(WarResponse response)
        {
            war = response;
            hasWar = true;
            // A reply that arrives while the window is closed is stored but not shown.
            if (open) Draw();
        }

        void Draw()
        {
            if (panel == null || !hasWar) return;

            // Clears all old rows and tabs before rebuilding. Unity's Destroy takes effect at the
            // end of the frame, so the old objects are still present while the new ones are added.
            for (int i = rowHolder.childCount - 1; i >= 0; i--)
                Destroy(rowHolder.GetChild(i).gameObject);
            for (int i = tabHolder.childCount - 1; i >= 0; i--)
                Destroy(tabHolder.GetChild(i).gameObject);

            // Tabs are rebuilt on every draw so the highlight follows the current tab.
            Tab(0, "War");
            Tab(1, "Top Players");

            int rows = tab == 0 ? DrawLedger() : DrawLeaders();

            // For example, a ledger with three lines gives four rows counting the header, so the
            // height is 12·2 + 22 + 4·18 = 118.
            float height = Padding * 2 + TabHeight + rows * RowHeight;
            rowHolder.sizeDelta = new Vector2(PanelWidth, rows * RowHeight);
            panel.sizeDelta = new Vector2(PanelWidth, height);
            panel.gameObject.SetActive(true);
        }

        int DrawLedger()
        {
            int row = 0;
            // The header row has an empty label and one column per kingdom name. A null name list
            // gives a label-only header.
            Columns(row++, "", war.KingdomNames);
            foreach (WarLedgerRow line in war.Ledger ?? Array.Empty<WarLedgerRow>())
            {
                // A line with null Values draws only its label. Values are matched to kingdoms by
                // their position from the right edge.
                string[] values = new string[line.Values == null ? 0 : line.Values.Length];
                for (int c = 0; c < values.Length; c++) values[c] = line.Values[c].ToString();
                Columns(row++, line.Label, values);
            }
            return row;
        }

        int DrawLeaders()
        {
            // A null leader list counts as empty and shows a single message row.
            WarLeaderRow[] leaders = war.Leaders ?? Array.Empty<WarLeaderRow>();
            if (leaders.Length == 0)
            {
                Text(0, "Nobody has scored a warpoint yet.");
                return 1;
            }

            int row = 0;
            Columns(row++, "", new string[] { "Level", "Kingdom", "Warpoints" });
            // For example, 20 leaders show 15 ranked rows plus the header and "...and 5 more.",
            // which is 17 rows in all.
            int shown = Mathf.Min(leaders.Length, VisibleLeaders);
            for (int i = 0; i < shown; i++)
            {
                WarLeaderRow leader = leaders[i];
                // The rank is padded to two characters, so rank 3 becomes " 3. " followed by the
                // name and the race.
                Columns(row++,
                    string.Format("{0,2}. {1} the {2}", leader.Rank, leader.Name, leader.Race),
                    new string[] { leader.Level.ToString(), leader.Kingdom, leader.WarPoints.ToString() });
            }
            if (leaders.Length > shown)
                Text(row++, string.Format("...and {0} more.", leaders.Length - shown));
            return row;
        }

        void Tab(int index, string caption)
        {
            RectTransform holder = UiFactory.Rect(string.Format("Tab {0}", index), tabHolder);
            holder.anchorMin = holder.anchorMax = new Vector2(0f, 0.5f);
            holder.pivot = new Vector2(0f, 0.5f);
            // Tabs sit side by side with a 4-unit gap: tab 0 starts at 0 and tab 1 at 114.
            holder.anchoredPosition = new Vector2(index * (TabWidth + 4f), 0f);
            holder.sizeDelta = new Vector2(TabWidth, TabHeight);

            bool selected = tab == index;
            Image backing = UiFactory.Panel(holder,
                selected ? UiFactory.Control : UiFactory.Backing);
            TextMeshProUGUI text = UiFactory.Text(holder, font, fontSize, caption,
                TextAlignmentOptions.Center);
            text.color = selected ? UiFactory.Ink : UiFactory.Quiet;
            // The text is not a raycast target, so it does not take the tab's clicks.
            text.raycastTarget = false;

            Button button = holder.gameObject.AddComponent<Button>();
            button.targetGraphic = backing;
            int captured = index;
            // A click selects this tab and redraws, and the redraw rebuilds the tab strip,
            // including this button.
            button.onClick.AddListener(() => { tab = captured; Draw(); });
        }

        RectTransform RowRect(int index)
        {
            RectTransform row = UiFactory.Rect(string.Format("Row {0}", index), rowHolder);
            row.anchorMin = row.anchorMax = new Vector2(0f, 1f);
            row.pivot = new Vector2(0f, 1f);
            // Rows start below the top padding and the tab strip. For example, row 2 sits at y =
            // -(2·18) - 12 - 22 = -70.
            row.anchoredPosition = new Vector2(Padding, -(index * RowHeight) - Padding - TabHeight);
            row.sizeDelta = new Vector2(PanelWidth - Padding * 2f, RowHeight);
            return row;
        }

        void Text(int index, string content)
        {
            RectTransform row = RowRect(index);
            TextMeshProUGUI text = UiFactory.Text(row, font, fontSize, content,
                TextAlignmentOptions.Left);
            text.raycastTarget = false;
        }

        void Columns(int index, string label, string[] values)
        {
            RectTransform row = RowRect(index);
            int count = values == null ? 0 : values.Length;

            // The label takes whatever the columns do not.
            RectTransform labelRect = UiFactory.Rect("Label", row);
            labelRect.anchorMin = labelRect.anchorMax = new Vector2(0f, 0.5f);
            labelRect.pivot = new Vector2(0f, 0.5f);
            labelRect.anchoredPosition = Vector2.zero;
            // The label's width is the row width minus the columns. For example, with a row width
            // of 476 and 3 columns, the label gets 476 - 300 = 176.
            labelRect.sizeDelta = new Vector2(row.sizeDelta.x - count * ColumnWidth, RowHeight);
            TextMeshProUGUI labelText = UiFactory.Text(labelRect, font, fontSize, label,
                TextAlignmentOptions.Left);
            // Long labels are cut short with an ellipsis rather than running under the columns.
            labelText.overflowMode = TextOverflowModes.Ellipsis;

            if (values == null) return;

            // Right-aligned, so the figures line up.
            float cell = ColumnWidth;
            for (int i = 0; i < values.Length; i++)
            {
                RectTransform column = UiFactory.Rect(string.Format("Col {0}", i), row);
                column.anchorMin = column.anchorMax = new Vector2(1f, 0.5f);
                column.pivot = new Vector2(1f, 0.5f);
                // Columns are anchored at the row's right edge, with the last value flush right
                // and each earlier value one ColumnWidth further left. For 3 values, the x
                // positions are -200, -100 and 0.
                column.anchoredPosition = new Vector2(-(values.Length - 1 - i) * cell, 0f);
                column.sizeDelta = new Vector2(cell, RowHeight);
                TextMeshProUGUI text = UiFactory.Text(column, font, fontSize, values[i],
                    TextAlignmentOptions.Right);
                text.raycastTarget = false;
            }
        }
    }
}
