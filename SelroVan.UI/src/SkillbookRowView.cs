using SelroVan.Net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelroVan.UI
{
    /// <summary>
    /// One line of the skillbook: a skill or spell with how well it is known and what it costs,
    /// or the heading above the spells. Rows are pooled by the window and reused.
    /// </summary>
    public class SkillbookRowView : MonoBehaviour
    {
        private RectTransform rect;
        private Image tile;
        private TextMeshProUGUI label;
        private TextMeshProUGUI figures;

        /// <summary>Builds a row under the parent, for the window to fill with Show or ShowHeading.</summary>
        public static SkillbookRowView Build(RectTransform parent, TMP_FontAsset font, float fontSize)
        {
            var go = new GameObject("Row", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var row = go.AddComponent<SkillbookRowView>();
            row.Construct(font, fontSize);
            return row;
        }

        private void Construct(TMP_FontAsset font, float fontSize)
        {
            rect = (RectTransform)transform;
            // Stretched across the holder and hung from its top, so y counts down from the top.
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.sizeDelta = new Vector2(0f, SkillbookWindow.RowHeight);

            var tileRect = UiFactory.Rect("Tile", rect);
            tileRect.anchorMin = tileRect.anchorMax = new Vector2(0f, 0.5f);
            tileRect.pivot = new Vector2(0f, 0.5f);
            tileRect.anchoredPosition = new Vector2(SkillbookWindow.ContentInset, 0f);
            tileRect.sizeDelta = new Vector2(SkillbookWindow.TileSize, SkillbookWindow.TileSize);
            tile = UiFactory.Panel(tileRect, UiFactory.Control);

            var labelRect = UiFactory.Rect("Label", rect);
            UiFactory.Stretch(labelRect);
            labelRect.offsetMin = new Vector2(SkillbookWindow.ContentInset + SkillbookWindow.TileSize + 6f, 0f);
            labelRect.offsetMax = new Vector2(-SkillbookWindow.ContentInset, 0f);
            label = UiFactory.Text(labelRect, font, fontSize, "", TextAlignmentOptions.Left, false);
            label.raycastTarget = false;
            figures = UiFactory.Text(labelRect, font, fontSize * 0.85f, "", TextAlignmentOptions.Right, false);
            figures.raycastTarget = false;
        }

        /// <summary>A skill or spell at the given offset from the top of the list.</summary>
        public void Show(SkillbookRow row, float y)
        {
            gameObject.SetActive(true);
            rect.anchoredPosition = new Vector2(0f, y);
            tile.gameObject.SetActive(true);
            // Spells and skills are told apart at a glance by their tile.
            tile.color = row.IsSpell ? UiFactory.Active : UiFactory.Control;
            label.text = row.Label ?? row.Id ?? "";
            label.color = UiFactory.Ink;
            // A passive skill costs nothing, so only its learning is shown.
            figures.text = row.Mana > 0 ? row.Percent + "%  " + row.Mana + " mana" : row.Percent + "%";
            figures.color = UiFactory.Quiet;
        }

        /// <summary>A heading line, with no tile and no figures.</summary>
        public void ShowHeading(string text, float y)
        {
            gameObject.SetActive(true);
            rect.anchoredPosition = new Vector2(0f, y);
            tile.gameObject.SetActive(false);
            label.text = text;
            label.color = UiFactory.Accent;
            figures.text = "";
        }

        /// <summary>Hides the row until it is shown again.</summary>
        public void Hide()
        {
            if (gameObject.activeSelf) gameObject.SetActive(false);
        }
    }
}
