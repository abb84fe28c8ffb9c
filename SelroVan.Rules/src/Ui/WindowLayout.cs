using System;

namespace SelroVan.Rules.Ui
{
    /// <summary>
    /// Where windows sit. A window's place is kept as a fraction of the room it has to move in
    /// (the surface less its own size) on each axis, 0 at the bottom-left and 1 at the top-right,
    /// so it lands in the same spot however big the screen is.
    /// </summary>
    public static class WindowLayout
    {
        /// <summary>
        /// The rectangle an anchored panel covers, as a bottom-left corner and a size: anchors,
        /// pivot, anchored position and size delta worked out against the surface's size.
        /// </summary>
        public static LayoutBox Settle(LayoutPoint anchorMin, LayoutPoint anchorMax, LayoutPoint pivot,
            LayoutPoint anchoredPosition, LayoutPoint sizeDelta, LayoutPoint surface)
        {
            // The anchors mark out a part of the surface; the size delta is added to it.
            float anchorLeft = anchorMin.X * surface.X;
            float anchorBottom = anchorMin.Y * surface.Y;
            float anchorWidth = (anchorMax.X - anchorMin.X) * surface.X;
            float anchorHeight = (anchorMax.Y - anchorMin.Y) * surface.Y;
            float width = anchorWidth + sizeDelta.X;
            float height = anchorHeight + sizeDelta.Y;

            // The pivot sits at its share of the anchored part, moved by the anchored position,
            // and the corner is the pivot's share of the size back from there.
            float pivotX = anchorLeft + anchorWidth * pivot.X + anchoredPosition.X;
            float pivotY = anchorBottom + anchorHeight * pivot.Y + anchoredPosition.Y;
            return new LayoutBox(pivotX - pivot.X * width, pivotY - pivot.Y * height, width, height);
        }

        /// <summary>
        /// The corner that keeps the box wholly on the surface; a box bigger than the surface
        /// keeps to the bottom-left.
        /// </summary>
        public static LayoutPoint Clamp(LayoutBox box, LayoutPoint surface)
        {
            return new LayoutPoint(Within(box.X, surface.X - box.Width), Within(box.Y, surface.Y - box.Height));
        }

        /// <summary>A corner as a fraction of the room the window has to move in; 0 where it has none.</summary>
        public static LayoutPoint Fraction(LayoutPoint corner, LayoutPoint size, LayoutPoint surface)
        {
            return new LayoutPoint(Share(corner.X, surface.X - size.X), Share(corner.Y, surface.Y - size.Y));
        }

        /// <summary>The corner a fraction stands for on this surface, kept on it.</summary>
        public static LayoutPoint Restore(LayoutPoint fraction, LayoutPoint size, LayoutPoint surface)
        {
            float roomX = Math.Max(0f, surface.X - size.X);
            float roomY = Math.Max(0f, surface.Y - size.Y);
            return new LayoutPoint(Within(Unit(fraction.X) * roomX, roomX), Within(Unit(fraction.Y) * roomY, roomY));
        }

        /// <summary>Whether a stored fraction is one: a number on each axis from 0 to 1.</summary>
        public static bool Sane(LayoutPoint fraction)
        {
            return IsUnit(fraction.X) && IsUnit(fraction.Y);
        }

        private static bool IsUnit(float value) => !float.IsNaN(value) && value >= 0f && value <= 1f;

        private static float Unit(float value) => float.IsNaN(value) ? 0f : Math.Min(1f, Math.Max(0f, value));

        private static float Within(float value, float room)
        {
            if (room <= 0f) return 0f;
            return Math.Min(room, Math.Max(0f, value));
        }

        private static float Share(float value, float room)
        {
            if (room <= 0f) return 0f;
            return Unit(value / room);
        }
    }
}
