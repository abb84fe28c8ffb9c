// Stand-in for the Unity engine, written from this tree's callers: TextMeshPro's TMPro. Nothing is
// drawn: text is measured from a fixed glyph size (each glyph half the font size wide, lines the
// font's line height apart), and a text without a font gets a blank placeholder font.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>The measures of a font's face.</summary>
    public struct FaceInfo
    {
        /// <summary>The size the measures are given at.</summary>
        public float pointSize { get; set; }

        /// <summary>The distance between lines at that size.</summary>
        public float lineHeight { get; set; }
    }

    /// <summary>A font for text; a font made in code is a blank placeholder of fixed measures.</summary>
    public class TMP_FontAsset : ScriptableObject
    {
        /// <summary>The font every text without its own uses.</summary>
        internal static readonly TMP_FontAsset Placeholder = CreateInstance<TMP_FontAsset>();

        /// <summary>A blank font of fixed measures.</summary>
        public TMP_FontAsset()
        {
            name = "Placeholder Font";
            faceInfo = new FaceInfo { pointSize = 36f, lineHeight = 43.2f };
        }

        /// <summary>The font's measures.</summary>
        public FaceInfo faceInfo { get; set; }
    }

    /// <summary>How text is placed in its rect.</summary>
    public enum TextAlignmentOptions
    {
        /// <summary>Top, left.</summary>
        TopLeft = 257,
        /// <summary>Middle, left.</summary>
        Left = 513,
        /// <summary>Middle, centred.</summary>
        Center = 514,
        /// <summary>Middle, right.</summary>
        Right = 516,
        /// <summary>Bottom, left.</summary>
        BottomLeft = 1025,
        /// <summary>Centred on the middle line.</summary>
        Midline = 4098,
    }

    /// <summary>What happens to text that does not fit.</summary>
    public enum TextOverflowModes
    {
        /// <summary>It ends in an ellipsis.</summary>
        Ellipsis = 1,
        /// <summary>It is cut off.</summary>
        Truncate = 3,
    }

    /// <summary>Whether text wraps at the rect's edge.</summary>
    public enum TextWrappingModes
    {
        /// <summary>One line per line break.</summary>
        NoWrap = 0,
        /// <summary>Words wrap at the edge.</summary>
        Normal = 1,
    }

    /// <summary>Text in a rect.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        // The rich text tags this tree writes; TextMeshPro shows any other angle brackets as text.
        private static readonly Regex Tags = new Regex("</?(color|mark|noparse)(=[^<>]*)?>", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        [SerializeField] private string textValue = "";
        [SerializeField] private TMP_FontAsset fontValue = TMP_FontAsset.Placeholder;
        [SerializeField] private float fontSizeValue = 36f;
        [SerializeField] private TextAlignmentOptions alignmentValue = TextAlignmentOptions.TopLeft;
        [SerializeField] private TextWrappingModes textWrappingModeValue = TextWrappingModes.Normal;
        [SerializeField] private TextOverflowModes overflowModeValue;
        [SerializeField] private bool enableAutoSizingValue;
        [SerializeField] private float fontSizeMinValue;
        [SerializeField] private float fontSizeMaxValue;
        [SerializeField] private int maxVisibleLinesValue = 99999;

        /// <summary>The text, with any rich text tags.</summary>
        public virtual string text { get => textValue; set => textValue = value ?? ""; }

        /// <summary>The font; a blank placeholder unless one is set.</summary>
        public TMP_FontAsset font { get => fontValue; set => fontValue = value; }

        /// <summary>The size in points.</summary>
        public float fontSize { get => fontSizeValue; set => fontSizeValue = value; }

        /// <summary>How the text is placed in its rect.</summary>
        public TextAlignmentOptions alignment { get => alignmentValue; set => alignmentValue = value; }

        /// <summary>Whether the text wraps at the rect's edge.</summary>
        public TextWrappingModes textWrappingMode { get => textWrappingModeValue; set => textWrappingModeValue = value; }

        /// <summary>What happens to text that does not fit.</summary>
        public TextOverflowModes overflowMode { get => overflowModeValue; set => overflowModeValue = value; }

        /// <summary>Whether the size shrinks to fit, between fontSizeMin and fontSizeMax.</summary>
        public bool enableAutoSizing { get => enableAutoSizingValue; set => enableAutoSizingValue = value; }

        /// <summary>The smallest size auto sizing uses.</summary>
        public float fontSizeMin { get => fontSizeMinValue; set => fontSizeMinValue = value; }

        /// <summary>The largest size auto sizing uses.</summary>
        public float fontSizeMax { get => fontSizeMaxValue; set => fontSizeMaxValue = value; }

        /// <summary>The most lines shown.</summary>
        public int maxVisibleLines { get => maxVisibleLinesValue; set => maxVisibleLinesValue = value; }

        /// <summary>The text as shown: its rich text tags removed.</summary>
        internal string Shown => Tags.Replace(textValue ?? "", "");

        private float GlyphWidth => fontSizeValue * 0.5f;

        private float LineHeight
        {
            get
            {
                FaceInfo face = (fontValue != null ? fontValue : TMP_FontAsset.Placeholder).faceInfo;
                return face.pointSize > 0f ? fontSizeValue * face.lineHeight / face.pointSize : fontSizeValue * 1.2f;
            }
        }

        /// <summary>The width and height the text needs, wrapped at the width when wrapping and width > 0.</summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            List<string> lines = Lines(Tags.Replace(text ?? "", ""), width);
            int longest = 0;
            foreach (string line in lines) longest = Math.Max(longest, line.Length);
            return new Vector2(longest * GlyphWidth, lines.Count * LineHeight);
        }

        /// <summary>The lines the text takes, words wrapped at the width when wrapping.</summary>
        private List<string> Lines(string shown, float width)
        {
            var lines = new List<string>();
            int perLine = textWrappingModeValue == TextWrappingModes.Normal && width > 0f
                ? Math.Max(1, (int)Math.Floor(width / GlyphWidth))
                : int.MaxValue;
            foreach (string paragraph in shown.Replace("\r", "").Split('\n'))
            {
                var current = new StringBuilder();
                foreach (string word in paragraph.Split(' '))
                {
                    if (current.Length > 0 && current.Length + 1 + word.Length > perLine)
                    {
                        lines.Add(current.ToString());
                        current.Clear();
                    }
                    if (current.Length > 0) current.Append(' ');
                    current.Append(word);
                }
                lines.Add(current.ToString());
            }
            return lines;
        }
    }

    /// <summary>Text on an interface canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>A field the player types text into.</summary>
    public class TMP_InputField : Selectable
    {
        /// <summary>What Enter does.</summary>
        public enum LineType
        {
            /// <summary>One line; Enter submits.</summary>
            SingleLine,
            /// <summary>Several lines; Enter starts a new line.</summary>
            MultiLineNewline,
        }

        /// <summary>Raised with the text after each change.</summary>
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        /// <summary>Raised with the text when Enter submits it.</summary>
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string textValue = "";
        [SerializeField] private TMP_Text textComponentValue;
        [SerializeField] private Graphic placeholderValue;
        [SerializeField] private TMP_FontAsset fontAssetValue;
        [SerializeField] private LineType lineTypeValue;
        [SerializeField] private int characterLimitValue;
        [SerializeField] private OnChangeEvent onValueChangedEvent = new OnChangeEvent();
        [SerializeField] private SubmitEvent onSubmitEvent = new SubmitEvent();
        private bool focused;
        private string typing;

        /// <summary>The text; setting it raises onValueChanged when it changes.</summary>
        public string text
        {
            get => textValue;
            set
            {
                string limited = value ?? "";
                if (characterLimitValue > 0 && limited.Length > characterLimitValue) limited = limited.Substring(0, characterLimitValue);
                if (limited == textValue) return;
                textValue = limited;
                Show();
                onValueChangedEvent.Invoke(textValue);
            }
        }

        private void Show()
        {
            if (textComponentValue != null) textComponentValue.text = textValue;
            if (placeholderValue != null) placeholderValue.enabled = textValue.Length == 0;
        }

        /// <summary>The text element that shows what is typed.</summary>
        public TMP_Text textComponent
        {
            get => textComponentValue;
            set
            {
                textComponentValue = value;
                Show();
            }
        }

        /// <summary>The element shown while the field is empty.</summary>
        public Graphic placeholder
        {
            get => placeholderValue;
            set
            {
                placeholderValue = value;
                Show();
            }
        }

        /// <summary>The font of the typed text and of a text placeholder.</summary>
        public TMP_FontAsset fontAsset
        {
            get => fontAssetValue;
            set
            {
                fontAssetValue = value;
                if (textComponentValue != null) textComponentValue.font = value;
                if (placeholderValue is TMP_Text hint) hint.font = value;
            }
        }

        /// <summary>What Enter does.</summary>
        public LineType lineType { get => lineTypeValue; set => lineTypeValue = value; }

        /// <summary>The most characters the field takes; 0 for no limit.</summary>
        public int characterLimit { get => characterLimitValue; set => characterLimitValue = value; }

        /// <summary>Raised with the text after each change.</summary>
        public OnChangeEvent onValueChanged { get => onValueChangedEvent; set => onValueChangedEvent = value; }

        /// <summary>Raised with the text when Enter submits it.</summary>
        public SubmitEvent onSubmit { get => onSubmitEvent; set => onSubmitEvent = value; }

        /// <summary>Whether the field takes the keyboard.</summary>
        public bool isFocused => focused && isActiveAndEnabled;

        /// <summary>Selects the field, which starts it taking keys.</summary>
        public override void Select()
        {
            base.Select();
            ActivateInputField();
        }

        /// <summary>Starts the field taking keys.</summary>
        public void ActivateInputField()
        {
            if (IsActive()) focused = true;
        }

        /// <summary>Stops the field taking keys.</summary>
        public void DeactivateInputField(bool clearSelection = false) => focused = false;

        /// <summary>The event system selected another element.</summary>
        internal void Deselected() => DeactivateInputField();

        /// <summary>Typed keys to take in the next frame: the text, then Enter.</summary>
        internal void Type(string line) => typing = line;

        private void OnDisable()
        {
            typing = null;
            focused = false;
        }

        private void LateUpdate()
        {
            if (typing == null) return;
            string line = typing;
            typing = null;
            if (!isFocused) return;
            text = textValue + line;
            if (lineTypeValue == LineType.MultiLineNewline)
            {
                text = textValue + "\n";
                return;
            }
            onSubmitEvent.Invoke(textValue);
            DeactivateInputField();
        }
    }
}
