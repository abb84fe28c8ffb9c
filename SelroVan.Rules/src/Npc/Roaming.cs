using System;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Movement;

namespace SelroVan.Rules.Npc
{
    /// <summary>
    /// Where an idle mobile wanders. Which step it takes is checked against the walk grid.
    /// </summary>
    public static class Roaming
    {
        /// <summary>
        /// How far a sentinel mobile may stray from where it was spawned before it heads back.
        /// </summary>
        public const float SentinelRadius = 1.5f;

        /// <summary>
        /// How far any other mobile may stray from where it was spawned before it heads back.
        /// </summary>
        public const float WanderRadius = 8f;

        /// <summary>One turn in eight.</summary>
        public static bool RollsToWander(IRandomSource random) => random.Bits(3) == 0;

        /// <summary>The sentinel radius for a sentinel, the wander radius for everything else.</summary>
        public static float RadiusFor(Character monster)
        {
            // Sentinel mobiles stay within 1.5 units of home, the rest within 8.
            return monster.ActFlags.HasFlag(ActFlags.Sentinel) ? SentinelRadius : WanderRadius;
        }

        /// <summary>Whether a mobile would wander at all this step.</summary>
        public static bool MayWander(Character monster)
        {
            // Mobiles in combat, dead ones and players never wander.
            if (monster == null || !monster.IsNpc || monster.Fighting != null || !monster.IsAlive)
            {
                return false;
            }
            return MovementRules.CanMove(monster.Position);
        }

        /// <summary>
        /// <para>Which world position to take the mobile's next step toward, or false when it
        /// should stay where it is this tick.</para>
        /// <para>A mobile past its radius steps back toward home; otherwise it steps in one of
        /// eight random directions. Either way it moves only one turn in eight
        /// (<see cref="RollsToWander"/>), and only when the straight line to the destination
        /// is clear.</para>
        /// </summary>
        public static bool TryPickDestination(Character monster, WalkGrid grid, IRandomSource random,
            float homeX, float homeY, float stepDistance, out float toX, out float toY)
        {
            // The outputs default to the current position so a caller reading them after a false
            // return stays put.
            toX = monster != null ? monster.X : 0;
            toY = monster != null ? monster.Y : 0;
            if (!MayWander(monster) || grid == null || random == null)
            {
                return false;
            }
            if (!RollsToWander(random))
            {
                return false;
            }

            float radius = RadiusFor(monster);
            float outX = monster.X - homeX;
            float outY = monster.Y - homeY;
            float tx, ty;
            // Compares squared lengths so the square root is only taken when the mobile must head
            // home.
            if (outX * outX + outY * outY > radius * radius)
            {
                float length = (float)Math.Sqrt(outX * outX + outY * outY);
                // Guards the division below; reachable only if the radius were zero or negative.
                if (length <= 0.0001f)
                {
                    return false;
                }
                tx = -outX / length;
                ty = -outY / length;
            }
            else
            {
                // Range(0, 7) is inclusive here, picking one of the eight directions.
                DirectionToVector(random.Range(0, 7), out tx, out ty);
            }

            // The step is stepDistance long in any direction, since each direction vector has
            // about unit length.
            float destinationX = monster.X + tx * stepDistance;
            float destinationY = monster.Y + ty * stepDistance;
            // A wander that cannot be walked in a straight line is not taken: the mobile
            // stays until the next roll comes up clear.
            if (!grid.IsPathClear(monster.X, monster.Y, destinationX, destinationY))
            {
                return false;
            }
            toX = destinationX;
            toY = destinationY;
            return true;
        }

        /// <summary>
        /// One unit step per direction, with north as +Y and east as +X, and the diagonals at
        /// <c>0.707</c> so a wanderer's pace is the same whatever way it heads.
        /// </summary>
        private static void DirectionToVector(int direction, out float x, out float y)
        {
            switch (direction)
            {
                case 0: x = 0f; y = 1f; return;      // North
                case 1: x = 1f; y = 0f; return;      // East
                case 2: x = 0f; y = -1f; return;     // South
                case 3: x = -1f; y = 0f; return;     // West
                case 4: x = 0.707f; y = 0.707f; return;
                case 5: x = 0.707f; y = -0.707f; return;
                case 6: x = -0.707f; y = 0.707f; return;
                default: x = -0.707f; y = -0.707f; return;   // 7, SouthWest
            }
        }
    }
}
