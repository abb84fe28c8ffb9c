using TMPro;
using UnityEngine;

namespace SelroVan.UI
{
    /// <summary>
    /// The one tooltip the interface shares: a panel of text set beside whatever asked for it.
    /// Each tip has an owner, and only the owner of the tip on show can take it down, so a row
    /// whose tip has already been replaced cannot hide its successor's.
    /// </summary>
    public class TooltipLayer : MonoBehaviour
    {
        public const float Width = 260f;
        public const float Padding = 6f;
        public const float Gap = 8f;

        /// <summary>The layer tips go to; null when none is built.</summary>
        public static TooltipLayer Active { get; private set; }

        [SerializeField] private RectTransform panel;
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private float fontSize = 13f;

        private object owner;

        /// <summary>Builds the layer over the whole parent, with its panel hidden.</summary>
        public static TooltipLayer Build(Transform parent, TMP_FontAsset font, float fontSize = 13f)
        {
            var go = new GameObject("Tooltip Layer", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var layer = go.AddComponent<TooltipLayer>();
            layer.fontSize = fontSize;
            layer.Construct(font);
            return layer;
        }

        private void Construct(TMP_FontAsset font)
        {
            UiFactory.Stretch((RectTransform)transform);
            panel = UiFactory.Rect("Tip", transform);
            panel.anchorMin = panel.anchorMax = new Vector2(0f, 1f);
            panel.pivot = new Vector2(0f, 1f);
            // The tip never takes the pointer, or it would steal the hover it answers.
            UiFactory.Panel(panel, UiFactory.Backing).raycastTarget = false;
            text = UiFactory.Text(panel, font, fontSize, "", TextAlignmentOptions.TopLeft, true);
            text.rectTransform.offsetMin = new Vector2(Padding, Padding);
            text.rectTransform.offsetMax = new Vector2(-Padding, -Padding);
            text.raycastTarget = false;
            panel.gameObject.SetActive(false);
        }

        private void OnEnable() => Active = this;

        private void OnDisable()
        {
            if (Active == this) Active = null;
        }

        /// <summary>Shows the text beside the anchor's right edge, kept on the screen, on behalf of the owner.</summary>
        public void Show(string detail, RectTransform anchor, object owner)
        {
            if (panel == null || string.IsNullOrEmpty(detail)) return;
            this.owner = owner;
            text.text = detail;

            // One line per line of the detail, at the type's size plus leading.
            int lines = detail.Split('\n').Length;
            float height = lines * (fontSize + 4f) + Padding * 2f;
            panel.sizeDelta = new Vector2(Width, height);

            if (anchor != null)
            {
                // On an overlay canvas world units are screen pixels, so the anchor's place carries
                // over as it is: the tip's top-left goes by the anchor's top-right.
                Vector3 top = anchor.position;
                float right = anchor.rect.width * (1f - anchor.pivot.x) + Gap;
                float up = anchor.rect.height * (1f - anchor.pivot.y);
                panel.position = new Vector3(top.x + right, top.y + up, top.z);
                // Hung from the layer's top-left corner, it is kept on the screen as the item
                // menu is.
                ItemContextMenu.KeepOnScreen(panel, Width, height);
            }
            panel.SetAsLastSibling();
            panel.gameObject.SetActive(true);
        }

        /// <summary>Takes the tip down, if the owner is the one that put it up.</summary>
        public void Hide(object owner)
        {
            if (!ReferenceEquals(this.owner, owner)) return;
            this.owner = null;
            if (panel != null) panel.gameObject.SetActive(false);
        }
    }
}
