using System;
using System.Collections.Generic;
using SelroVan.Rules.Movement;

namespace SelroVan.Game
{
    /// <summary>
    /// Walks a body along a route found on the walk grid: each step it is asked which way to
    /// head, and it answers with the direction of the next cell of its route, or of the goal
    /// itself on the last leg. The route is found again when the goal moves to another cell,
    /// when it has stood for <see cref="RepathSeconds"/>, or after the body has been blocked
    /// <see cref="BlockedLimit"/> steps in a row.
    /// </summary>
    public class PathWalker
    {
        /// <summary>Seconds a route is followed before it is found again.</summary>
        public float RepathSeconds = 1f;

        /// <summary>Blocked steps in a row that make the walker look for another way.</summary>
        public int BlockedLimit = 3;

        /// <summary>How close to a cell's centre counts as having reached it.</summary>
        public float WaypointReach = 0.25f;

        private readonly PathFinder finder = new PathFinder();
        private readonly List<GridPoint> route = new List<GridPoint>();
        private bool routed;
        private int next;
        private GridPoint goalCell;
        private float routedAt;
        private int blocked;

        /// <summary>Drops the route, so the next step finds a new one.</summary>
        public void Reset()
        {
            route.Clear();
            routed = false;
            next = 0;
            blocked = 0;
        }

        /// <summary>The last step could not be taken.</summary>
        public void Blocked()
        {
            blocked++;
        }

        /// <summary>The last step was taken.</summary>
        public void Moved()
        {
            blocked = 0;
        }

        /// <summary>
        /// The direction, of length one, to head in from (<paramref name="x"/>, <paramref name="y"/>)
        /// toward (<paramref name="goalX"/>, <paramref name="goalY"/>). False, with no direction,
        /// when the grid has no route there or the goal is already reached.
        /// </summary>
        public bool Steer(WalkGrid grid, float x, float y, float goalX, float goalY, float now,
                          out float directionX, out float directionY)
        {
            directionX = 0f;
            directionY = 0f;
            if (grid == null) return false;

            GridPoint goal = grid.CellAt(goalX, goalY);
            if (!routed || goal != goalCell || now - routedAt >= RepathSeconds || blocked >= BlockedLimit)
            {
                goalCell = goal;
                routedAt = now;
                blocked = 0;
                routed = finder.TryFindPath(grid, grid.CellAt(x, y), goal, route);
                if (!routed) return false;
                // The first cell of a route is the one the body stands in.
                next = route.Count > 1 ? 1 : 0;
            }

            // Cells already reached are passed over; the last leg heads for the goal point.
            while (next < route.Count - 1)
            {
                grid.CellCentre(route[next], out float centreX, out float centreY);
                float awayX = centreX - x;
                float awayY = centreY - y;
                if (awayX * awayX + awayY * awayY > WaypointReach * WaypointReach) break;
                next++;
            }

            float toX = goalX;
            float toY = goalY;
            if (next < route.Count - 1) grid.CellCentre(route[next], out toX, out toY);

            float dx = toX - x;
            float dy = toY - y;
            float length = (float)Math.Sqrt(dx * dx + dy * dy);
            if (length < 0.0001f) return false;
            directionX = dx / length;
            directionY = dy / length;
            return true;
        }
    }
}
