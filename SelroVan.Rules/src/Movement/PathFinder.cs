using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Movement
{
    /// <summary>
    /// A cheapest path on a <see cref="WalkGrid"/>, A* with a weighted terrain cost.
    /// <para>
    /// Each step costs <see cref="StraightStepCost"/> or <see cref="DiagonalStepCost"/>, plus
    /// <see cref="TerrainWeight"/> per unit of <see cref="SectorTable.TransitionCost"/> between
    /// the two cells' sectors. The open set is a binary min-heap ordered by g + h.
    /// </para>
    /// </summary>
    public class PathFinder
    {
        /// <summary>The most cells a single search expands before it gives up.</summary>
        public int MaxCellsExplored = 20000;

        /// <summary>The cost of a straight step.</summary>
        public const int StraightStepCost = 10;

        /// <summary>
        /// The cost of a diagonal step: sqrt(2) * 10, rounded down.
        /// </summary>
        public const int DiagonalStepCost = 14;

        /// <summary>
        /// The cost added per unit of <see cref="SectorTable.TransitionCost"/>.
        /// </summary>
        public const int TerrainWeight = 2;

        /// <summary>
        /// Finds the cheapest walkable route from one cell to another.
        /// <para>
        /// Returns false - with the path left empty - when there is none, or when the search would
        /// run away; a caller that asked for a route is told there is nowhere to go rather than
        /// handed the start back. A start equal to the goal is the one case that is not unreachable:
        /// it resolves to the single-cell path <c>[start]</c> without opening anything.
        /// </para>
        /// </summary>
        public bool TryFindPath(WalkGrid grid, GridPoint start, GridPoint goal, List<GridPoint> path)
        {
            if (grid == null)
            {
                throw new ArgumentNullException(nameof(grid));
            }
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // The path is cleared first, so every false return leaves it empty.
            path.Clear();
            // A blocked start or goal is unreachable even when the two are the same cell.
            if (grid.IsBlocked(start) || grid.IsBlocked(goal))
            {
                return false;
            }
            if (start == goal)
            {
                path.Add(start);
                return true;
            }

            // The search state lives on the instance and is reused between calls, so one
            // PathFinder cannot run two searches at once.
            gScore.Clear();
            cameFrom.Clear();
            open.Clear();

            gScore[start] = 0;
            open.Push(start, Heuristic(start, goal, grid.AllowDiagonal));

            int explored = 0;
            while (open.Count > 0)
            {
                // Cells can sit in the heap more than once with stale scores; the goal check still
                // holds because the first pop of the goal carries its cheapest score.
                GridPoint current = open.Pop();
                if (current == goal)
                {
                    Reconstruct(current, path);
                    return true;
                }
                // Counts every pop, stale duplicates included, toward the limit.
                if (++explored > MaxCellsExplored)
                {
                    return false;
                }

                // Reads the best known score, not the one the cell was pushed with, so a stale pop
                // still expands with current costs.
                int currentScore = gScore[current];
                grid.Neighbours(current, neighbours);
                foreach (GridPoint neighbour in neighbours)
                {
                    // A step is diagonal when both coordinates change.
                    int stepCost = neighbour.X != current.X && neighbour.Y != current.Y
                        ? DiagonalStepCost
                        : StraightStepCost;
                    // Crossing into a different kind of sector costs extra.
                    stepCost += SectorTable.TransitionCost(
                        grid.SectorAt(current), grid.SectorAt(neighbour)) * TerrainWeight;

                    int tentative = currentScore + stepCost;
                    // An unseen cell or a cheaper route both record the new score and push the
                    // cell again rather than updating it in the heap.
                    if (!gScore.TryGetValue(neighbour, out int known) || tentative < known)
                    {
                        gScore[neighbour] = tentative;
                        cameFrom[neighbour] = current;
                        open.Push(neighbour, tentative + Heuristic(neighbour, goal, grid.AllowDiagonal));
                    }
                }
            }

            // Exhausted without reaching the goal: nothing walkable connects the two.
            return false;
        }

        /// <summary>
        /// A* estimate of the cost left to walk.
        /// <para>
        /// No step is cheaper than its plain straight or diagonal cost - the terrain weighting
        /// only ever adds to it - so this estimate never overestimates and the path it
        /// reconstructs is still the cheapest one.
        /// </para>
        /// </summary>
        private static int Heuristic(GridPoint a, GridPoint b, bool allowDiagonal)
        {
            int dx = Math.Abs(a.X - b.X);
            int dy = Math.Abs(a.Y - b.Y);
            if (!allowDiagonal)
            {
                // Without diagonals this is the Manhattan distance times 10.
                return StraightStepCost * (dx + dy);
            }
            int diagonal = Math.Min(dx, dy);
            int straight = Math.Max(dx, dy) - diagonal;
            // Example: dx 5, dy 2 gives 2 diagonals and 3 straights, 28 + 30 = 58.
            return DiagonalStepCost * diagonal + StraightStepCost * straight;
        }

        /// <summary>Walks the came-from links back to the start and reverses them into a route.</summary>
        private void Reconstruct(GridPoint goal, List<GridPoint> path)
        {
            GridPoint cell = goal;
            path.Add(cell);
            // The start has no came-from entry, which ends the walk there.
            while (cameFrom.TryGetValue(cell, out GridPoint previous))
            {
                cell = previous;
                path.Add(cell);
            }
            path.Reverse();
        }

        private readonly Dictionary<GridPoint, int> gScore = new Dictionary<GridPoint, int>();
        private readonly Dictionary<GridPoint, GridPoint> cameFrom = new Dictionary<GridPoint, GridPoint>();
        private readonly List<GridPoint> neighbours = new List<GridPoint>();
        private readonly MinHeap open = new MinHeap();

        /// <summary>
        /// A binary min-heap of grid cells keyed by score.
        /// </summary>
        private sealed class MinHeap
        {
            public int Count => cells.Count;

            public void Clear()
            {
                cells.Clear();
                scores.Clear();
            }

            public void Push(GridPoint cell, int score)
            {
                cells.Add(cell);
                scores.Add(score);
                int index = cells.Count - 1;
                while (index > 0)
                {
                    int parent = (index - 1) / 2;
                    // Equal scores stop the sift, so ties keep insertion order only loosely; no
                    // ordering among equals is promised.
                    if (scores[parent] <= scores[index])
                    {
                        break;
                    }
                    Swap(parent, index);
                    index = parent;
                }
            }

            public GridPoint Pop()
            {
                // Pop assumes a non-empty heap; the search only calls it while Count > 0.
                GridPoint top = cells[0];
                int last = cells.Count - 1;
                // When the last element is the top, it is copied onto itself and then removed,
                // leaving the heap empty.
                cells[0] = cells[last];
                scores[0] = scores[last];
                cells.RemoveAt(last);
                scores.RemoveAt(last);

                int index = 0;
                while (true)
                {
                    int left = index * 2 + 1;
                    int right = left + 1;
                    int smallest = index;
                    if (left < cells.Count && scores[left] < scores[smallest])
                    {
                        smallest = left;
                    }
                    if (right < cells.Count && scores[right] < scores[smallest])
                    {
                        smallest = right;
                    }
                    if (smallest == index)
                    {
                        break;
                    }
                    Swap(index, smallest);
                    index = smallest;
                }
                return top;
            }

            private void Swap(int a, int b)
            {
                (cells[a], cells[b]) = (cells[b], cells[a]);
                (scores[a], scores[b]) = (scores[b], scores[a]);
            }

            private readonly List<GridPoint> cells = new List<GridPoint>();
            private readonly List<Int32> scores = new List<Int32>();
        }
    }
}
