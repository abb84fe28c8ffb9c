/*
 * Runs a client-side score panel that asks the server for a score sheet when the B key opens it,
 * then draws the reply as text rows and percentage bars. Build creates the object and sets font
 * and frame art, and Construct lays out a hidden panel with an empty row holder. OnEnable calls
 * BeginSession, which installs the ScoreResponse handler, drops any earlier sheet and closes the
 * panel. Open only sends a request; the panel becomes visible when OnSheet receives a reply while
 * still open. Draw then rebuilds every row from scratch.
 */
using SelroVan.Game;
using SelroVan.Net;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

namespace SelroVan.UI
{
    /// <summary>
    /// The Score window: the commander's combat strategy and what it means right now for
    /// offence, defence and armour per unit type.
    ///
    /// Client half only: every time the window opens, it sends a ScoreRequest. It draws the
    /// ScoreResponse that comes back.
    /// </summary>
    public class ScoreWindow : MonoBehaviour, IClientSession
    {
        public const float PanelWidth = 363f;
        public const float RowHeight = 20f;
        public const float Padding = 12f;
        public const float BarWidth = 130f;
        public const float BarHeight = 8f;

        [SerializeField] private RectTransform panel;
        [SerializeField] private RectTransform rowHolder;
        [SerializeField] private TMP_FontAsset font;
        [SerializeField] private Sprite frameArt;
        [SerializeField] private float fontSize = 14f;

        private bool open;
        private ScoreResponse sheet;
        private bool hasSheet;

        public static ScoreWindow Build(
            Transform parent, TMP_FontAsset font, float fontSize = 14f, Sprite frameArt = null)
        {
            var go = new GameObject("Score Window", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var window = go.AddComponent<ScoreWindow>();
            window.font = font;
            window.fontSize = fontSize;
            window.frameArt = frameArt;
            // Construct runs after the fields are set because it passes frameArt to the frame it
            // builds.
            window.Construct();
            return window;
        }

        private void Construct()
        {
            var self = (RectTransform)transform;
            self.anchorMin = Vector2.zero;
            self.anchorMax = Vector2.one;
            self.offsetMin = Vector2.zero;
            self.offsetMax = Vector2.zero;

            // Right-hand side of the screen.
            panel = UiFactory.Rect("Panel", self);
            // With the anchor and pivot both at the right middle and x at -Padding, the panel's
            // right edge sits 12 units in from the screen edge, centred vertically.
            panel.anchorMin = panel.anchorMax = new Vector2(1f, 0.5f);
            panel.pivot = new Vector2(1f, 0.5f);
            panel.anchoredPosition = new Vector2(-Padding, 0f);
            // This four-row height holds only until the first Draw, which sizes the panel to its
            // content.
            panel.sizeDelta = new Vector2(PanelWidth, RowHeight * 4);
            UiFactory.Panel(panel, UiFactory.Backing);
            UiFactory.Frame(panel, frameArt);
            UiFactory.Draggable(panel, "score");

            rowHolder = UiFactory.Rect("Rows", panel);
            rowHolder.anchorMin = rowHolder.anchorMax = new Vector2(0f, 1f);
            rowHolder.pivot = new Vector2(0f, 1f);
            rowHolder.anchoredPosition = Vector2.zero;
            rowHolder.sizeDelta = new Vector2(PanelWidth, 0f);

            panel.gameObject.SetActive(false);
        }

        private void OnEnable() => BeginSession();

        public void BeginSession()
        {
            // Replacing rather than registering means a repeat call swaps in this handler instead
            // of adding a second one. The false argument lets the reply be handled without
            // requiring authentication.
            NetworkClient.ReplaceHandler<ScoreResponse>(OnSheet, false);
            // A sheet from an earlier session is treated as gone.
            hasSheet = false;
            Close();
        }

        private void OnDisable()
        {
            if (NetworkClient.active) NetworkClient.UnregisterHandler<ScoreResponse>();
        }

        private void Update()
        {
            // Losing the connection or the local player hides the panel. A reply that arrives
            // afterwards is stored but not drawn.
            if (!NetworkClient.active || NetworkClient.localPlayer == null)
            {
                if (open) Close();
                return;
            }

            // B typed into a text field does not toggle the window.
            if (KeyboardFocus.IsTyping) return;
            var keyboard = Keyboard.current;
            if (keyboard != null && keyboard.bKey.wasPressedThisFrame)
            {
                // The same key both ways.
                if (open) Close(); else Open();
            }
        }

        private void Open()
        {
            open = true;
            // Nothing is shown yet. If no reply arrives, the window counts as open while hidden,
            // so the next B press only resets the flag.
            NetworkClient.Send(new ScoreRequest());
        }

        private void Close()
        {
            open = false;
            if (panel != null) panel.gameObject.SetActive(false);
        }

        private void OnSheet(ScoreResponse response)
        {
            sheet = response;
            hasSheet = true;
            // A reply received after Close is kept but not drawn.
            if (open) Draw();
        }

        private void Draw()
        {
            if (panel == null || !hasSheet) return;
            // This clears the previous rows. Unity's Destroy takes effect at the end of the frame.
            for (var i = rowHolder.childCount - 1; i >= 0; i--)
                Destroy(rowHolder.GetChild(i).gameObject);

            // Row count is 7 plus the number of entries. For example, 3 offence, 3 defence and 2
            // armour entries end with row = 15, so the panel is 24 + 15 × 20 = 324 tall.
            var row = 0;
            Text(row++, "Combat strategy: " + sheet.Strategy);
            row++;

            Text(row++, "-- Offense --");
            // A null list from the server draws as an empty section.
            foreach (var bar in sheet.Offense ?? System.Array.Empty<ScoreBarRow>()) Bar(row++, bar);
            row++;
            Text(row++, "-- Defense --");
            foreach (var bar in sheet.Defense ?? System.Array.Empty<ScoreBarRow>()) Bar(row++, bar);
            row++;
            Text(row++, "-- Armour --");
            foreach (var armour in sheet.Armour ?? System.Array.Empty<ArmourRow>()) Armour(row++, armour);

            rowHolder.sizeDelta = new Vector2(PanelWidth, row * RowHeight);
            panel.sizeDelta = new Vector2(PanelWidth, Padding * 2 + row * RowHeight);
            panel.gameObject.SetActive(true);
        }

        private RectTransform RowRect(int index)
        {
            var row = UiFactory.Rect("Row " + index, rowHolder);
            row.anchorMin = row.anchorMax = new Vector2(0f, 1f);
            row.pivot = new Vector2(0f, 1f);
            // Row i's top sits i × 20 + 12 below the panel's top. That top margin is one of the
            // two Padding amounts added to the panel height.
            row.anchoredPosition = new Vector2(Padding, -index * RowHeight - Padding);
            row.sizeDelta = new Vector2(PanelWidth - Padding * 2, RowHeight);
            return row;
        }

        /// <summary>
        /// raycastTarget is turned off so the text does not catch pointer events.
        /// </summary>
        private void Text(int index, string content) =>
            UiFactory.Text(RowRect(index), font, fontSize, content).raycastTarget = false;

        /// <summary>A label and a percentage bar. The bar has no fill when the value is zero or
        /// less.</summary>
        private void Bar(int index, ScoreBarRow bar)
        {
            var row = RowRect(index);
            // The label spans the whole row, and Fill places the bar at the row's right end inside
            // the same rect.
            UiFactory.Text(row, font, fontSize * 0.85f, bar.Label).raycastTarget = false;
            Fill(row, bar.Percent);
        }

        private void Armour(int index, ArmourRow armour)
        {
            var row = RowRect(index);
            UiFactory.Text(row, font, fontSize * 0.85f, armour.Category + ": " + armour.Description)
                .raycastTarget = false;
            Fill(row, armour.Percent);
        }

        private void Fill(RectTransform row, int percent)
        {
            var track = UiFactory.Rect("Track", row);
            track.anchorMin = track.anchorMax = new Vector2(1f, 0.5f);
            track.pivot = new Vector2(1f, 0.5f);
            track.anchoredPosition = Vector2.zero;
            track.sizeDelta = new Vector2(BarWidth, BarHeight);
            UiFactory.Panel(track, UiFactory.Backing).raycastTarget = false;
            // Only the dark track is drawn for zero or negative values.
            if (percent <= 0) return;

            var fill = UiFactory.Rect("Fill", track);
            fill.anchorMin = fill.anchorMax = new Vector2(0f, 0.5f);
            fill.pivot = new Vector2(0f, 0.5f);
            fill.anchoredPosition = Vector2.zero;
            // Values above 100 are clamped to a full bar. For example, 45 gives a fill 130 × 0.45
            // = 58.5 wide.
            fill.sizeDelta = new Vector2(BarWidth * Mathf.Clamp01(percent / 100f), BarHeight);
            UiFactory.Panel(fill, UiFactory.Control).raycastTarget = false;
        }
    }
}
