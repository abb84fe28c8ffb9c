/*
 * Lets the user drag a UI panel inside its parent rectangle. Settle first re-anchors the panel to
 * the parent's lower-left corner, using WindowLayout.Settle to keep the same rectangle, and only
 * settled panels can start a drag. OnBeginDrag records the corner and pointer in the parent's
 * local space, OnDrag moves the corner by the pointer's travel and clamps it with
 * WindowLayout.Clamp, and OnEndDrag raises the static Dropped event.
 */
using System;
using SelroVan.Rules.Ui;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SelroVan.UI
{
    /// <summary>Makes a panel draggable, keeping it within its surface.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class DraggablePanel : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private string windowName;
        private RectTransform panel;
        /// <summary>
        /// Snapshot taken at drag start; each OnDrag measures total travel from it rather than
        /// summing per-event deltas.
        /// </summary>
        private Vector2 grabbedCorner;
        private Vector2 grabbedPointer;
        /// <summary>
        /// Set only when OnBeginDrag succeeds, so OnDrag and OnEndDrag ignore drags that began on
        /// an unsettled panel.
        /// </summary>
        private bool dragging;

        public string WindowName => windowName;

        /// <summary>Raised when a drag lets go.</summary>
        public static event Action<DraggablePanel> Dropped;

        public RectTransform Panel
        {
            get
            {
                // RequireComponent guarantees this cast succeeds; the result is cached after the
                // first access.
                if (panel == null) panel = (RectTransform)transform;
                return panel;
            }
        }

        public RectTransform Surface => Panel.parent as RectTransform;

        /// <summary>Names the window.</summary>
        public void Name(string value) => windowName = value;

        /// <summary>
        /// Converts a stretch-everything layout into a corner-anchored one, where the inspector's
        /// corner and size are literally the rectangle. Idempotent, and does nothing until the
        /// surface has a size to convert against.
        /// </summary>
        public void Settle()
        {
            RectTransform surface = Surface;
            if (surface == null) return;

            float w = surface.rect.width;
            float h = surface.rect.height;
            // A zero-size surface, such as one not laid out yet, has nothing to convert against,
            // so Settle returns and can be called again later.
            if (w <= 0f || h <= 0f) return;

            if (IsSettled) return;

            // Reads the old anchors, pivot, position and size before any of them is overwritten
            // below.
            LayoutBox settled = WindowLayout.Settle(Of(Panel.anchorMin), Of(Panel.anchorMax), Of(Panel.pivot),
                Of(Panel.anchoredPosition), Of(Panel.sizeDelta), new LayoutPoint(w, h));
            Panel.anchorMin = Vector2.zero;
            Panel.anchorMax = Vector2.zero;
            Panel.pivot = Vector2.zero;
            // With both anchors equal, sizeDelta is the rect size, so a settled 200 by 100 result
            // gives a 200 by 100 panel.
            Panel.sizeDelta = new Vector2(settled.Width, settled.Height);
            Panel.anchoredPosition = new Vector2(settled.X, settled.Y);
        }

        public bool IsSettled => Panel.anchorMin == Vector2.zero && Panel.anchorMax == Vector2.zero
            && Panel.pivot == Vector2.zero;

        /// <summary>The panel's corner; settled panels only.</summary>
        public Vector2 Corner { get => Panel.anchoredPosition; set => Panel.anchoredPosition = value; }

        public LayoutPoint SurfaceSize
        {
            get
            {
                RectTransform surface = Surface;
                return surface == null ? new LayoutPoint(0f, 0f) : new LayoutPoint(surface.rect.width, surface.rect.height);
            }
        }

        public LayoutPoint Size => new LayoutPoint(Panel.rect.width, Panel.rect.height);

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsSettled) return;
            if (Local(eventData, out Vector2 pointer) == false) return;
            grabbedCorner = Panel.anchoredPosition;
            grabbedPointer = pointer;
            dragging = true;
            RectTransform surface = Surface;
            // Moves the surface, not the panel, to the end of its own parent's children, so it
            // draws above its siblings.
            if (surface != null && surface.parent != null) surface.SetAsLastSibling();
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!dragging) return;
            if (!Local(eventData, out Vector2 pointer)) return;

            // Example: corner (50, 40) grabbed with the pointer at (100, 100); the pointer at
            // (130, 90) gives a corner of (80, 30) before clamping.
            Vector2 corner = grabbedCorner + (pointer - grabbedPointer);
            LayoutPoint clamped = WindowLayout.Clamp(new LayoutBox(corner.x, corner.y, Size.X, Size.Y), SurfaceSize);
            Panel.anchoredPosition = new Vector2(clamped.X, clamped.Y);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!dragging) return;
            dragging = false;
            // The event is static, so subscribers hear every panel's drops and tell them apart by
            // the argument.
            Dropped?.Invoke(this);
        }

        private bool Local(PointerEventData eventData, out Vector2 point)
        {
            point = Vector2.zero;
            RectTransform surface = Surface;
            if (surface == null) return false;
            // Returns false when the screen point can't be mapped onto the surface, and the caller
            // then skips that event.
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(surface, eventData.position,
                eventData.pressEventCamera, out point);
        }

        private static LayoutPoint Of(Vector2 value) => new LayoutPoint(value.x, value.y);
    }
}
