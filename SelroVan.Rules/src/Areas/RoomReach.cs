using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// Which described rooms are close enough to a character's room to be drawn.
    /// Built once, when the rooms load, and asked every frame, so the walk through
    /// the rooms is kept out of the draw path entirely.
    ///
    /// Only **described** rooms belong here. Must not touch the graphics backend,
    /// so it can be run without opening a window.
    /// </summary>
    public static class RoomReach
    {
        /// <summary>
        /// How many rooms away a room counts as near.
        /// </summary>
        public const int WithinRooms = 5;

        /// <summary>
        /// Extra margin, in world cells.
        /// </summary>
        public const int Margin = 2;

        /// <summary>
        /// How many rooms away the search goes, following exits in either
        /// direction, before it stops.
        /// </summary>
        public const int Depth = 7;

        /// <summary>Count of entries in the table.</summary>
        public static int Count => reach.Count;

        /// <summary>Drop it, so a world can be built more than once without old rooms leaking in.</summary>
        public static void Clear() => reach.Clear();

        /// <summary>True when <paramref name="to"/> is in reach of <paramref name="from"/>.</summary>
        /// <remarks>
        /// **Fail open.** Where nothing has been built, or nothing was built for
        /// <paramref name="from"/>, everything stays drawn.
        /// </remarks>
        public static bool Within(int from, int to)
        {
            if (from == to) return true;
            if (reach.Count == 0) return true;
            if (!reach.TryGetValue(from, out HashSet<int> near)) return true;
            return near.Contains(to);
        }

        /// <summary>
        /// Fills the table from the rooms that are loaded. Not run again as rooms
        /// load later.
        /// </summary>
        public static void Build()
        {
            Clear();

            // The exits, reduced to adjacency between rooms that have a position.
            Dictionary<int, List<int>> neighbours = new Dictionary<int, List<int>>();
            // Rooms are only walked if DescribedRooms lists them. Exits leading to rooms with no
            // centre are dropped, so those rooms are never counted near.
            foreach (int vnum in WorldRooms.DescribedRooms)
            {
                if (!WorldRooms.TryDescribe(vnum, out RoomData data) || data?.Exits == null) continue;

                List<int> into = null;
                // Directions 0-5 cover all six exits, up and down included, so rooms on other
                // floors can be near.
                for (int direction = 0; direction <= 5; direction++)
                {
                    ExitData exit = data.Exits[direction];
                    if (exit == null) continue;
                    if (!WorldRooms.TryCentreOf(exit.ToVnum, out _)) continue;

                    (into ?? (into = new List<int>())).Add(exit.ToVnum);
                }
                if (into != null) neighbours[vnum] = into;
            }

            // An exit can be one-way, so the search follows adjacency **in both
            // directions**; otherwise a room would be unreachable from the other
            // side, and the answer would depend on which end was asked.
            Dictionary<int, List<int>> adjacency = new Dictionary<int, List<int>>();
            void Join(int from, int to)
            {
                if (!adjacency.TryGetValue(from, out List<int> onward))
                    adjacency[from] = onward = new List<int>();
                // Contains keeps each neighbour listed once when exits run both ways. It is a
                // linear scan, which suits six exits or fewer per room.
                if (!onward.Contains(to)) onward.Add(to);
            }
            foreach (KeyValuePair<int, List<int>> edge in neighbours)
                foreach (int to in edge.Value)
                {
                    Join(edge.Key, to);
                    Join(to, edge.Key);
                }

            Queue<(int Room, int Rooms)> breadth = new Queue<(int, int)>();

            foreach (int here in WorldRooms.DescribedRooms)
            {
                // Seeding near with here stops the search from re-entering its start.
                HashSet<int> near = new HashSet<int> { here };
                breadth.Clear();
                breadth.Enqueue((here, 0));

                while (breadth.Count > 0)
                {
                    (int room, int rooms) = breadth.Dequeue();

                    // Not followed onward past Depth rooms.
                    if (rooms == Depth) continue;
                    if (!adjacency.TryGetValue(room, out List<int> onward)) continue;

                    foreach (int next in onward)
                    {
                        // Add both marks a room and tests it, so a room reached by two paths is
                        // queued once, at its smallest step count.
                        if (!near.Add(next)) continue;
                        breadth.Enqueue((next, rooms + 1));
                    }
                }

                // A room is not listed as near itself.
                near.Remove(here);
                // Every described room gets an entry, even one with nothing near. So Within
                // answers false for it instead of failing open.
                reach[here] = near;
            }
        }

        static readonly Dictionary<int, HashSet<int>> reach = new Dictionary<int, HashSet<int>>();
    }
}
