using System.Collections.Generic;
using SelroVan.Game;
using SelroVan.Net;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace SelroVan.UI
{
    /// <summary>
    /// The right-click menu for an inventory item. The rows come from the server;
    /// choosing a row sends that row's action id back along with the handle of
    /// the item.
    /// </summary>
    public class ItemContextMenu : MonoBehaviour, IClientSession
    {
        [SerializeField] private TMP_FontAsset font;
        [SerializeField] private float fontSize = 15f;

        [SerializeField] private RectTransform blocker;
        [SerializeField] private RectTransform panel;
        [SerializeField] private RectTransform submenu;
        [SerializeField] private TextMeshProUGUI title;

        internal static readonly Color RowNormal = new Color(1f, 1f, 1f, 0f);
        internal static readonly Color RowHot = new Color(1f, 1f, 1f, 0.12f);
        private static readonly Color Greyed = new Color(0.55f, 0.58f, 0.62f, 1f);
        private static readonly Color Live = new Color(0.9f, 0.92f, 0.95f, 1f);
        private static readonly Color TitleColour = new Color(0.72f, 0.78f, 0.86f, 1f);

        private const float PanelWidth = 210f;
        private const float SubmenuWidth = 250f;
        private const float RowHeight = 22f;
        private const float TitleHeight = 24f;
        private const float Padding = 6f;
        private const float ReasonGap = 6f;

        private static ItemContextMenu instance;
        private int handle;
        private Vector2 openAt;

        internal RectTransform Panel { get { return panel; } }

        public static bool IsOpen
        {
            get { return instance != null && instance.panel != null && instance.panel.gameObject.activeInHierarchy; }
        }

        /// <summary>Create the menu inside the given canvas root.</summary>
        public static ItemContextMenu Build(Transform parent, TMP_FontAsset font, float fontSize = 15f)
        {
            GameObject host = new GameObject("Item Context Menu", typeof(RectTransform));
            host.transform.SetParent(parent, false);

            ItemContextMenu menu = host.AddComponent<ItemContextMenu>();
            menu.font = font;
            menu.fontSize = fontSize;
            menu.Construct();

            instance = menu;
            return menu;
        }

        /// <summary>
        /// Ask the server what may be done with an item, and show the answer where
        /// it was pointed.
        /// </summary>
        public static void Open(int handle, Vector2 screenPosition)
        {
            if (instance == null)
            {
                return;
            }
            // Without a connection nothing is requested, and whatever menu is already open stays
            // as it is.
            if (!NetworkClient.isConnected)
            {
                return;
            }

            // The handle and position are stored before sending, because the answer arrives later
            // through Show and must be matched and placed against them.
            instance.handle = handle;
            instance.openAt = screenPosition;
            NetworkClient.Send(new ItemMenuRequest { Handle = handle });
        }

        public static void Close()
        {
            if (instance != null)
            {
                instance.Hide();
            }
        }

        /// <summary>
        /// Called by the protocol handler with the rows the server sent.
        /// </summary>
        public static void Show(ItemMenuResponse response)
        {
            if (instance == null)
            {
                return;
            }
            // Each Open overwrites the handle, so only the answer to the latest request is drawn.
            // After Hide the handle is 0, so late answers are dropped unless they carry handle 0.
            if (response.Handle != instance.handle)
            {
                // An answer for an item this menu is no longer asking about.
                return;
            }

            // An empty answer closes the menu rather than showing a bare title with no rows.
            if (response.Rows == null || response.Rows.Length == 0)
            {
                instance.Hide();
                return;
            }

            instance.Draw(response);
        }

        private void Construct()
        {
            RectTransform root = UiFactory.Stretch((RectTransform)transform);
            root.anchorMin = Vector2.zero;
            root.anchorMax = Vector2.one;

            blocker = UiFactory.Stretch(UiFactory.Rect("Blocker", transform));
            UiFactory.Panel(blocker, new Color(0f, 0f, 0f, 0f)).raycastTarget = true;
            // The blocker covers the whole canvas with an invisible raycast target, so a click
            // anywhere outside the rows reaches the dismisser and closes the menu.
            blocker.gameObject.AddComponent<ItemMenuDismisser>().Menu = this;

            // The panel and submenu both hang from the blocker's top-left corner with the same
            // anchors and pivot, so one anchoredPosition can be derived from the other.
            panel = UiFactory.Rect("Panel", blocker);
            panel.anchorMin = new Vector2(0f, 1f);
            panel.anchorMax = new Vector2(0f, 1f);
            panel.pivot = new Vector2(0f, 1f);
            UiFactory.Panel(panel, UiFactory.Backing);

            title = UiFactory.Text(panel, font, fontSize, "", TextAlignmentOptions.Left);
            RectTransform titleRect = (RectTransform)title.transform;
            titleRect.anchorMin = new Vector2(0f, 1f);
            titleRect.anchorMax = new Vector2(1f, 1f);
            titleRect.pivot = new Vector2(0f, 1f);
            titleRect.offsetMin = new Vector2(Padding, -TitleHeight);
            titleRect.offsetMax = new Vector2(-Padding, 0f);
            title.color = TitleColour;

            submenu = UiFactory.Rect("Magic", blocker);
            submenu.anchorMin = new Vector2(0f, 1f);
            submenu.anchorMax = new Vector2(0f, 1f);
            submenu.pivot = new Vector2(0f, 1f);
            UiFactory.Panel(submenu, UiFactory.Backing);

            // The menu is built hidden, and the first answer from the server shows it.
            Hide();
        }

        internal void Hide()
        {
            if (blocker != null)
            {
                blocker.gameObject.SetActive(false);
            }
            if (submenu != null)
            {
                submenu.gameObject.SetActive(false);
            }
            // Clearing the handle makes any answer still in flight for the old item fail the check
            // in Show, and makes Choose send nothing until Open is called again.
            handle = 0;
        }

        public void BeginSession()
        {
            // ReplaceHandler is used so that a new session, or enabling this object again, swaps
            // the handler in place rather than registering it a second time.
            NetworkClient.ReplaceHandler<ItemMenuResponse>(OnItemMenu, false);
            // A menu left open from an earlier session must not stay open.
            Hide();
        }

        private void Awake()
        {
            instance = this;
        }

        private void OnEnable()
        {
            instance = this;
            BeginSession();
        }

        private void OnDisable()
        {
            // A different menu may have claimed the static instance since this one woke, and it
            // must not be cleared here.
            if (instance == this)
            {
                instance = null;
            }
            // The handler is removed together with the instance, so answers arriving while
            // disabled are not routed to a menu that cannot draw them.
            NetworkClient.UnregisterHandler<ItemMenuResponse>();
        }

        private void OnItemMenu(ItemMenuResponse response)
        {
            Show(response);
        }

        private void Draw(ItemMenuResponse response)
        {
            Clear(panel);
            Clear(submenu);
            title.text = response.Title ?? "";

            // Magic rows go into a submenu; the rest are listed directly.
            List<ItemMenuRow> main = new List<ItemMenuRow>();
            List<ItemMenuRow> kinds = new List<ItemMenuRow>();
            foreach (ItemMenuRow row in response.Rows)
            {
                if (row.Magic)
                {
                    kinds.Add(row);
                }
                else
                {
                    main.Add(row);
                }
            }

            // Rows are stacked downward from below the title. With one Magic row and two plain
            // rows, y ends at -24 - 3*22 = -90, and the panel is 90 + 6 = 96 tall.
            float y = -TitleHeight;
            if (kinds.Count > 0)
            {
                // The submenu row always comes first, above the plain rows.
                AddSubmenuRow(panel, y, kinds);
                y -= RowHeight;
            }
            foreach (ItemMenuRow row in main)
            {
                AddRow(panel, y, row, PanelWidth);
                y -= RowHeight;
            }

            panel.sizeDelta = new Vector2(PanelWidth, -y + Padding);
            // The blocker is activated before Place runs, and any submenu from a previous answer
            // is hidden.
            blocker.gameObject.SetActive(true);
            submenu.gameObject.SetActive(false);
            Place(panel, openAt, PanelWidth, -y + Padding);
        }

        private static void Clear(RectTransform holder)
        {
            // Children are walked from last to first so that indexes stay valid. Destroy takes
            // effect at the end of the frame, so the new rows are added next to the old ones until
            // then.
            for (int i = holder.childCount - 1; i >= 0; i--)
            {
                Transform child = holder.GetChild(i);
                if (child.name == "Text")
                {
                    continue;
                }
                Destroy(child.gameObject);
            }
        }

        private void AddRow(RectTransform holder, float y, ItemMenuRow row, float width)
        {
            RectTransform rect = UiFactory.Rect("Row " + row.Label, holder);
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            // Rows stretch across the holder's width, and the width argument does not affect their
            // size. The offsets take the band from y down to y - RowHeight.
            rect.offsetMin = new Vector2(0f, y - RowHeight);
            rect.offsetMax = new Vector2(0f, y);

            Image highlight = UiFactory.Panel(rect, RowNormal);
            highlight.raycastTarget = true;

            TextMeshProUGUI label = UiFactory.Text(rect, font, fontSize, row.Label, TextAlignmentOptions.Left);
            RectTransform labelRect = (RectTransform)label.transform;
            labelRect.offsetMin = new Vector2(Padding * 2f, 0f);
            labelRect.offsetMax = new Vector2(-Padding, 0f);
            label.color = row.Enabled ? Live : Greyed;

            // The reason sits beside the label rather than below it, so a ghosted row
            // takes the height of any other.
            if (!row.Enabled && !string.IsNullOrEmpty(row.Reason))
            {
                // The reason is right-aligned in the same rect as the left-aligned label. Both
                // share the row height, and a long label can overlap the reason.
                TextMeshProUGUI reason = UiFactory.Text(rect, font, fontSize * 0.8f, row.Reason, TextAlignmentOptions.Right);
                RectTransform reasonRect = (RectTransform)reason.transform;
                reasonRect.offsetMin = new Vector2(Padding * 2f, 0f);
                reasonRect.offsetMax = new Vector2(-Padding, 0f);
                reason.color = Greyed;
            }

            ItemMenuRowView view = rect.gameObject.AddComponent<ItemMenuRowView>();
            view.Menu = this;
            view.Background = highlight;
            // A greyed row still gets a view, so it can take hover colouring checks and swallow
            // clicks.
            view.Enabled = row.Enabled;
            view.Action = row.Action;
        }

        /// <summary>
        /// A row that opens further rows. Nothing is sent; the rows it opens are the
        /// rows the server already sent.
        /// </summary>
        private void AddSubmenuRow(RectTransform holder, float y, List<ItemMenuRow> rows)
        {
            RectTransform rect = UiFactory.Rect("Row Magic", holder);
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.offsetMin = new Vector2(0f, y - RowHeight);
            rect.offsetMax = new Vector2(0f, y);

            Image highlight = UiFactory.Panel(rect, RowNormal);
            highlight.raycastTarget = true;

            TextMeshProUGUI label = UiFactory.Text(rect, font, fontSize, "Magic  >", TextAlignmentOptions.Left);
            RectTransform labelRect = (RectTransform)label.transform;
            labelRect.offsetMin = new Vector2(Padding * 2f, 0f);
            labelRect.offsetMax = new Vector2(-Padding, 0f);
            label.color = Live;

            ItemMenuRowView view = rect.gameObject.AddComponent<ItemMenuRowView>();
            view.Menu = this;
            view.Background = highlight;
            view.Enabled = true;
            // Action 0 is never sent from this row, because a click on a row with OpensSubmenu set
            // opens the submenu and returns before Choose.
            view.Action = 0;
            view.OpensSubmenu = rows;
            // RowY is stored so the submenu can line up with this row's top edge. It is 0 or
            // below, measured from the panel's top.
            view.RowY = y;
        }

        internal void OpenSubmenu(List<ItemMenuRow> rows, float rowY)
        {
            Clear(submenu);
            // The submenu has no title, so its rows start at its top edge.
            float y = 0f;
            foreach (ItemMenuRow row in rows)
            {
                AddRow(submenu, y, row, SubmenuWidth);
                y -= RowHeight;
            }
            submenu.sizeDelta = new Vector2(SubmenuWidth, -y + Padding);

            // Beside the chosen row, not over it. Covering the parent row would keep
            // the pointer over it, and nothing would be chosen.
            submenu.anchoredPosition = panel.anchoredPosition + new Vector2(PanelWidth, rowY);
            // The submenu is placed first and clamped afterwards. If it is flipped left by its own
            // width, it overlaps the panel rather than the row's right edge.
            KeepOnScreen(submenu, SubmenuWidth, -y + Padding);
            submenu.gameObject.SetActive(true);
        }

        internal void CloseSubmenu()
        {
            if (submenu != null)
            {
                submenu.gameObject.SetActive(false);
            }
        }

        internal void Choose(byte action)
        {
            if (NetworkClient.isConnected && handle != 0)
            {
                NetworkClient.Send(new InventoryActionRequest { Handle = handle, Action = action });
            }
            // The menu closes after any choice, even when nothing was sent because the connection
            // or the handle was gone.
            Hide();
        }

        /// <summary>
        /// Position the menu at the pointer, keeping it on the screen rather than
        /// clipping a row.
        /// </summary>
        private void Place(RectTransform rect, Vector2 screenPosition, float width, float height)
        {
            RectTransform container = (RectTransform)blocker.parent;
            Vector2 local;
            // A null camera suits a screen-space overlay canvas. The result is relative to the
            // container's pivot, not to its corner.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(container, screenPosition, null, out local);

            // The panel's own coordinates are taken from the container's top-left corner.
            Vector2 origin = new Vector2(container.rect.xMin, container.rect.yMax);
            // An example: a container 1920×1080 with a centred pivot has origin (-960, 540). A
            // pointer at local (0, 0) gives anchoredPosition (960, -540).
            rect.anchoredPosition = local - origin;

            KeepOnScreen(rect, width, height);
        }

        /// <summary>
        /// Keep a rect hung from its parent's top-left corner on the parent: one that would
        /// cross the right or the bottom edge opens the other way from where it was put.
        /// </summary>
        internal static void KeepOnScreen(RectTransform rect, float width, float height)
        {
            RectTransform container = (RectTransform)rect.parent;
            Vector2 p = rect.anchoredPosition;

            // The x value runs right from the left edge. A menu that would cross the right edge is
            // moved to open leftward from the pointer, or from the edge for a point beyond it (a
            // tip beside a row that runs off the screen).
            if (p.x + width > container.rect.width)
            {
                p.x = Mathf.Min(p.x, container.rect.width) - width;
            }
            // The y value is 0 at the top and negative downward. A menu that would cross the
            // bottom is moved up by its height so it ends at the pointer. Neither flip re-checks
            // the opposite edge.
            if (p.y - height < -container.rect.height)
            {
                p.y += height;
            }
            rect.anchoredPosition = p;
        }
    }

    /// <summary>Closes the menu when a click lands outside it.</summary>
    public class ItemMenuDismisser : MonoBehaviour, IPointerClickHandler
    {
        public ItemContextMenu Menu;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Menu != null)
            {
                Menu.Hide();
            }
        }
    }

    /// <summary>One selectable row of an item menu.</summary>
    public class ItemMenuRowView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public ItemContextMenu Menu;
        public Image Background;
        public bool Enabled;
        public byte Action;

        /// <summary>Rows of the submenu this row opens, if it opens one.</summary>
        public List<ItemMenuRow> OpensSubmenu;
        public float RowY;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Greyed rows never light up, although they still reach the submenu handling below.
            if (Background != null && Enabled)
            {
                Background.color = ItemContextMenu.RowHot;
            }
            if (Menu == null)
            {
                return;
            }
            // A submenu is opened on hover, so its rows can be reached with the pointer.
            if (OpensSubmenu != null)
            {
                Menu.OpenSubmenu(OpensSubmenu, RowY);
                return;
            }
            // Moving off a submenu back onto a normal row closes it again.
            if (transform.parent == Menu.Panel)
            {
                Menu.CloseSubmenu();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (Background != null)
            {
                Background.color = ItemContextMenu.RowNormal;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Menu == null)
            {
                return;
            }
            // A greyed row names the action and the reason, and does nothing.
            if (!Enabled)
            {
                return;
            }
            // A click opens the submenu as well as a hover, for touch input, where hover may never
            // arrive.
            if (OpensSubmenu != null)
            {
                Menu.OpenSubmenu(OpensSubmenu, RowY);
                return;
            }
            Menu.Choose(Action);
        }
    }

    /// <summary>
    /// Reports a press held for half a second, so on a touch screen the menu can
    /// be opened without a mouse. The threshold is timed against a settable
    /// clock so tests do not have to wait out the wall clock.
    /// </summary>
    public sealed class LongPress : MonoBehaviour,
        IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IBeginDragHandler
    {
        public const float Duration = 0.5f;

        public System.Func<float> Clock = () => Time.unscaledTime;
        public event System.Action<Vector2> Held;

        /// <summary>Whether the last press was completed as a hold rather than tapped.</summary>
        public bool Consumed { get; private set; }

        private bool down;
        private float downAt;
        private Vector2 downPosition;

        public void OnPointerDown(PointerEventData eventData)
        {
            // Consumed is reset on every press, on desktop too, so a caller reading it after
            // release sees only this press.
            Consumed = false;
            if (!PhoneMode.Enabled)
            {
                // On a desktop the right button is already how this menu is reached.
                return;
            }
            down = true;
            downAt = Clock();
            // The held event reports where the press started, not where the finger is now.
            downPosition = eventData.position;
        }

        public void OnPointerUp(PointerEventData eventData) { down = false; }
        public void OnPointerExit(PointerEventData eventData) { down = false; }
        /// <summary>
        /// Lifting, leaving the row or starting a drag cancels the hold, so scrolling a list does
        /// not open the menu.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData) { down = false; }

        private void Update()
        {
            if (!down)
            {
                return;
            }
            // With the default clock, pausing through timeScale does not stretch the threshold.
            if (Clock() - downAt < Duration)
            {
                return;
            }
            // Once per press. Without this the menu would reopen every frame the
            // finger stayed down.
            down = false;
            Consumed = true;
            Held?.Invoke(downPosition);
        }

        /// <summary>
        /// Attach to a row and return it. A row that already has one is not given a
        /// second, which would fire the hold twice.
        /// </summary>
        public static LongPress On(GameObject go)
        {
            LongPress existing = go.GetComponent<LongPress>();
            // Returning an existing component also means earlier Held subscribers stay attached,
            // so callers should not subscribe again on every call.
            return existing != null ? existing : go.AddComponent<LongPress>();
        }
    }
}
