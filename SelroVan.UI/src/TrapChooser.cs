/*
 * Shows a click-opened menu of trap rows for one slot and sends the chosen row's command to the
 * server. Build makes a single static instance holding a full-screen blocker, with a titled panel
 * inside it. Open asks TrapSkill for the rows at a level, rebuilds them under the title and places
 * the panel near the point, clamped against the right and bottom edges. Each row gets a
 * TrapChooserRowView that highlights on hover and calls back into Choose. A click on the blocker
 * outside the panel reaches TrapChooserDismisser, which hides the menu.
 */
using System.Collections.Generic;
using SelroVan.Game;
using SelroVan.Net;
using SelroVan.Rules.Combat;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelroVan.UI
{
    /// <summary>
    /// The picker for one trap slot -- a thin menu of rows for the traps your level has
    /// reached, with the locked ones greyed and the reason shown beside them.
    /// </summary>
    public class TrapChooser : MonoBehaviour
    {
        /// <summary>
        /// Panel width and row height are fixed; the panel's height grows with the row count.
        /// </summary>
        const float PanelWidth = 190f;
        const float RowHeight = 22f;
        const float TitleHeight = 22f;
        const float Padding = 4f;

        /// <summary>
        /// Fully transparent, so an unhovered row shows the panel backing beneath it.
        /// </summary>
        internal static readonly Color RowNormal = new Color(0f, 0f, 0f, 0f);
        internal static readonly Color RowHot = UiFactory.Active;

        static readonly Color Live = UiFactory.Ink;
        static readonly Color Greyed = UiFactory.Quiet;

        /// <summary>
        /// The most recently built chooser; the static Open, Close and IsOpen all act through it.
        /// </summary>
        static TrapChooser instance;

        [SerializeField] RectTransform blocker;
        [SerializeField] RectTransform panel;
        [SerializeField] TextMeshProUGUI title;
        [SerializeField] TMP_FontAsset font;
        [SerializeField] float fontSize = 15f;

        /// <summary>
        /// Open means the blocker is active, because Hide deactivates the blocker rather than the
        /// panel.
        /// </summary>
        public static bool IsOpen => instance != null
            && instance.blocker != null
            && instance.blocker.gameObject.activeSelf;

        public static TrapChooser Build(Transform parent, TMP_FontAsset font, float fontSize = 15f)
        {
            var made = new GameObject("Trap Chooser", typeof(RectTransform));
            made.transform.SetParent(parent, false);
            var chooser = made.AddComponent<TrapChooser>();
            chooser.font = font;
            chooser.fontSize = fontSize;
            chooser.Construct();
            // Each Build replaces the static instance, so a later chooser takes over from an
            // earlier one.
            instance = chooser;
            return chooser;
        }

        /// Opens with its top-left corner at the point, pushed back onto the screen at the
        /// right and bottom edges.
        public static void Open(int level, Vector2 screenPosition)
        {
            // Opening does nothing with no chooser built or no client connection, since no choice
            // could be sent anyway.
            if (instance == null || !NetworkClient.isConnected) return;

            var rows = TrapSkill.Choices(level);
            // With no rows, any open menu is hidden instead of showing a title with nothing under
            // it.
            if (rows.Count == 0)
            {
                instance.Hide();
                return;
            }

            instance.Draw(rows, screenPosition);
        }

        public static void Close()
        {
            if (instance != null) instance.Hide();
        }

        void Construct()
        {
            var full = UiFactory.Stretch((RectTransform)transform);
            full.anchorMin = Vector2.zero;
            full.anchorMax = Vector2.one;

            // The blocker covers the whole root, so the catcher beneath the panel spans the screen
            // area the root fills.
            blocker = UiFactory.Stretch(UiFactory.Rect("Blocker", transform));

            // A clear catcher, so a click off the list closes it without falling through to
            // whatever the menu was opened from.
            var catcher = UiFactory.Panel(blocker, new Color(0f, 0f, 0f, 0f));
            catcher.raycastTarget = true;
            var dismisser = blocker.gameObject.AddComponent<TrapChooserDismisser>();
            dismisser.Menu = this;

            panel = UiFactory.Rect("Panel", blocker);
            // The top-left anchor and pivot make anchoredPosition the panel's top-left corner,
            // measured from the parent's top-left, which is what Place computes.
            panel.anchorMin = new Vector2(0f, 1f);
            panel.anchorMax = new Vector2(0f, 1f);
            panel.pivot = new Vector2(0f, 1f);
            UiFactory.Panel(panel, UiFactory.Backing);

            title = UiFactory.Text(panel, font, fontSize, "Set which trap?",
                TextAlignmentOptions.Left, false);
            var titleRect = (RectTransform)title.transform;
            titleRect.anchorMin = new Vector2(0f, 1f);
            titleRect.anchorMax = new Vector2(1f, 1f);
            titleRect.pivot = new Vector2(0f, 1f);
            titleRect.offsetMin = new Vector2(Padding + 4f, -TitleHeight);
            titleRect.offsetMax = new Vector2(-Padding, 0f);
            title.color = UiFactory.Accent;

            // The chooser starts hidden until Open draws rows.
            blocker.gameObject.SetActive(false);
        }

        internal void Hide()
        {
            if (blocker != null) blocker.gameObject.SetActive(false);
        }

        void Draw(List<TrapSkill.TrapChoice> rows, Vector2 openAt)
        {
            // Rebuilt on each open: which rows exist depends on the level, and which is
            // selected on the current equip -- neither is worth diffing.
            for (var i = panel.childCount - 1; i >= 0; i--)
            {
                var child = panel.GetChild(i);
                // Children named "Text" are kept; row objects are named "Row ..." and are all
                // destroyed.
                if (child.name == "Text") continue;   // the title survives
                Destroy(child.gameObject);
            }

            // Rows stack downward from just under the title. With three rows, y ends at -22 - 3 *
            // 22 = -88, so the panel is 88 + 4 = 92 units tall.
            var y = -TitleHeight;
            foreach (var row in rows)
            {
                AddRow(y, row);
                y -= RowHeight;
            }
            panel.sizeDelta = new Vector2(PanelWidth, -y + Padding);

            blocker.gameObject.SetActive(true);
            Place(panel, openAt, PanelWidth, -y + Padding);
        }

        void AddRow(float y, TrapSkill.TrapChoice row)
        {
            var child = UiFactory.Rect("Row " + row.Label, panel);
            child.anchorMin = new Vector2(0f, 1f);
            child.anchorMax = new Vector2(1f, 1f);
            child.pivot = new Vector2(0f, 1f);
            // Each row fills the band from y down to y - RowHeight, measured from the panel's top.
            child.offsetMin = new Vector2(0f, y - RowHeight);
            child.offsetMax = new Vector2(0f, y);

            var background = UiFactory.Panel(child, RowNormal);
            background.raycastTarget = true;

            var name = UiFactory.Text(child, font, fontSize, row.Label,
                TextAlignmentOptions.Left, false);
            var nameRect = (RectTransform)name.transform;
            nameRect.offsetMin = new Vector2(Padding + 4f, 0f);
            nameRect.offsetMax = new Vector2(-Padding, 0f);
            name.color = row.Enabled ? Live : Greyed;

            // The reason is shown only for locked rows that carry one. It is right-aligned in the
            // same rect as the left-aligned name, so the two share the line.
            if (!row.Enabled && !string.IsNullOrEmpty(row.Reason))
            {
                var why = UiFactory.Text(child, font, fontSize * 0.8f, row.Reason,
                    TextAlignmentOptions.Right, false);
                var whyRect = (RectTransform)why.transform;
                whyRect.offsetMin = new Vector2(Padding + 4f, 0f);
                whyRect.offsetMax = new Vector2(-Padding, 0f);
                why.color = Greyed;
            }

            // The view holds everything a click needs, so the row needs no lookup back into the
            // list.
            var view = child.gameObject.AddComponent<TrapChooserRowView>();
            view.Menu = this;
            view.Background = background;
            view.Enabled = row.Enabled;
            view.Command = row.Command;
        }

        internal void Choose(string command)
        {
            // The menu closes first, so it shuts even when the command is empty or the connection
            // has dropped.
            Hide();
            if (string.IsNullOrEmpty(command) || !NetworkClient.isConnected) return;
            NetworkClient.Send(new CommandRequest { Line = "/" + command });
        }

        static void Place(RectTransform rect, Vector2 screenPosition, float width, float height)
        {
            // Place shifts the panel left so its right edge stays on screen. For example, with a
            // 1920-wide screen and a click at x = 1800, x becomes 1920 - 190 = 1730.
            var x = Mathf.Min(screenPosition.x, Screen.width - width);

            // The top edge sits at the point, but never so low that the panel leaves the
            // bottom of the screen.
            var y = Mathf.Max(screenPosition.y, height);

            // Going up from the parent's top edge is positive, so y - Screen.height is zero or
            // below, and the Min keeps the top edge from rising above the screen. For example,
            // with a 1080-high screen, a 92-high panel and a click at y = 50: y becomes 92 and the
            // offset -988, which puts the panel's bottom at the screen's bottom.
            rect.anchoredPosition = new Vector2(Mathf.Max(0f, x), Mathf.Min(0f, y - Screen.height));
        }
    }

    /// <summary>
    /// Sits on the blocker, so a click that lands off the rows and panel closes the menu.
    /// </summary>
    public class TrapChooserDismisser : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
    {
        public TrapChooser Menu;

        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Menu != null) Menu.Hide();
        }
    }

    public class TrapChooserRowView : MonoBehaviour,
        UnityEngine.EventSystems.IPointerEnterHandler,
        UnityEngine.EventSystems.IPointerExitHandler,
        UnityEngine.EventSystems.IPointerClickHandler
    {
        public TrapChooser Menu;
        public Image Background;
        public bool Enabled;
        public string Command;

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Only enabled rows light up, but leaving any row resets its colour.
            if (Background != null && Enabled) Background.color = TrapChooser.RowHot;
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Background != null) Background.color = TrapChooser.RowNormal;
        }

        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Menu == null) return;

            // A greyed row is named but does nothing -- the line behind it tells you why
            // not, so it sends nothing rather than pretending it is a choice.
            if (!Enabled) return;

            Menu.Choose(Command);
        }
    }
}
