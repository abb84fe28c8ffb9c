using System;
using System.Collections.Generic;
using SelroVan.Game;
using SelroVan.Net;
using SelroVan.Rules.Items;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SelroVan.UI
{
    /// <summary>The backpack window: a list of every carried item, grouped under headings, with
    /// containers whose rows can be folded away. A row dragged onto a container, the equipment
    /// panel or the world stores, equips or drops the item.</summary>
    [AddComponentMenu("SelroVan/Inventory Window")]
    public class InventoryWindow : MonoBehaviour, IClientSession
    {
        public const float PanelWidth = 300f;
        public const float RowHeight = 24f;
        public const float IconSize = 20f;
        public const float Padding = 10f;
        public const float TitleHeight = 24f;
        public const float ContentInset = 18f;
        public const float IndentWidth = 14f;
        /// <summary>
        /// Headings take a slot too, so items plus headings never exceed this.
        /// </summary>
        public const int MaxRows = 18;

        /// <summary>
        /// Holds the most recently enabled window; OnDisable clears it only if it still points
        /// here.
        /// </summary>
        static InventoryWindow instance;
        /// <summary>
        /// The last list from the server, in its order; Dress expects each container's contents to
        /// follow it with a greater Depth.
        /// </summary>
        InventoryItemRow[] rows = Array.Empty<InventoryItemRow>();
        readonly List<InventoryRowView> pool = new List<InventoryRowView>();
        /// <summary>
        /// Handles of folded containers; it persists across responses and is cleared only by
        /// BeginSession.
        /// </summary>
        readonly HashSet<int> collapsed = new HashSet<int>();

        [SerializeField] RectTransform panel;
        [SerializeField] TextMeshProUGUI title;
        [SerializeField] TextMeshProUGUI money;
        [SerializeField] RectTransform rowHolder;
        [SerializeField] TextMeshProUGUI footer;
        [SerializeField] TMP_FontAsset font;
        [SerializeField] float fontSize = 16f;
        [SerializeField] Sprite frameArt;

        bool open;

        /// <summary>
        /// Fields are set before Construct because Line reads font and fontSize.
        /// </summary>
        public static InventoryWindow Build(Transform parent, TMP_FontAsset font, float fontSize = 16f, Sprite frameArt = null)
        {
            var go = new GameObject("Inventory Window", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var window = go.AddComponent<InventoryWindow>();
            window.font = font;
            window.fontSize = fontSize;
            window.frameArt = frameArt;
            window.Construct();
            return window;
        }

        /// <summary>
        /// Stretches over the parent and pins the panel to the top-right, inset by Padding; it
        /// starts hidden at a provisional height of 96 until the first Dress.
        /// </summary>
        void Construct()
        {
            var self = (RectTransform)transform;
            self.anchorMin = Vector2.zero;
            self.anchorMax = Vector2.one;
            self.offsetMin = Vector2.zero;
            self.offsetMax = Vector2.zero;

            panel = UiFactory.Rect("Panel", self);
            panel.anchorMin = panel.anchorMax = new Vector2(1f, 1f);
            panel.pivot = new Vector2(1f, 1f);
            panel.anchoredPosition = new Vector2(-Padding, -Padding);
            panel.sizeDelta = new Vector2(PanelWidth, 96f);
            UiFactory.Panel(panel, UiFactory.Backing, null);
            UiFactory.Frame(panel, frameArt);
            UiFactory.Draggable(panel, "inventory");

            title = Line("Title", "Inventory");
            money = Line("Money", "");
            footer = Line("Footer", "");
            money.color = UiFactory.Accent;
            footer.color = UiFactory.Quiet;

            rowHolder = UiFactory.Rect("Rows", panel);
            rowHolder.anchorMin = rowHolder.anchorMax = new Vector2(0f, 1f);
            rowHolder.pivot = new Vector2(0f, 1f);
            rowHolder.anchoredPosition = Vector2.zero;
            rowHolder.sizeDelta = new Vector2(PanelWidth, 0f);
            panel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Place later moves text.transform.parent, so it assumes this rect is the parent of the
        /// returned text.
        /// </summary>
        TextMeshProUGUI Line(string name, string content)
        {
            var rect = UiFactory.Rect(name, panel);
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            return UiFactory.Text(rect, font, fontSize, content,
                TextAlignmentOptions.TopLeft, false);
        }

        void OnEnable() { instance = this; BeginSession(); }

        /// <summary>
        /// ReplaceHandler lets this run again without registering a second handler; old rows and
        /// folds are cleared and the window is closed.
        /// </summary>
        public void BeginSession()
        {
            NetworkClient.ReplaceHandler<InventoryResponse>(OnInventory, requireAuthentication: false);
            rows = Array.Empty<InventoryItemRow>();
            collapsed.Clear();
            Close();
        }

        void OnDisable()
        {
            if (instance == this) instance = null;
            NetworkClient.UnregisterHandler<InventoryResponse>();
        }

        void Update()
        {
            // Without a connected client and a local player the window closes and ignores keys.
            bool playing = NetworkClient.active && NetworkClient.localPlayer != null;
            if (!playing)
            {
                if (open) Close();
                return;
            }
            if (KeyboardFocus.IsTyping) return;
            if (Keyboard.current != null && Keyboard.current.iKey.wasPressedThisFrame)
            {
                if (open) Close();
                else
                {
                    Open();
                }
            }
        }

        void Open()
        {
            open = true;
            if (panel != null) panel.gameObject.SetActive(true);
            Ask();
        }

        void Close()
        {
            open = false;
            if (panel != null) panel.gameObject.SetActive(false);
        }

        /// <summary>Requests the current inventory from the server.</summary>
        static void Ask()
        {
            if (NetworkClient.isConnected)
                NetworkClient.Send(default(InventoryRequest));
        }

        void OnInventory(InventoryResponse message)
        {
            // A null item list is treated as empty, so Dress hides every row.
            rows = message.Items ?? Array.Empty<InventoryItemRow>();
            Dress(message);
        }

        void Dress(InventoryResponse message)
        {
            if (panel == null) return;
            money.text = message.Gold + " gold  ·  " + message.Silver + " silver";
            footer.text = message.Count + "/" + message.MaxCount + " items   "
                + (message.Weight / 10) + "/" + (message.MaxWeight / 10) + " lb";

            int used = 0;
            // Rows start below the title and money lines: -(10 + 24·2) = -58.
            float y = -(Padding + TitleHeight * 2f);
            int heading = -1;
            // Depth of the folded container whose contents are being skipped; -1 means nothing is
            // skipped.
            int hidingBelow = -1;
            foreach (var row in rows)
            {
                if (hidingBelow >= 0)
                {
                    // Deeper rows are inside the folded container; the first row at its depth or
                    // shallower ends the skip.
                    if (row.Depth > hidingBelow) continue;
                    hidingBelow = -1;
                }
                if (used >= MaxRows) break;
                // A top-level row whose Group differs from the last heading starts a new heading;
                // groups 1,1,2 give two headings and five used slots.
                if (row.Depth == 0 && row.Group != heading)
                {
                    heading = row.Group;
                    ViewAt(used++).ShowHeading(InventoryListing.NameOf((InventoryGroup)row.Group), y);
                    y -= RowHeight;
                    // If the heading filled the last slot, its first item is not shown.
                    if (used >= MaxRows) break;
                }
                var view = ViewAt(used++);
                bool closed = row.IsContainer && collapsed.Contains(row.Handle);
                view.Show(row, y, closed);
                // The container row itself is still shown; only its contents are skipped.
                if (closed) hidingBelow = row.Depth;
                y -= RowHeight;
            }
            // Unused views stay in the pool hidden, so they are reused next time.
            for (int i = used; i < pool.Count; i++) pool[i].Hide();

            // The two extra rows cover the money line and the footer; with used = 3 the height is
            // 20 + 24 + 120 = 164.
            float height = Padding * 2f + TitleHeight + RowHeight * (used + 2);
            panel.sizeDelta = new Vector2(PanelWidth, height);
            Layout(height);
        }

        void Layout(float height)
        {
            Place(title, -Padding, TitleHeight);
            Place(money, -(Padding + TitleHeight), TitleHeight);
            // The footer is placed from the bottom: at height 164 it sits at -130, just below the
            // last row.
            Place(footer, -(height - Padding - TitleHeight), TitleHeight);
        }

        void Place(TextMeshProUGUI text, float y, float lineHeight)
        {
            var rect = (RectTransform)text.transform.parent;
            rect.anchoredPosition = new Vector2(ContentInset, y);
            rect.sizeDelta = new Vector2(PanelWidth - ContentInset * 2f, lineHeight);
        }

        /// <summary>
        /// Grows the pool lazily up to the index; views are never destroyed.
        /// </summary>
        InventoryRowView ViewAt(int index)
        {
            while (pool.Count <= index) pool.Add(InventoryRowView.Build(this, rowHolder, font, fontSize));
            return pool[index];
        }

        /// <summary>Opens or folds one container's lines.</summary>
        public void ToggleFold(int handle)
        {
            // Remove returns false when the handle was absent, so one call either opens or folds.
            if (!collapsed.Remove(handle)) collapsed.Add(handle);
            // The list is redrawn from a new server response, not from the cached rows.
            Ask();
        }

        /// <summary>Asks the server to equip the item.</summary>
        public static void Equip(int handle)
        {
            if (NetworkClient.isConnected)
                NetworkClient.Send(new InventoryEquipRequest { Handle = handle });
        }

        /// <summary>Where a drag of one of these rows ended. Dropped on another container row it
        /// goes into it; dropped on the equipment panel it is equipped; dropped over any other part
        /// of the interface nothing happens; dropped anywhere else it goes on the ground.</summary>
        public void Released(int handle, PointerEventData pointer)
        {
            if (!NetworkClient.isConnected) return;
            var hits = new List<RaycastResult>();
            UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointer, hits);
            // Hits are read front to back and the first decisive one wins.
            foreach (var hit in hits)
            {
                var row = hit.gameObject.GetComponentInParent<InventoryRowView>();
                // The dragged row itself never counts as a target, so releasing over it ends up in
                // the Canvas check below and does nothing.
                if (row != null && row.IsContainer && row.Handle != handle)
                {
                    NetworkClient.Send(new InventoryStoreRequest { Handle = handle, ContainerHandle = row.Handle });
                    return;
                }
                if (EquipmentPanel.IsOver(hit.gameObject)) { Equip(handle); return; }
                // Any other hit on interface elements cancels the drop.
                if (hit.gameObject.GetComponentInParent<Canvas>() != null) return;
            }
            // Only a release with no decisive UI hit reaches here and drops the item.
            NetworkClient.Send(new InventoryDropRequest { Handle = handle });
        }
    }
}
