using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SelroVan.UI
{
    /// <summary>
    /// The building blocks every window is made of in code: rects, flat panels, text, buttons,
    /// input fields, frames and rows, and the interface's colours.
    /// </summary>
    public static class UiFactory
    {
        /// <summary>The window body.</summary>
        public static readonly Color Backing = new Color(0.08f, 0.09f, 0.11f, 0.88f);

        /// <summary>A button or bar at rest.</summary>
        public static readonly Color Control = new Color(0.22f, 0.25f, 0.30f, 1f);

        /// <summary>A chosen tab, a lit mode, a hovered row.</summary>
        public static readonly Color Active = new Color(0.34f, 0.42f, 0.55f, 1f);

        /// <summary>Titles, headings and what stands out.</summary>
        public static readonly Color Accent = new Color(0.96f, 0.80f, 0.42f, 1f);

        /// <summary>Ordinary text.</summary>
        public static readonly Color Ink = new Color(0.90f, 0.92f, 0.95f, 1f);

        /// <summary>Secondary text: footers, greyed rows, placeholders.</summary>
        public static readonly Color Quiet = new Color(0.58f, 0.61f, 0.66f, 1f);

        /// <summary>Something went wrong.</summary>
        public static readonly Color Warning = new Color(1f, 0.45f, 0.38f, 1f);

        /// <summary>Fully clear: there to catch the pointer, not to be seen.</summary>
        public static readonly Color Transparent = new Color(0f, 0f, 0f, 0f);

        /// <summary>
        /// The name every <see cref="Text"/> child gets; menus that rebuild their rows keep the
        /// child of this name, which is their title.
        /// </summary>
        public const string TextName = "Text";

        /// <summary>A new empty rect under the parent.</summary>
        public static RectTransform Rect(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        /// <summary>Stretches a rect over the whole of its parent and returns it.</summary>
        public static RectTransform Stretch(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            return rect;
        }

        /// <summary>
        /// Fills the rect itself with a colour, or with the sprite tinted by it.
        /// </summary>
        public static Image Panel(RectTransform rect, Color colour, Sprite sprite = null)
        {
            var image = rect.gameObject.GetComponent<Image>();
            if (image == null) image = rect.gameObject.AddComponent<Image>();
            image.sprite = sprite;
            // Art with borders keeps its corners whatever the panel's size.
            if (sprite != null) image.type = Image.Type.Sliced;
            image.color = colour;
            return image;
        }

        /// <summary>
        /// A text stretched over the parent, on a child named <see cref="TextName"/>.
        /// </summary>
        public static TextMeshProUGUI Text(RectTransform parent, TMP_FontAsset font, float size, string content,
            TextAlignmentOptions alignment = TextAlignmentOptions.Left, bool wrap = false)
        {
            var rect = Stretch(Rect(TextName, parent));
            var text = rect.gameObject.AddComponent<TextMeshProUGUI>();
            if (font != null) text.font = font;
            text.fontSize = size;
            text.alignment = alignment;
            text.textWrappingMode = wrap ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
            text.color = Ink;
            text.text = content ?? "";
            return text;
        }

        /// <summary>
        /// A button showing its caption, flat coloured unless art is given. A null action leaves
        /// the wiring to the caller.
        /// </summary>
        public static Button Button(RectTransform parent, TMP_FontAsset font, float size, string caption,
            UnityAction onClick, Sprite art)
        {
            var rect = Rect("Button " + caption, parent);
            rect.sizeDelta = new Vector2(84f, size + 12f);
            var face = Panel(rect, art != null ? Color.white : Control, art);
            var button = rect.gameObject.AddComponent<Button>();
            button.targetGraphic = face;
            Text(rect, font, size, caption, TextAlignmentOptions.Center, false);
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>
        /// A text field over the whole parent, with its placeholder shown while it is empty.
        /// </summary>
        public static TMP_InputField Field(RectTransform parent, TMP_FontAsset font, float size, string placeholder,
            bool multiline, Sprite art)
        {
            var face = Panel(parent, art != null ? Color.white : Control, art);
            var hint = Text(parent, font, size, placeholder, TextAlignmentOptions.Left, multiline);
            hint.gameObject.name = "Placeholder";
            hint.color = Quiet;
            var typed = Text(parent, font, size, "", TextAlignmentOptions.Left, multiline);
            // Inset so the caret and the letters do not touch the field's edge.
            hint.rectTransform.offsetMin = typed.rectTransform.offsetMin = new Vector2(6f, 2f);
            hint.rectTransform.offsetMax = typed.rectTransform.offsetMax = new Vector2(-6f, -2f);

            var field = parent.gameObject.AddComponent<TMP_InputField>();
            field.targetGraphic = face;
            field.textComponent = typed;
            field.placeholder = hint;
            if (font != null) field.fontAsset = font;
            field.lineType = multiline ? TMP_InputField.LineType.MultiLineNewline : TMP_InputField.LineType.SingleLine;
            return field;
        }

        /// <summary>
        /// The border art laid over a panel; a panel without art keeps its flat colour alone.
        /// </summary>
        public static Image Frame(RectTransform panel, Sprite art)
        {
            if (art == null) return null;
            var rect = Stretch(Rect("Frame", panel));
            var image = Panel(rect, Color.white, art);
            // The frame is only drawn; the panel under it takes the pointer.
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// Lets the player drag the panel about; the name is the one its place is saved under.
        /// </summary>
        public static DraggablePanel Draggable(RectTransform rect, string windowName)
        {
            var panel = rect.gameObject.GetComponent<DraggablePanel>();
            if (panel == null) panel = rect.gameObject.AddComponent<DraggablePanel>();
            panel.Name(windowName);
            return panel;
        }

        /// <summary>Lays the rect's children out left to right, the given space apart.</summary>
        public static HorizontalLayoutGroup Row(RectTransform rect, float spacing)
        {
            var row = rect.gameObject.AddComponent<HorizontalLayoutGroup>();
            row.spacing = spacing;
            row.childAlignment = TextAnchor.MiddleLeft;
            // Each button keeps its own width rather than sharing the row out evenly.
            row.childForceExpandWidth = false;
            return row;
        }
    }
}
