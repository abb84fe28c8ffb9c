using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// The display projection, and nothing else.
    ///
    /// The data is square: one tile is width 1, height 1. Isometric is how
    /// that same grid is drawn on screen, a tile twice as wide as it is tall.
    /// Every projection lives here, so no component applies its own.
    ///
    /// <see cref="Square"/> switches the projection off.
    /// </summary>
    public static class IsoView
    {
        /// <summary>One tile's drawn size: twice as wide as it is tall.</summary>
        public const float CellWidth = 1.5f;
        /// <summary>
        /// Half-sizes 0.75 and 0.375 carry each square axis. CellWidth must stay twice CellHeight
        /// for the drawn tile shape.
        /// </summary>
        public const float CellHeight = 0.75f;

        /// <summary>How far above its square's point a wall sprite is anchored on screen.</summary>
        public const float WallBias = 0.2f;

        public static bool Square { get; set; }

        /// <summary>True while drawing isometrically.</summary>
        public static bool Enabled => !Square;

        /// <summary>Square → screen.</summary>
        public static Vector2 Project(Vector2 world)
        {
            // Example: (1,0) projects to (0.75,0.375), and (0,1) projects to (-0.75,0.375).
            return new Vector2((world.x - world.y) * (CellWidth / 2f), (world.x + world.y) * (CellHeight / 2f));
        }

        /// <summary>Screen → square, the inverse of <see cref="Project"/>.</summary>
        public static Vector2 Unproject(Vector2 drawn)
        {
            float a = drawn.x / (CellWidth / 2f);
            float b = drawn.y / (CellHeight / 2f);
            // a is x-y and b is x+y, recovered from the two scalings. Example: (0.75,0.375) gives
            // a=1, b=1, which returns (1,0).
            return new Vector2((a + b) * 0.5f, (b - a) * 0.5f);
        }

        /// <summary>
        /// The drawn half-axes of a circle of square-unit radius.
        /// </summary>
        public static Vector2 RadiusScale => new Vector2(
            (CellWidth / 2f) * Mathf.Sqrt(2f),
            (CellHeight / 2f) * Mathf.Sqrt(2f));

        public static Vector3 Visual(Vector3 world)
        {
            // In square view the world position is also the drawn position.
            if (!Enabled) return world;
            Vector2 projected = Project(world);
            return new Vector3(projected.x, projected.y, world.z);
        }

        /// <summary>Projects a world delta without moving the origin; useful for projected child sprites.</summary>
        public static Vector2 ProjectDelta(Vector2 delta)
        {
            return Project(delta);
        }

        /// <summary>
        /// The axis-aligned WORLD rectangle that covers a drawn-space
        /// rectangle centred on a point. In iso that rectangle's four
        /// corners are not the four screen corners, so culling against the
        /// unprojected half-size would drop anything sitting at a corner
        /// while it still stood on screen.
        /// </summary>
        public static void ViewBounds(Vector3 centre, float halfWidth, float halfHeight,
                                      out Vector2 min, out Vector2 max)
        {
            // In square view the drawn rectangle already is the world rectangle.
            if (!Enabled)
            {
                min = new Vector2(centre.x - halfWidth, centre.y - halfHeight);
                max = new Vector2(centre.x + halfWidth, centre.y + halfHeight);
                return;
            }
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            // All four corners are unprojected and the result is the bounding box of them.
            foreach ((float sx, float sy) in new[] { (-1f, -1f), (1f, -1f), (-1f, 1f), (1f, 1f) })
            {
                Vector2 corner = Unproject(new Vector2(centre.x + sx * halfWidth,
                                                      centre.y + sy * halfHeight));
                min = Vector2.Min(min, corner);
                max = Vector2.Max(max, corner);
            }
        }

        /// <summary>
        /// Snaps to the pixel grid after projecting. Example: at 32 pixels per unit, x 0.74 becomes
        /// 24/32 = 0.75. z is not rounded.
        /// </summary>
        public static Vector3 VisualSnapped(Vector3 world, float pixelsPerUnit)
        {
            Vector3 visual = Visual(world);
            return new Vector3(
                Mathf.Round(visual.x * pixelsPerUnit) / pixelsPerUnit,
                Mathf.Round(visual.y * pixelsPerUnit) / pixelsPerUnit,
                visual.z);
        }

        /// <summary>Deactivates every active child of a layer.</summary>
        public static void HideChildren(Transform layer)
        {
            if (layer == null) return;
            for (int i = 0; i < layer.childCount; i++)
            {
                GameObject c = layer.GetChild(i).gameObject;
                // Already inactive children are left untouched.
                if (c.activeSelf) c.SetActive(false);
            }
        }

        public static bool WallsEnabled { get; set; } = true;
        public static bool FadeEnabled { get; set; } = true;
    }
}
