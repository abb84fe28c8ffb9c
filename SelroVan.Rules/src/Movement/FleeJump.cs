using System.Collections.Generic;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Movement
{
    /// <summary>
    /// Choosing footing for a jump away - a landing spot a few units off, clear, enterable and
    /// with nobody standing in the way.
    /// </summary>
    public static class FleeJump
    {
        /// <summary>The jump's distance range in world units.</summary>
        public const float MinDistance = 5f;
        public const float MaxDistance = 8f;

        /// <summary>The number of bearings tried, evenly spaced round the circle.</summary>
        public const int Bearings = 12;

        /// <summary>
        /// How many cells a candidate may be nudged to find clear ground.
        /// </summary>
        public const int NudgeCells = 2;

        /// <summary>
        /// Chooses where the jump lands - twelve bearings from one random start, earliest wins, each
        /// with its own random distance.
        /// </summary>
        /// <remarks>
        /// A candidate must be clear after the nudge, enterable for the jumper's terrain access, and
        /// free of other living bodies. On failure x and y stay at the jumper's position.
        /// </remarks>
        public static bool Pick(WalkGrid grid, Character who, IReadOnlyList<Character> others, IRandomSource random, out float x, out float y, float radius = 0.45f)
        {
            x = who?.X ?? 0f;
            y = who?.Y ?? 0f;

            if (grid == null || who == null || random == null)
            {
                return false;
            }

            var access = TerrainAccess.For(who);
            // The start bearing is a whole degree, and the other eleven follow at 30-degree steps
            // from it.
            var start = random.Range(0, 359) * System.Math.PI / 180.0;

            for (var bearing = 0; bearing < Bearings; bearing++)
            {
                var heading = start + bearing * (2 * System.Math.PI / Bearings);
                // Each bearing rolls its own distance: a roll of 50 gives 5 + 50 × 3 / 100 = 6.5
                // units.
                var distance = MinDistance + (random.Range(0, 100) * (MaxDistance - MinDistance) / 100f);
                var candidateX = who.X + (float)(System.Math.Cos(heading) * distance);
                var candidateY = who.Y + (float)(System.Math.Sin(heading) * distance);

                // The terrain and crowding tests use the nudged point, not the raw candidate.
                if (Placement.TryClearNear(grid, candidateX, candidateY, out var nudgedX, out var nudgedY, radius, NudgeCells)
                    && Terrain.CanEnter(grid.SectorAt(grid.CellAt(nudgedX, nudgedY)), access)
                    && NobodyAt(who, nudgedX, nudgedY, radius, others))
                {
                    x = nudgedX;
                    y = nudgedY;
                    return true;
                }
            }

            return false;
        }

        /// <summary>Whether no living body stands close enough to be in the way of the landing.</summary>
        /// <remarks>
        /// Two radii apart - the footprints' own meaning of in the way.
        /// </remarks>
        public static bool NobodyAt(Character who, float x, float y, float radius, IReadOnlyList<Character> others)
        {
            if (others == null)
            {
                return true;
            }

            // With the default radius of 0.45, a body closer than 0.9 units blocks the landing.
            var away = radius * 2f;

            for (var index = 0; index < others.Count; index++)
            {
                var other = others[index];

                // The jumper and dead bodies never block.
                if (other == null || other == who || !other.IsAlive)
                {
                    continue;
                }

                var dx = other.X - x;
                var dy = other.Y - y;

                if (dx * dx + dy * dy < away * away)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
