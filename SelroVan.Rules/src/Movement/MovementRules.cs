using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Movement
{
    /// <summary>
    /// How fast a character moves over the walk grid, and whether a step is taken.
    /// </summary>
    public static class MovementRules
    {
        /// <summary>
        /// Speed on flat ground, in world units a second.
        /// </summary>
        public const float BaseSpeed = 4f;

        /// <summary>
        /// How much each unit of terrain cost slows a character.
        /// </summary>
        public const float TerrainDrag = 0.08f;

        /// <summary>
        /// Below this input length there is no intended direction.
        /// </summary>
        public const float IntentDeadzone = 0.05f;

        /// <summary>Keeps a body's centre away from walls so it cannot clip one.</summary>
        public const float DefaultRadius = 0.45f;

        /// <summary>
        /// A character moves while it is standing or fighting.
        /// </summary>
        public static bool CanMove(Position position)
        {
            return position == Position.Standing || position == Position.Fighting;
        }

        /// <summary>
        /// The factor a terrain cost scales speed by: 1 on flat ground (cost 0), less as the
        /// cost rises. A negative cost counts as 0.
        /// </summary>
        public static float SpeedMultiplier(int terrainCost)
        {
            if (terrainCost < 0)
            {
                terrainCost = 0;
            }
            // Cost 10 gives 1 / 1.8, about 0.56 of base speed.
            return 1f / (1f + terrainCost * TerrainDrag);
        }

        /// <summary>
        /// The speed a character may move across a cell of its sector at, in world units a second,
        /// after the character's affects have adjusted the sector's cost.
        /// </summary>
        public static float SpeedFor(SectorType sector, AffFlags affects)
        {
            int cost = SectorTable.ApplyAffectModifiers(SectorTable.Cost(sector), affects);
            return BaseSpeed * SpeedMultiplier(cost);
        }

        /// <summary>
        /// Attempts a step in the direction of <paramref name="intentX"/>/<paramref name="intentY"/>
        /// from a world position, at the speed of the sector the position lies in.
        /// <para>
        /// A step blocked head-on slides along the wall rather than stopping dead: the walkable
        /// component is kept even when the other is not.
        /// </para>
        /// </summary>
        public static bool TryStep(WalkGrid grid, float fromX, float fromY, float intentX, float intentY,
            float deltaSeconds, AffFlags affects,
            out float toX, out float toY, float radius = DefaultRadius)
        {
            toX = fromX;
            toY = fromY;
            if (grid == null || deltaSeconds <= 0f)
            {
                return false;
            }
            float length = (float)System.Math.Sqrt(intentX * intentX + intentY * intentY);
            if (length < IntentDeadzone)
            {
                return false;
            }
            // Normalised so speed does not depend on input length; a diagonal stick moves no
            // faster.
            intentX /= length;
            intentY /= length;

            // Speed comes from the cell being left, not the one entered.
            float speed = SpeedFor(grid.SectorAt(grid.CellAt(fromX, fromY)), affects) * deltaSeconds;
            float nextX = fromX + intentX * speed;
            float nextY = fromY + intentY * speed;

            if (grid.IsAreaClear(nextX, nextY, radius))
            {
                toX = nextX;
                toY = nextY;
                return true;
            }
            // Try each axis alone so a blocked diagonal slides along the wall.
            if (grid.IsAreaClear(nextX, fromY, radius))
            {
                toX = nextX;
            }
            // Checks Y from the possibly updated X, so both axis moves must be clear together.
            if (grid.IsAreaClear(toX, nextY, radius))
            {
                toY = nextY;
            }
            // False only when neither axis could move.
            return toX != fromX || toY != fromY;
        }
    }
}
