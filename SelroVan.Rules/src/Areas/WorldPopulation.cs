/*
 * Counts the copies of each vnum in the world, in total and per room; ResetRunner reads these
 * counts to check world and room limits before spawning.
 */
using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// How many of each vnum are already in the world, in total and per room.
    /// </summary>
    public sealed class WorldPopulation
    {
        private readonly Dictionary<int, int> byVnum = new Dictionary<int, int>();
        private readonly Dictionary<ValueTuple<int, int>, int> byRoom = new Dictionary<ValueTuple<int, int>, int>();

        public void Add(int vnum, int roomVnum)
        {
            int total;
            // A missing key leaves total at zero, so the first Add stores 1.
            byVnum.TryGetValue(vnum, out total);
            byVnum[vnum] = total + 1;

            int inRoom;
            // Keyed by the (vnum, room) pair, so each room's count is separate.
            byRoom.TryGetValue(new ValueTuple<int, int>(vnum, roomVnum), out inRoom);
            byRoom[new ValueTuple<int, int>(vnum, roomVnum)] = inRoom + 1;
        }

        public int InWorld(int vnum)
        {
            return byVnum.TryGetValue(vnum, out int count) ? count : 0;
        }

        public int InRoom(int vnum, int roomVnum)
        {
            return byRoom.TryGetValue(new ValueTuple<int, int>(vnum, roomVnum), out int count) ? count : 0;
        }
    }
}
