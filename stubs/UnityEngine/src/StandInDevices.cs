// Stand-in for the Unity engine, written from this tree's callers: the stand-in's own way to
// drive its devices and read its screen, used by the start program (stubs/UnityPlayer) between
// frames. The engine has no such class: on a real machine the player's hands and eyes do this.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Presses keys, types into the focused field, clicks on visible text or a point of the world,
    /// and reads the screen.
    /// Each action takes effect from the next frame.
    /// </summary>
    public static class StandInDevices
    {
        private static readonly Dictionary<string, string> KeyAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["up"] = "upArrow", ["down"] = "downArrow", ["left"] = "leftArrow", ["right"] = "rightArrow",
            ["esc"] = "escape", ["return"] = "enter", ["shift"] = "leftShift", ["ctrl"] = "leftCtrl", ["alt"] = "leftAlt",
        };

        /// <summary>
        /// Holds the named key down from the next frame for the seconds (at least one frame);
        /// false for a name no key has. Names are the keyboard's ("a", "space", "enter",
        /// "escape", "upArrow", "digit1", ...), or "up", "down", "left", "right", "esc", or a digit.
        /// </summary>
        public static bool PressKey(string name, float seconds)
        {
            if (string.IsNullOrEmpty(name)) return false;
            if (KeyAliases.TryGetValue(name, out string alias)) name = alias;
            else if (name.Length == 1 && char.IsDigit(name[0])) name = "digit" + name;
            KeyControl key = Keyboard.current.Find(name);
            if (key == null) return false;
            key.PressNextFrame(Mathf.CeilToInt(seconds / Time.deltaTime));
            return true;
        }

        /// <summary>
        /// Types the text into the focused field and presses Enter, in the next frame. With no
        /// field focused, the only visible field is clicked first; false when there is none to use.
        /// </summary>
        public static bool Type(string text)
        {
            TMP_InputField field = null;
            var visible = new List<TMP_InputField>();
            foreach (TMP_InputField candidate in Object.FindObjectsByType<TMP_InputField>(FindObjectsSortMode.InstanceID))
            {
                if (candidate.isFocused) field = candidate;
                if (candidate.IsActive() && Visible((RectTransform)candidate.transform)) visible.Add(candidate);
            }
            if (field == null && visible.Count == 1)
            {
                field = visible[0];
                field.Select();
            }
            if (field == null) return false;
            field.Type(text ?? "");
            Keyboard.current.enterKey.PressNextFrame(1);
            return true;
        }

        /// <summary>
        /// Clicks (left, or right) on the visible element showing the text, in the next frame:
        /// the pointer moves there and the event system delivers enter, down, up and click. False
        /// when no visible element shows the text or the scene has no event system.
        /// </summary>
        public static bool Click(string text, bool right)
        {
            EventSystem system = EventSystem.current;
            TMP_Text shown = Find(text);
            if (shown == null || system == null) return false;
            Rect area = Clip(shown.rectTransform);
            Vector2 point = area.center;
            GameObject target = shown.gameObject;
            var data = new PointerEventData(system)
            {
                position = point,
                button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left,
            };
            var hits = new List<RaycastResult>();
            system.RaycastAll(data, hits);
            foreach (RaycastResult hit in hits)
            {
                if (shown.transform.IsChildOf(hit.gameObject.transform))
                {
                    target = hit.gameObject;
                    break;
                }
            }
            Press(system, target, data);
            return true;
        }

        /// <summary>
        /// Clicks (left, or right) on the point of the world, in world units, in the next frame:
        /// the pointer moves to where the main camera shows the point, and the event system
        /// delivers the click to the topmost interface element there, or to none. False when the
        /// point is off the screen or the scene has no camera or event system.
        /// </summary>
        public static bool ClickAt(Vector2 world, bool right)
        {
            EventSystem system = EventSystem.current;
            Camera camera = Camera.main;
            if (system == null || camera == null) return false;
            Vector2 point = camera.WorldToScreenPoint(world);
            if (!new Rect(0f, 0f, Screen.width, Screen.height).Contains(point)) return false;
            var data = new PointerEventData(system)
            {
                position = point,
                button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left,
            };
            var hits = new List<RaycastResult>();
            system.RaycastAll(data, hits);
            Press(system, hits.Count > 0 ? hits[0].gameObject : null, data);
            return true;
        }

        /// <summary>The pointer moves to the event's position and its button clicks the target, or nothing.</summary>
        private static void Press(EventSystem system, GameObject target, PointerEventData data)
        {
            Mouse mouse = Mouse.current;
            mouse.position.value = data.position;
            (data.button == PointerEventData.InputButton.Right ? mouse.rightButton : mouse.leftButton).PressNextFrame(1);
            bool onNothing = target == null;
            EventSystem.Queue(() =>
            {
                // A target gone before the click lands takes nothing; a click on nothing still
                // moves the pointer off what it was over and clears the selection.
                if ((target == null && !onNothing) || system == null) return;
                system.Click(target, data);
            });
        }

        /// <summary>Every visible text element's text, top of the screen first.</summary>
        public static IReadOnlyList<string> VisibleTexts()
        {
            var shown = new List<(Rect area, string text)>();
            foreach (TMP_Text text in VisibleTextElements()) shown.Add((Clip(text.rectTransform), text.Shown.Trim()));
            shown.Sort((a, b) =>
            {
                int byTop = Mathf.RoundToInt(b.area.yMax).CompareTo(Mathf.RoundToInt(a.area.yMax));
                return byTop != 0 ? byTop : a.area.xMin.CompareTo(b.area.xMin);
            });
            var texts = new List<string>();
            foreach ((Rect _, string text) in shown) texts.Add(text);
            return texts;
        }

        private static List<TMP_Text> VisibleTextElements()
        {
            var found = new List<TMP_Text>();
            foreach (TMP_Text text in Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.InstanceID))
            {
                if (!text.isActiveAndEnabled || text.color.a <= 0f || text.Shown.Trim().Length == 0) continue;
                Canvas canvas = text.canvas;
                if (canvas != null && !canvas.enabled) continue;
                if (Visible(text.rectTransform)) found.Add(text);
            }
            return found;
        }

        /// <summary>The visible text element showing the text: exact, then any case, then a line of it, then containing it.</summary>
        private static TMP_Text Find(string wanted)
        {
            wanted = (wanted ?? "").Trim();
            List<TMP_Text> texts = VisibleTextElements();
            texts.Sort((a, b) =>
            {
                Rect first = Clip(a.rectTransform), second = Clip(b.rectTransform);
                int byTop = Mathf.RoundToInt(second.yMax).CompareTo(Mathf.RoundToInt(first.yMax));
                return byTop != 0 ? byTop : first.xMin.CompareTo(second.xMin);
            });
            Func<TMP_Text, bool>[] tests =
            {
                text => string.Equals(text.Shown.Trim(), wanted, StringComparison.Ordinal),
                text => string.Equals(text.Shown.Trim(), wanted, StringComparison.OrdinalIgnoreCase),
                text => Array.Exists(text.Shown.Split('\n'), line => string.Equals(line.Trim(), wanted, StringComparison.OrdinalIgnoreCase)),
                text => text.Shown.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0,
            };
            foreach (Func<TMP_Text, bool> test in tests)
            {
                TMP_Text match = texts.Find(text => test(text));
                if (match != null) return match;
            }
            return null;
        }

        /// <summary>The element's rect cut down by every RectMask2D above it.</summary>
        private static Rect Clip(RectTransform rect)
        {
            Rect area = rect.WorldRect();
            for (Transform at = rect.parent; at != null; at = at.parent)
            {
                if (at is RectTransform mask && at.GetComponent<RectMask2D>() is RectMask2D clipper && clipper.enabled)
                {
                    Rect bounds = mask.WorldRect();
                    area = Rect.MinMaxRect(Mathf.Max(area.xMin, bounds.xMin), Mathf.Max(area.yMin, bounds.yMin),
                        Mathf.Min(area.xMax, bounds.xMax), Mathf.Min(area.yMax, bounds.yMax));
                }
            }
            return area;
        }

        /// <summary>Whether any of the element is left after clipping.</summary>
        private static bool Visible(RectTransform rect)
        {
            Rect area = Clip(rect);
            bool masked = false;
            for (Transform at = rect.parent; at != null && !masked; at = at.parent) masked = at.GetComponent<RectMask2D>() != null;
            return !masked || (area.width > 0f && area.height > 0f);
        }

        /// <summary>Whether the point is inside every RectMask2D above the element.</summary>
        internal static bool Unclipped(RectTransform rect, Vector2 point)
        {
            for (Transform at = rect.parent; at != null; at = at.parent)
            {
                if (at is RectTransform mask && at.GetComponent<RectMask2D>() is RectMask2D clipper && clipper.enabled
                    && !mask.WorldRect().Contains(point)) return false;
            }
            return true;
        }
    }
}
