/*
 * Builds a character frame once and then redraws it from a Subject snapshot each time Show is
 * called. Build creates the object and Construct lays out the box, the portrait ring, the name and
 * level text, three bar tracks with fill rects, and a fixed row of hidden pips. Show creates
 * nothing; it only changes text, colours, fill widths and which pips are active. Subject.Of copies
 * a live CharacterView's values into the struct, so a frame can also be drawn from values that no
 * live character holds.
 */
using System;
using SelroVan.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelroVan.UI
{
    /// <summary>
    /// One character at a glance: a portrait, the name and level, bars for health, mana and
    /// stamina, and a pip for each affect on them.
    /// </summary>
    public class UnitFrame : MonoBehaviour
    {
        public const float Width = 200f;
        public const float CompactWidth = 160f;
        public const float Height = 56f;
        public const float Portrait = 40f;
        public const float BarHeight = 6f;
        public const float Pip = 6f;
        /// <summary>
        /// Only this many pips are built, so any affects past this count are never shown.
        /// </summary>
        public const int MaxPips = 12;

        static readonly Color HealthColour = new Color(0.80f, 0.22f, 0.20f, 1f);
        static readonly Color ManaColour = new Color(0.25f, 0.45f, 0.90f, 1f);
        static readonly Color StaminaColour = new Color(0.30f, 0.72f, 0.32f, 1f);

        /// <summary>What a frame shows: a live character's values, or a row's stand-in for them.</summary>
        public struct Subject
        {
            public string Label;
            public int Level;
            public int Health, MaxHealth;
            public int Mana, MaxMana;
            public int Stamina, MaxStamina;
            public CharacterView.AffectBadge[] Affects;
            public Sprite Portrait;
            /// <summary>The live character, or null for a stand-in.</summary>
            public CharacterView Source;

            /// <summary>The character as this client knows it now.</summary>
            public static Subject Of(CharacterView view)
            {
                // A new array is filled from KnownAffects, so the subject keeps its own length and
                // slots even if that list changes later.
                var affects = new CharacterView.AffectBadge[view.KnownAffects.Count];
                for (int i = 0; i < affects.Length; i++) affects[i] = view.KnownAffects[i];
                // The portrait comes from the first SpriteRenderer on the view or its children;
                // with none it stays null and Show draws it clear.
                var body = view.GetComponentInChildren<SpriteRenderer>();
                return new Subject
                {
                    Label = view.LabelForThisClient,
                    Level = view.Level,
                    Health = view.Health, MaxHealth = view.MaxHealth,
                    Mana = view.Mana, MaxMana = view.MaxMana,
                    Stamina = view.Stamina, MaxStamina = view.MaxStamina,
                    Affects = affects,
                    Portrait = body != null ? body.sprite : null,
                    Source = view,
                };
            }
        }

        private Image box;
        private Image portrait;
        private TextMeshProUGUI label;
        private TextMeshProUGUI level;
        private RectTransform health, mana, stamina;
        private Image[] pips;
        private float barWidth;

        /// <summary>The frame's rect, which its owner places and shows or hides.</summary>
        public RectTransform Root => (RectTransform)transform;

        /// <summary>Builds an empty frame under the parent; a compact one is narrower.</summary>
        public static UnitFrame Build(Transform parent, string name, TMP_FontAsset font, Sprite box, Sprite circle,
            bool compact)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var frame = go.AddComponent<UnitFrame>();
            frame.Construct(font, box, circle, compact ? CompactWidth : Width);
            return frame;
        }

        private void Construct(TMP_FontAsset font, Sprite boxArt, Sprite circleArt, float width)
        {
            Root.sizeDelta = new Vector2(width, Height);
            // Without box art the body is the flat Backing colour, and Show restores the same
            // choice whenever the frame is not targeted.
            box = UiFactory.Panel(Root, boxArt != null ? Color.white : UiFactory.Backing, boxArt);

            var ring = UiFactory.Rect("Portrait Ring", Root);
            ring.anchorMin = ring.anchorMax = new Vector2(0f, 0.5f);
            ring.pivot = new Vector2(0f, 0.5f);
            ring.anchoredPosition = new Vector2(6f, 0f);
            ring.sizeDelta = new Vector2(Portrait, Portrait);
            UiFactory.Panel(ring, circleArt != null ? Color.white : UiFactory.Control, circleArt).raycastTarget = false;
            var face = UiFactory.Rect("Portrait", ring);
            UiFactory.Stretch(face);
            // The portrait is inset 4 px inside the ring so the ring shows around it.
            face.offsetMin = new Vector2(4f, 4f);
            face.offsetMax = new Vector2(-4f, -4f);
            portrait = UiFactory.Panel(face, Color.white);
            portrait.preserveAspect = true;
            portrait.raycastTarget = false;

            // Worked example: left is 40 + 12 = 52, so a full frame gets a barWidth of 200 − 52 −
            // 6 = 142, and a compact one gets 160 − 52 − 6 = 102.
            float left = Portrait + 12f;
            // barWidth has to be set before any Line call, because every line takes it as its
            // width.
            barWidth = width - left - 6f;
            // The name line hangs 4 px below the top and is 16 px tall; the label and the level
            // share it, one aligned left and one right.
            var top = Line("Name", left, -4f, 16f);
            label = UiFactory.Text(top, font, 13f, "", TextAlignmentOptions.Left, false);
            level = UiFactory.Text(top, font, 11f, "", TextAlignmentOptions.Right, false);
            level.color = UiFactory.Quiet;

            // The bars sit 22, 30 and 38 px down, each 6 px tall, which leaves a 2 px gap between
            // them.
            health = Bar("Health", left, -22f, HealthColour);
            mana = Bar("Mana", left, -30f, ManaColour);
            stamina = Bar("Stamina", left, -38f, StaminaColour);

            pips = new Image[MaxPips];
            for (int i = 0; i < MaxPips; i++)
            {
                // Pip i sits at left + i × 8. The last pip, i = 11, starts at 140 and ends at 146,
                // which still fits inside a compact frame 160 px wide.
                var pip = Line("Affect " + i, left + i * (Pip + 2f), -46f, Pip);
                // Line made the rect barWidth wide, so it is reset here to a square.
                pip.sizeDelta = new Vector2(Pip, Pip);
                pips[i] = UiFactory.Panel(pip, UiFactory.Accent);
                pips[i].raycastTarget = false;
                pip.gameObject.SetActive(false);
            }
        }

        private RectTransform Line(string name, float x, float y, float height)
        {
            var rect = UiFactory.Rect(name, Root);
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(x, y);
            rect.sizeDelta = new Vector2(barWidth, height);
            return rect;
        }

        /// <summary>
        /// Bar returns the fill rather than the track. The fill is pinned to the track's left edge,
        /// so changing its width in Fill makes it grow rightward.
        /// </summary>
        private RectTransform Bar(string name, float x, float y, Color colour)
        {
            var track = Line(name, x, y, BarHeight);
            UiFactory.Panel(track, UiFactory.Control).raycastTarget = false;
            var fill = UiFactory.Rect("Fill", track);
            fill.anchorMin = fill.anchorMax = new Vector2(0f, 0.5f);
            fill.pivot = new Vector2(0f, 0.5f);
            fill.anchoredPosition = Vector2.zero;
            fill.sizeDelta = new Vector2(0f, BarHeight);
            UiFactory.Panel(fill, colour).raycastTarget = false;
            return fill;
        }

        /// <summary>
        /// Draws the subject. A targeted frame is ringed in the accent colour, and a hostile one
        /// names its subject in the warning colour.
        /// </summary>
        public void Show(Subject subject, bool targeted, bool hostile)
        {
            label.text = subject.Label ?? "";
            label.color = hostile ? UiFactory.Warning : UiFactory.Ink;
            // A level of zero or below leaves the level text blank.
            level.text = subject.Level > 0 ? subject.Level.ToString() : "";
            // A targeted frame's box is tinted with the Active colour; otherwise it goes back to
            // white over its art or to Backing.
            box.color = targeted ? UiFactory.Active : (box.sprite != null ? Color.white : UiFactory.Backing);

            portrait.sprite = subject.Portrait;
            // With no sprite the image is made clear, because an Image without a sprite would draw
            // a solid white square.
            portrait.color = subject.Portrait != null ? Color.white : UiFactory.Transparent;

            Fill(health, subject.Health, subject.MaxHealth);
            Fill(mana, subject.Mana, subject.MaxMana);
            Fill(stamina, subject.Stamina, subject.MaxStamina);

            // A null affect array counts as none. With 15 affects only the first 12 pips light.
            int count = subject.Affects == null ? 0 : Math.Min(subject.Affects.Length, MaxPips);
            for (int i = 0; i < MaxPips; i++)
            {
                bool on = i < count;
                // SetActive is called only when a pip's state actually changes.
                if (pips[i].gameObject.activeSelf != on) pips[i].gameObject.SetActive(on);
            }
        }

        private void Fill(RectTransform fill, int value, int max)
        {
            // No maximum means nothing to measure against, so the bar stays empty.
            float share = max > 0 ? Mathf.Clamp01((float)value / max) : 0f;
            // Worked example: 30 of 120 health gives a share of 0.25, so a 142 px bar fills 35.5
            // px. A value above the maximum fills the bar, and a negative one leaves it empty.
            fill.sizeDelta = new Vector2(barWidth * share, BarHeight);
        }
    }
}
