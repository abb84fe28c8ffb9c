using UnityEngine;
using UnityEngine.UI;

namespace SelroVan.UI
{
    /// <summary>
    /// A row of clickable bubbles, each with a glyph drawn above it. One
    /// bubble at a time can be shown as selected.
    /// </summary>
    [AddComponentMenu("SelroVan/Bubble Bar")]
    public class BubbleBar : MonoBehaviour
    {
        /// <summary>One bubble's size, 32×32.</summary>
        public const float Bubble = 32f;

        /// <summary>One glyph's size, 32×32.</summary>
        public const float Glyph = 32f;

        /// <summary>The space between two bubbles.</summary>
        public const float Gap = 2f;

        /// <summary>The row's height: a glyph above its bubble.</summary>
        public const float Height = 64f;

        [SerializeField] private Sprite empty;
        [SerializeField] private Sprite filled;
        [SerializeField] private Image[] bubbles;

        private bool wired;

        /// <summary>Raised with a bubble's index when a bubble other than the selected one is clicked.</summary>
        public System.Action<int> Clicked;

        private int selected = -1;

        /// <summary>The number of bubbles.</summary>
        public int Count => bubbles == null ? 0 : bubbles.Length;

        /// <summary>The selected bubble's index, -1 when none is.</summary>
        public int Selected => selected;

        /// <summary>The width a row of that many bubbles is drawn at.</summary>
        public static float WidthFor(int count) => count * Bubble + (count - 1) * Gap;

        /// <summary>
        /// Builds a row of <paramref name="glyphs"/>.Length bubbles, each
        /// with its glyph above it.
        /// </summary>
        public static BubbleBar Build(RectTransform parent, string name,
                                      Sprite empty, Sprite filled, Sprite[] glyphs)
        {
            // The bar's Awake runs inside AddComponent while bubbles is still null, so that Wire
            // does nothing; Construct wires the row afterwards.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var bar = go.AddComponent<BubbleBar>();
            bar.empty = empty;
            bar.filled = filled;
            bar.Construct(glyphs);
            return bar;
        }

        private void Construct(Sprite[] glyphs)
        {
            var root = (RectTransform)transform;
            // For three glyphs the width is 3 × 32 + 2 × 2 = 100 and the height fits a 32 glyph
            // above a 32 bubble.
            root.sizeDelta = new Vector2(WidthFor(glyphs.Length), Height);
            bubbles = new Image[glyphs.Length];
            // Positions are measured from the row's centre, so the first slot starts half the
            // width to the left.
            float left = -root.sizeDelta.x / 2f;
            for (int i = 0; i < glyphs.Length; i++)
            {
                // Slot centres are Bubble + Gap apart; for three glyphs, left is -50 and x is -34,
                // 0 and 34.
                float x = left + Glyph / 2f + i * (Bubble + Gap);
                // The glyph stays off the raycast.
                var glyph = Place($"Glyph {i}", x, Glyph / 2f, Glyph).gameObject
                    .AddComponent<Image>();
                glyph.sprite = glyphs[i];
                glyph.raycastTarget = false;
                // A null glyph leaves the slot's bubble clickable with nothing drawn above it.
                glyph.enabled = glyphs[i] != null;
                var bubbleRect = Place($"Bubble {i}", x, -Glyph / 2f, Bubble);
                var image = bubbleRect.gameObject.AddComponent<Image>();
                image.sprite = empty;
                // The bubble is what's clicked.
                image.raycastTarget = true;
                bubbles[i] = image;
                var button = bubbleRect.gameObject.AddComponent<Button>();
                button.targetGraphic = image;
                button.transition = Selectable.Transition.None;
            }
            // Wires here because Awake has already run without bubbles.
            Wire();
        }

        private void Awake() => Wire();

        private void Wire()
        {
            // The flag makes wiring happen once, whether Awake or Construct gets here first, so no
            // button ever gets two listeners. A null array leaves the flag unset so a later call
            // can still wire.
            if (wired || bubbles == null) return;
            wired = true;
            for (int i = 0; i < bubbles.Length; i++)
            {
                if (bubbles[i] == null) continue;
                var button = bubbles[i].GetComponent<Button>();
                if (button == null) continue;
                // Copied per iteration so each listener reports its own index.
                int index = i;
                button.onClick.AddListener(() =>
                {
                    // Clicking the selected bubble raises nothing. A click does not change the
                    // selection; the handler has to call Select.
                    if (index != selected) Clicked?.Invoke(index);
                });
            }
        }

        /// <summary>A bubble-sized rect at a point in the row's centred coordinates.</summary>
        private RectTransform Place(string name, float x, float y, float size)
        {
            var rt = UiFactory.Rect(name, transform);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(size, size);
            return rt;
        }

        /// <summary>
        /// Marks a bubble as selected: it shows the filled sprite, every other one the empty sprite.
        /// </summary>
        public void Select(int index)
        {
            // Stored unchecked: -1 or an index outside the row shows every bubble empty.
            selected = index;
            if (bubbles == null) return;
            for (int i = 0; i < bubbles.Length; i++)
            {
                if (bubbles[i] != null) bubbles[i].sprite = i == index ? filled : empty;
            }
        }
    }
}
