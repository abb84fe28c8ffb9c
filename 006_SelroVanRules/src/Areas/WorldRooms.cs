using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// Every room any loaded area has given a position to, in the coordinates
    /// a player's own <c>X</c>/<c>Y</c> use.
    /// <para>
    /// A room only has a position once its area's map has been added, so
    /// this is deliberately a list and not a lookup of every vnum in the game.
    /// </para>
    /// </summary>
    public static class WorldRooms
    {
        private static readonly Dictionary<int, ValueTuple<float, float>> centres
            = new Dictionary<int, ValueTuple<float, float>>();

        /// <summary>How many rooms have a position.</summary>
        public static int Count
        {
            get { return centres.Count; }
        }

        public static bool TryCentreOf(int vnum, out ValueTuple<float, float> position)
        {
            return centres.TryGetValue(vnum, out position);
        }

        /// <summary>
        /// The room whose cell a position falls in, or <c>false</c> if none
        /// reaches there. Where rooms overlap this takes the lowest vnum, so
        /// the answer does not depend on what order the areas loaded in.
        /// </summary>
        public static bool TryRoomAt(float x, float y, out int vnum)
        {
            vnum = 0;
            // Half a room each way from the centre, using the default size whatever size the map
            // was built with.
            const float half = WorldMap.DefaultRoomSize * 0.5f;

            bool found = false;
            foreach (KeyValuePair<int, ValueTuple<float, float>> entry in centres)
            {
                if (Math.Abs(x - entry.Value.Item1) > half) continue;
                if (Math.Abs(y - entry.Value.Item2) > half) continue;
                // Keeps the lowest vnum among all matching rooms, so dictionary order does not
                // decide ties.
                if (found && entry.Key >= vnum) continue;

                vnum = entry.Key;
                found = true;
            }

            return found;
        }

        public static void Add(WorldMap map)
        {
            if (map == null) return;

            foreach (KeyValuePair<int, ValueTuple<int, int>> origin in map.RoomOrigins)
            {
                if (!map.TryCentreOf(origin.Key, out ValueTuple<int, int> cell)) continue;

                // The centre stands at the middle of the cell.
                centres[origin.Key] = (cell.Item1 + 0.5f, cell.Item2 + 0.5f);
            }
        }

        /// <summary>
        /// What a room is, by vnum, for anything that needs to know names,
        /// descriptions and sectors without holding the areas themselves.
        /// </summary>
        private static readonly Dictionary<int, RoomData> described
            = new Dictionary<int, RoomData>();

        /// <summary>What a room is, or <c>false</c> if no loaded area defines it.</summary>
        public static bool TryDescribe(int vnum, out RoomData room)
        {
            return described.TryGetValue(vnum, out room);
        }

        public static void Describe(AreaFile area)
        {
            if (area == null) return;

            foreach (RoomData room in area.Rooms)
            {
                // A later area defining the same vnum replaces the earlier description.
                described[room.Vnum] = room;
            }
        }

        public static void Clear()
        {
            centres.Clear();
            described.Clear();
        }
    }
}
