using SelroVan.Game;
using SelroVan.Net;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelroVan.UI
{
    /// <summary>
    /// One line of the inventory tree.
    ///
    /// Rows are reused rather than destroyed and rebuilt, so a redraw over a
    /// tree that may be arbitrarily deep does not churn objects.
    /// </summary>
    public class InventoryRowView : MonoBehaviour, IPointerClickHandler,
        IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private InventoryWindow window;
        private RectTransform rect;
        private Image background;
        private Image icon;
        private TextMeshProUGUI label;
        private TextMeshProUGUI twisty;

        public int Handle { get; private set; }
        public bool IsContainer { get; private set; }

        private bool canEquip;
        private bool heading;

        public static InventoryRowView Build(InventoryWindow window, RectTransform parent,
            TMP_FontAsset font, float fontSize)
        {
            var go = new GameObject("Row", typeof(RectTransform));
            go.transform.SetParent(parent, false);

            var row = go.AddComponent<InventoryRowView>();
            row.window = window;
            row.Construct(font, fontSize);
            return row;
        }

        private void Construct(TMP_FontAsset font, float fontSize)
        {
            rect = (RectTransform)transform;
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.sizeDelta = new Vector2(300f, 24f);

            // Kept fully clear: the background is only there to catch the
            // pointer, not to be seen.
            background = UiFactory.Panel(rect, UiFactory.Transparent, null);
            background.raycastTarget = true;

            twisty = Child("Twisty", font, fontSize, 14f);

            var iconRect = UiFactory.Rect("Icon", rect);
            iconRect.anchorMin = iconRect.anchorMax = new Vector2(0f, 0.5f);
            iconRect.pivot = new Vector2(0f, 0.5f);
            iconRect.sizeDelta = new Vector2(InventoryWindow.IconSize, InventoryWindow.IconSize);
            icon = UiFactory.Panel(iconRect, Color.white, null);
            icon.raycastTarget = false;
            icon.preserveAspect = true;

            label = Child("Label", font, fontSize, 300f);

            // On a touch screen, holding a row opens the item's menu, the way a mouse has a
            // button of its own for it; headings and empty rows have no item to ask about.
            LongPress.On(gameObject).Held += position =>
            {
                if (!heading && Handle != 0) ItemContextMenu.Open(Handle, position);
            };
        }

        private TextMeshProUGUI Child(string name, TMP_FontAsset font, float fontSize, float width)
        {
            var childRect = UiFactory.Rect(name, rect);
            childRect.anchorMin = childRect.anchorMax = new Vector2(0f, 0.5f);
            childRect.pivot = new Vector2(0f, 0.5f);
            childRect.sizeDelta = new Vector2(width, 24f);
            return UiFactory.Text(childRect, font, fontSize, "", TextAlignmentOptions.Left, false);
        }

        /// <summary>
        /// The caller passes the vertical offset for each row from the top of the list, since rows
        /// are anchored to the top-left corner.
        /// </summary>
        public void Show(InventoryItemRow row, float y, bool folded)
        {
            heading = false;

            // A reused row that now shows another item must not keep the old
            // item's tooltip; the hover starts over.
            if (Handle != row.Handle)
            {
                // This also covers a row that is recycled under a resting pointer. The delay
                // restarts so the new item's tip does not pop up at once.
                HideTip();
                if (inside)
                {
                    restingSince = Time.unscaledTime;
                }
            }

            detail = row.Detail;
            Handle = row.Handle;
            IsContainer = row.IsContainer;
            canEquip = row.CanEquip;
            gameObject.SetActive(true);

            // Indent by depth: a backpack inside a bag is two steps in.
            float indent = row.Depth * InventoryWindow.IndentWidth;

            rect.anchoredPosition = new Vector2(InventoryWindow.ContentInset, y);
            Move(twisty, indent);
            twisty.text = row.IsContainer ? (folded ? "+" : "-") : "";
            twisty.color = UiFactory.Quiet;

            float art = indent + 14f;
            ((RectTransform)icon.transform).anchoredPosition = new Vector2(art, 0f);

            // One picture for one kind; this row just borrows the sprite.
            var sprite = ItemArtLibrary.For(row.Vnum, (SelroVan.Rules.Items.ItemType)row.Type);
            icon.sprite = sprite;
            // When an item has no art, the icon is made invisible rather than shown as a white
            // square.
            icon.color = sprite != null ? Color.white : UiFactory.Transparent;
            Move(label, art + InventoryWindow.IconSize + 4f);
            label.text = row.Display;
            label.color = UiFactory.Ink;
            background.color = UiFactory.Transparent;
        }

        public void ShowHeading(string text, float y)
        {
            heading = true;
            HideTip();
            detail = null;
            // Handle 0 marks a row with no item; clicks, drags and tips all ignore it.
            Handle = 0;
            IsContainer = false;
            canEquip = false;

            gameObject.SetActive(true);
            rect.anchoredPosition = new Vector2(InventoryWindow.ContentInset, y);

            twisty.text = "";
            icon.color = UiFactory.Transparent;
            Move(label, 0f);
            label.text = text;
            label.color = UiFactory.Accent;
            background.color = UiFactory.Transparent;
        }

        public void Hide()
        {
            heading = false;
            Handle = 0;
            IsContainer = false;
            HideTip();
            detail = null;
            // Cleared by hand because a hidden row gets no pointer-exit event, and stale state
            // would start a tip when the row is reused.
            inside = false;

            // Unchanged -> untouched, so a redraw over a static tree is a
            // no-op for every row, not a rebuild.
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        private static void Move(TextMeshProUGUI text, float x)
        {
            var childRect = (RectTransform)text.transform.parent;
            childRect.anchoredPosition = new Vector2(x, 0f);
        }

        // ------------------------------------------------------------------
        //  Input -- handlers call straight into the window.
        // ------------------------------------------------------------------

        public void OnPointerClick(PointerEventData eventData)
        {
            // Headings and empty rows take no clicks at all.
            if (heading || Handle == 0) { return; }

            if (eventData.button == PointerEventData.InputButton.Right)
            {
                // Right-click opens the item's menu at the pointer; its rows come from the
                // server, and its Equip row equips.
                ItemContextMenu.Open(Handle, eventData.position);
                return;
            }

            if (eventData.button != PointerEventData.InputButton.Left) { return; }

            // The twisty is part of the row but is a plain graphic, not a
            // button of its own: a click left of the icon folds a container.
            if (IsContainer && window != null && LocalX(eventData) < IconStart())
            {
                window.ToggleFold(Handle);
            }
        }

        private float IconStart()
        {
            return ((RectTransform)icon.transform).anchoredPosition.x;
        }

        private float LocalX(PointerEventData eventData)
        {
            Vector2 point;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position,
                eventData.pressEventCamera, out point);
            return point.x;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (heading || Handle == 0) { return; }
            if (eventData.button != PointerEventData.InputButton.Left) { return; }

            // Hides any open tip first so it does not hang over the drag. The Dragging check then
            // keeps a new one from opening.
            HideTip();

            // The grabbed row stays put, dimmed, while a copy of its icon
            // follows the cursor.
            EnsureGhost();
            ghostIcon.sprite = icon.sprite;
            ghostIcon.color = icon.sprite != null ? new Color(1f, 1f, 1f, 0.85f) : UiFactory.Transparent;
            ghost.gameObject.SetActive(true);
            // A plain world position matches the cursor only on a screen-space overlay canvas,
            // where world units are pixels.
            ghost.position = eventData.position;

            label.color = UiFactory.Quiet;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (ghost != null && ghost.gameObject.activeSelf)
            {
                ghost.position = eventData.position;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // The ghost and label are reset before the guards, so an aborted drag never leaves a
            // stuck ghost or a dimmed row.
            if (ghost != null) { ghost.gameObject.SetActive(false); }
            label.color = UiFactory.Ink;

            if (heading || Handle == 0) { return; }
            if (eventData.button != PointerEventData.InputButton.Left) { return; }
            if (window == null) { return; }

            window.Released(Handle, eventData);
        }

        // ------------------------------------------------------------------
        //  The drag's proxy.
        //
        //  A second icon that follows the cursor, drawn last in the root
        //  canvas so no scroll mask or window layer can clip it. It is never
        //  reparented, and nothing inside the inventory tree moves while
        //  dragging.
        // ------------------------------------------------------------------

        private static RectTransform ghost;
        private static Image ghostIcon;

        private void EnsureGhost()
        {
            if (ghost != null) { return; }

            var canvas = GetComponentInParent<Canvas>();
            // Without a canvas there is no ghost, and OnBeginDrag would then fail on the null
            // reference.
            if (canvas == null) { return; }

            ghost = UiFactory.Rect("Drag Ghost", (RectTransform)canvas.rootCanvas.transform);
            ghost.sizeDelta = new Vector2(20f, 20f);
            ghost.pivot = new Vector2(0.5f, 0.5f);

            ghostIcon = UiFactory.Panel(ghost, Color.white, null);
            ghostIcon.raycastTarget = false;
            ghostIcon.preserveAspect = true;

            // Placed last among the root canvas's children, so it draws above every window built
            // before it.
            ghost.SetAsLastSibling();
            ghost.gameObject.SetActive(false);
        }

        /// <summary>
        /// Whether a drag is in progress, so no tooltip opens mid-drag.
        /// </summary>
        private bool Dragging => ghost != null && ghost.gameObject.activeSelf;

        // ------------------------------------------------------------------
        //  Hover tooltip.
        //
        //  Every row keeps the detail string it was sent and shows it once
        //  the pointer has rested on the row.
        // ------------------------------------------------------------------

        /// <summary>How long the pointer has to rest before the readout shows.</summary>
        private const float TipDelay = 1f;

        private string detail;
        private bool inside;
        private float restingSince;
        private bool showing;

        public void OnPointerEnter(PointerEventData eventData)
        {
            inside = true;
            restingSince = Time.unscaledTime;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            inside = false;
            HideTip();
        }

        private void Update()
        {
            // The showing flag keeps Show from being called again every frame once the tip is up.
            if (!inside || showing || Dragging) { return; }
            // Uses unscaled time, so pausing or slowing the game does not stall the tooltip.
            if (Time.unscaledTime - restingSince < TipDelay) { return; }
            ShowTip();
        }

        private void ShowTip()
        {
            if (TooltipLayer.Active == null) { return; }
            if (heading || Handle == 0 || string.IsNullOrEmpty(detail)) { return; }

            TooltipLayer.Active.Show(detail,
                (RectTransform)transform, this);
            // Marked as showing only when Show was actually called. Otherwise HideTip would send
            // Hide for a tip this row never opened.
            showing = true;
        }

        private void HideTip()
        {
            if (!showing) { return; }
            showing = false;

            if (TooltipLayer.Active != null)
            {
                // The row passes itself, so the layer can ignore a Hide from a row whose tip has
                // already been replaced.
                TooltipLayer.Active.Hide(this);
            }
        }

        private void OnDisable()
        {
            // A disabled row gets no exit event, so its hover and any tip are dropped here.
            inside = false;
            HideTip();
        }
    }
}
