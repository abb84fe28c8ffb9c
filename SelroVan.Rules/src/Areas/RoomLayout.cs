using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    /// <summary>One room's position on the grid, in rooms from the area's own origin.</summary>
    public struct RoomPlacement
    {
        public int Vnum;
        public int X;
        public int Y;
    }

    /// <summary>
    /// Decides where each of an area's rooms sits on a grid.
    /// <para>
    /// Starting from the lowest room vnum and walking the exits outwards.
    /// A room reached the second time, from a different direction, is checked
    /// rather than moved, so a contradictory exit is reported instead of
    /// silently drawn over.
    /// </para>
    /// </summary>
    public sealed class RoomLayout
    {
        private readonly Dictionary<int, RoomPlacement> placements = new Dictionary<int, RoomPlacement>();
        private readonly List<string> conflicts = new List<string>();

        public IReadOnlyDictionary<int, RoomPlacement> Placements
        {
            get { return placements; }
        }

        private readonly Dictionary<int, int> floors = new Dictionary<int, int>();

        /// <summary>
        /// Each room's floor: the connected piece the walk reached it in, numbered from 1 in
        /// the order the pieces were started. Rooms joined only by up and down exits are on
        /// different floors.
        /// </summary>
        public IReadOnlyDictionary<int, int> FloorOf
        {
            get { return floors; }
        }

        /// <summary>Lowest and highest grid coordinates in use.</summary>
        public int MinX { get; private set; }
        public int MaxX { get; private set; }
        public int MinY { get; private set; }
        public int MaxY { get; private set; }

        public int WidthInRooms
        {
            // Zero with no rooms, since Min and Max are meaningless before the first Place.
            get { return placements.Count == 0 ? 0 : MaxX - MinX + 1; }
        }

        public int HeightInRooms
        {
            get { return placements.Count == 0 ? 0 : MaxY - MinY + 1; }
        }

        /// <summary>
        /// Disconnected pieces and exits that contradict the grid.
        /// </summary>
        public IReadOnlyList<string> Conflicts
        {
            get { return conflicts; }
        }

        /// <summary>
        /// Exit 0 is north and steps towards +Y, 1 is east (+X), 2 is south
        /// (-Y) and 3 is west (-X).
        /// </summary>
        private static readonly int[] StepX = { 0, 1, 0, -1 };
        /// <summary>
        /// Only exits 0 to 3 are walked; any higher exit index has no step here.
        /// </summary>
        private static readonly int[] StepY = { 1, 0, -1, 0 };

        public static RoomLayout Build(AreaFile area)
        {
            RoomLayout layout = new RoomLayout();
            if (area == null || area.Rooms.Count == 0) return layout;

            Dictionary<int, RoomData> byVnum = new Dictionary<int, RoomData>();
            List<int> order = new List<int>();

            foreach (RoomData data in area.Rooms)
            {
                byVnum[data.Vnum] = data;
                order.Add(data.Vnum);
            }

            // Lowest vnum first.
            order.Sort();

            Queue<int> queue = new Queue<int>();
            bool first = true;
            int component = 0;

            foreach (int start in order)
            {
                if (layout.placements.ContainsKey(start)) continue;

                component++;
                if (component > 1)
                {
                    layout.conflicts.Add(
                        $"Room {start} begins a disconnected piece; it is placed at the origin and " +
                        "will overlap whatever is already there.");
                }

                // Every disconnected piece also starts at (0,0), so its rooms can share cells with
                // the first piece.
                layout.Place(start, 0, 0, ref first);
                layout.floors[start] = component;
                queue.Enqueue(start);

                while (queue.Count > 0)
                {
                    int vnum = queue.Dequeue();
                    RoomPlacement from = layout.placements[vnum];

                    for (int direction = 0; direction <= 3; direction++)
                    {
                        // Exits must have at least four entries, one per direction, possibly null.
                        ExitData exit = byVnum[vnum].Exits[direction];
                        if (exit == null) continue;

                        // An exit to a room that is not in this area is
                        // someone else's map to draw.
                        if (!byVnum.ContainsKey(exit.ToVnum)) continue;

                        int x = from.X + StepX[direction];
                        int y = from.Y + StepY[direction];

                        if (layout.placements.TryGetValue(exit.ToVnum, out RoomPlacement existing))
                        {
                            if (existing.X != x || existing.Y != y)
                            {
                                layout.conflicts.Add(
                                    $"Room {vnum} door {direction} wants {exit.ToVnum} at ({x},{y}), " +
                                    $"but it is already at ({existing.X},{existing.Y}).");
                            }
                            // The first position found by the breadth-first walk is kept; later
                            // disagreeing exits are only reported.
                            continue;
                        }

                        layout.Place(exit.ToVnum, x, y, ref first);
                        layout.floors[exit.ToVnum] = component;
                        queue.Enqueue(exit.ToVnum);
                    }
                }
            }

            return layout;
        }

        /// <summary>
        /// The bounds grow as rooms are placed; 'first' is shared across pieces so the first room
        /// resets them once.
        /// </summary>
        private void Place(int vnum, int x, int y, ref bool first)
        {
            placements[vnum] = new RoomPlacement { Vnum = vnum, X = x, Y = y };

            if (first)
            {
                MinX = MaxX = x;
                MinY = MaxY = y;
                first = false;
                return;
            }

            if (x < MinX) MinX = x;
            if (x > MaxX) MaxX = x;
            if (y < MinY) MinY = y;
            if (y > MaxY) MaxY = y;
        }
    }
}
