using SelroVan.Game;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace SelroVan.UI
{
    /// <summary>
    /// The phone's movement control: a ring near the bottom-left corner
    /// with a knob that follows the finger while held and returns to the
    /// centre on release. The heading is one of eight directions,
    /// diagonals included.
    /// </summary>
    public sealed class DirectionPad : MonoBehaviour,
        IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        /// <summary>Radius of the ring the knob travels in.</summary>
        public const float Radius = 64f;

        /// <summary>Radius of the knob itself, subtracted from the travel.</summary>
        public const float KnobRadius = 22f;

        /// <summary>Touches this close to the centre read as no heading at all.</summary>
        public const float DeadZone = 12f;

        [SerializeField] private RectTransform ring;
        [SerializeField] private RectTransform knob;

        /// <summary>The ring centre's distance from the bottom-left corner on both axes.</summary>
        public const float Inset = 96f;

        private bool held;

        /// <summary>Builds the pad, stretched over its parent.</summary>
        public static DirectionPad Build(Transform parent, Sprite ringArt = null,
                                         Sprite knobArt = null)
        {
            var go = new GameObject("Direction Pad", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var pad = go.AddComponent<DirectionPad>();
            pad.Construct(ringArt, knobArt);
            return pad;
        }

        private void Construct(Sprite ringArt, Sprite knobArt)
        {
            var root = (RectTransform)transform;
            UiFactory.Stretch(root);
            ring = UiFactory.Rect("Ring", transform);
            // Anchored to the bottom-left corner, so the ring sits Inset in from both edges at any
            // screen size.
            ring.anchorMin = ring.anchorMax = new Vector2(0f, 0f);
            ring.pivot = new Vector2(0.5f, 0.5f);
            ring.anchoredPosition = new Vector2(Inset, Inset);
            float d = Radius * 2f;
            ring.sizeDelta = new Vector2(d, d);
            // Faintly translucent when no art is given; the ring takes the touches.
            var ringGraphic = UiFactory.Panel(ring,
                ringArt != null ? Color.white : new Color(1f, 1f, 1f, 0.12f), ringArt);
            ringGraphic.raycastTarget = true;
            knob = UiFactory.Rect("Knob", ring);
            knob.anchorMin = knob.anchorMax = new Vector2(0.5f, 0.5f);
            knob.pivot = new Vector2(0.5f, 0.5f);
            knob.anchoredPosition = Vector2.zero;
            knob.sizeDelta = new Vector2(KnobRadius * 2f, KnobRadius * 2f);
            // Not raycastable: the ring receives the touches.
            var knobGraphic = UiFactory.Panel(knob,
                knobArt != null ? Color.white : new Color(1f, 1f, 1f, 0.35f), knobArt);
            knobGraphic.raycastTarget = false;
            // Hidden until Update finds phone mode and a local player.
            ring.gameObject.SetActive(false);
        }

        /// <summary>
        /// Quantises a touch's offset from the ring's centre to the nearest
        /// of the eight headings (+y up). Everything closer to the centre
        /// than <paramref name="deadZone"/> is no heading.
        /// </summary>
        public static Vector2 Quantise(Vector2 offset, float deadZone = DeadZone)
        {
            // A squared comparison avoids a square root; an offset of (10, 0) is inside the
            // default 12 and gives no heading.
            if (offset.sqrMagnitude < deadZone * deadZone) return Vector2.zero;
            // Eight headings, 45° apart, wrapped into 0..7 counter-clockwise from east.
            int octant = Mathf.RoundToInt(
                Mathf.Atan2(offset.y, offset.x) / (Mathf.PI / 4f));
            if (octant < 0) octant += 8;
            octant %= 8;
            switch (octant)
            {
                case 0: return new Vector2(1f, 0f);
                // Diagonals are not normalised and have length √2.
                case 1: return new Vector2(1f, 1f);
                case 2: return new Vector2(0f, 1f);
                case 3: return new Vector2(-1f, 1f);
                case 4: return new Vector2(-1f, 0f);
                case 5: return new Vector2(-1f, -1f);
                case 6: return new Vector2(0f, -1f);
                default: return new Vector2(1f, -1f);
            }
        }

        /// <summary>Whether the ring is currently up.</summary>
        public bool Shown => ring != null && ring.gameObject.activeSelf;

        public void OnPointerDown(PointerEventData eventData)
        {
            held = true;
            Follow(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Drags that started outside a hold, or continue after a forced release, are ignored.
            if (!held) return;
            Follow(eventData);
        }

        public void OnPointerUp(PointerEventData eventData) => Release();

        private void Follow(PointerEventData eventData)
        {
            if (ring == null) return;
            // The touch in the ring's own space, relative to its centre.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ring,
                eventData.position, eventData.pressEventCamera, out Vector2 position);
            if (knob != null) knob.anchoredPosition =
                Vector2.ClampMagnitude(position, Radius - KnobRadius);
            PhoneControls.Direction = Quantise(position, DeadZone);
        }

        private void Release()
        {
            held = false;
            if (knob != null) knob.anchoredPosition = Vector2.zero;
            PhoneControls.Direction = Vector2.zero;
        }

        private void OnDisable()
        {
            // A disabled pad gets no pointer-up, so the heading is cleared here instead of staying
            // set.
            if (held) Release();
        }

        private void Update()
        {
            // The ring shows only in phone mode with a local player. A lost
            // finger — the ring hiding mid-hold, a touch the device never
            // reports the lift of — would otherwise keep steering.
            bool shown = PhoneMode.Enabled && NetworkClient.active
                && NetworkClient.localPlayer != null;
            // The active state is only set when it changes; hiding the ring mid-hold releases the
            // hold.
            if (ring != null && ring.gameObject.activeSelf != shown)
            {
                ring.gameObject.SetActive(shown);
                if (!shown && held) Release();
            }
            if (!held) return;
            var pointer = Pointer.current;
            // A lift the event system never reported is caught by polling the current pointer each
            // frame.
            if (pointer == null || !pointer.press.isPressed) Release();
        }
    }
}
