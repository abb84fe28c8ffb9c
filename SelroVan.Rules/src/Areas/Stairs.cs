using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// Where a room's up and down stairways stand on its floor, derived from the
    /// room's own exits, and where a traveller who takes one arrives.
    /// </summary>
    public static class Stairs
    {
        // Exit indices of the up and down doors.
        public const int UpDoor = 4;
        public const int DownDoor = 5;

        /// <remarks>
        /// Half of what is left once a cell along each wall is taken off:
        /// 1 at 5x5, 2 at 7x7, 3 at 9x9, and never less than 1.
        /// </remarks>
        public static int FootprintFor(int roomSize) => Math.Max(1, (roomSize - 2) / 2);

        /// <summary>
        /// Arrangements already worked out, keyed by the room's shape: which walls
        /// have an exit, which stairways it has, and its size.
        /// </summary>
        static readonly Dictionary<(int, bool, bool, int), ((int, int), (int, int))> arrangements =
            new Dictionary<(int, bool, bool, int), ((int, int), (int, int))>();

        static readonly object arrangementsLock = new object();

        /// <summary>The default position for a room of this size, from its size alone.</summary>
        public static (int X, int Y) OriginOf(Stairway which, int roomSize)
        {
            int footprint = FootprintFor(roomSize);
            return which == Stairway.Up
                // North-west.
                ? (X: 1, Y: roomSize - 1 - footprint)
                // South-east.
                : (X: roomSize - 1 - footprint, Y: 1);
        }

        /// <summary>
        /// Where one stairway goes in a *particular* room's floor, falling back to
        /// the default when the room is not described.
        /// </summary>
        public static (int X, int Y) OriginOf(int roomVnum, Stairway which, int roomSize)
        {
            if (which == Stairway.None || !WorldRooms.TryDescribe(roomVnum, out RoomData data) || data == null)
                return OriginOf(which, roomSize);
            return OriginOf(data, which, roomSize);
        }

        /// <summary>
        /// Where one stairway goes in this room's floor, worked out from which walls
        /// have an exit and which stairways the room has.
        /// </summary>
        public static (int X, int Y) OriginOf(RoomData room, Stairway which, int roomSize)
        {
            if (which == Stairway.None || room == null) return OriginOf(which, roomSize);

            int walls = 0;
            for (int door = 0; door < 4; door++)
                if (HasExit(room, door)) walls |= 1 << door;

            // The asked-for stairway is always counted as present, even without its exit, so its
            // answer can be found. Whether it is paired with the other depends on the exits.
            bool up = which == Stairway.Up || HasExit(room, UpDoor);
            bool down = which == Stairway.Down || HasExit(room, DownDoor);
            // Results are cached per shape, so rooms that share walls, stairways and size get the
            // same layout.
            var arrangement = Arrange(walls, up, down, roomSize);
            return which == Stairway.Up ? arrangement.Up : arrangement.Down;
        }

        static bool HasExit(RoomData room, int door) =>
            room.Exits[door] != null && room.Exits[door].ToVnum > 0;

        static ((int X, int Y) Up, (int X, int Y) Down) Arrange(int walls, bool up, bool down, int size)
        {
            var key = (walls, up, down, size);
            // The lock covers only the lookup and the store. Two threads may both compute the same
            // key, but they give equal results.
            lock (arrangementsLock)
                if (arrangements.TryGetValue(key, out var cached)) return cached;

            int footprint = FootprintFor(size);
            // hi is the centre cell: 3 at size 7.
            int hi = size / 2;
            int lo = size - 1 - footprint;
            // At size 7, footprint 2: centred is 2, so along = 2 is scored as mid-wall.
            int centred = (size - footprint) / 2;

            // Candidates run along each wall (north, east, south, west); none may
            // cover the centre cell.
            var candidates = new List<(int X, int Y, int Wall, int Along)>();
            for (int wall = 0; wall < 4; wall++)
            {
                // along runs 1..lo, so every candidate footprint stays inside the cells 1..size-2.
                for (int along = 1; along <= lo; along++)
                {
                    (int X, int Y) at;
                    switch (wall)
                    {
                        case 0: at = (along, lo); break;
                        case 1: at = (lo, along); break;
                        case 2: at = (along, 1); break;
                        default: at = (1, along); break;
                    }

                    // At size 5 with footprint 1, lo is 3 and the centre (2,2) is never reached
                    // along a wall line, so every candidate is kept.
                    if (CoversCell(at, footprint, hi, hi)) continue;
                    candidates.Add((at.X, at.Y, wall, along));
                }
            }

            int[] upOrder = { 0, 3, 1, 2 };
            int[] downOrder = { 2, 1, 3, 0 };
            var result = (Up: OriginOf(Stairway.Up, size), Down: OriginOf(Stairway.Down, size));
            int best = int.MaxValue;

            // Lower is better: a wall with an exit costs most, no free wall at all
            // costs next, then the wall's place in the order, the distance from the
            // middle of the wall, and leaving the default position.
            int Rate((int X, int Y, int Wall, int Along) at, int[] order)
            {
                int cost = 0;
                bool clear = false;
                int rank = 4;
                for (int wall = 0; wall < 4; wall++)
                {
                    if (!Flush(at.X, at.Y, footprint, size, wall)) continue;
                    // Shift binds tighter than &, so this tests whether the wall has an exit.
                    if ((walls & 1 << wall) != 0)
                        cost += 1000;
                    else
                    {
                        clear = true;
                        // rank stays 4 when no free wall is flush; that adds 40 on top of the 500.
                        rank = Math.Min(rank, Array.IndexOf(order, wall));
                    }
                }
                if (!clear) cost += 500;

                // This compares the array instance, not its contents; Rate is only called with
                // upOrder or downOrder.
                var home = order == upOrder ? OriginOf(Stairway.Up, size) : OriginOf(Stairway.Down, size);
                int moved = at.X == home.X && at.Y == home.Y ? 0 : 3;
                return cost + rank * 10 + Math.Abs(at.Along - centred) + moved;
            }

            // When both are present, up and down are chosen together so that they do not collide.
            // Otherwise only the requested one is placed and the other keeps its default.
            if (up && down)
            {
                foreach (var first in candidates)
                    foreach (var second in candidates)
                    {
                        // The two footprints may never overlap.
                        if (first.X < second.X + footprint && second.X < first.X + footprint &&
                            first.Y < second.Y + footprint && second.Y < first.Y + footprint)
                            continue;

                        // A free cell between them.
                        bool flagstone = first.X + footprint < second.X
                            || second.X + footprint < first.X
                            || first.Y + footprint < second.Y
                            || second.Y + footprint < first.Y;

                        int cost = Rate(first, upOrder)
                            + Rate(second, downOrder)
                            // Flights on opposite walls are preferred.
                            + (((first.Wall + 2) % 4) == second.Wall ? 0 : 5)
                            + (flagstone ? 0 : 2000);

                        // Strict less-than keeps the first minimum in candidate order, so ties
                        // settle the same way every time.
                        if (cost >= best) continue;
                        best = cost;
                        result = ((first.X, first.Y), (second.X, second.Y));
                    }
            }
            else
            {
                int[] order = up ? upOrder : downOrder;
                foreach (var at in candidates)
                {
                    int cost = Rate(at, order);
                    if (cost >= best) continue;
                    best = cost;
                    if (up) result.Up = (at.X, at.Y); else result.Down = (at.X, at.Y);
                }
            }

            lock (arrangementsLock) arrangements[key] = result;
            return result;
        }

        static bool CoversCell((int X, int Y) origin, int footprint, int cellX, int cellY) =>
            cellX >= origin.X && cellX < origin.X + footprint &&
            cellY >= origin.Y && cellY < origin.Y + footprint;

        static bool Flush(int x, int y, int footprint, int size, int wall)
        {
            switch (wall)
            {
                // Flush to north means the footprint's top row is size-2, the last floor cell.
                case 0: return y + footprint - 1 == size - 2;
                case 1: return x + footprint - 1 == size - 2;
                case 2: return y == 1;
                default: return x == 1;
            }
        }

        /// <returns>True when the default stairway for this size covers the given cell.</returns>
        public static bool Covers(Stairway which, int roomSize, int cellX, int cellY)
        {
            if (which == Stairway.None) return false;
            var origin = OriginOf(which, roomSize);
            return cellX >= origin.X && cellX < origin.X + FootprintFor(roomSize) &&
                   cellY >= origin.Y && cellY < origin.Y + FootprintFor(roomSize);
        }

        /// <summary>
        /// Whether a *particular* room's stairway covers a cell, as laid out for
        /// that room by <see cref="OriginOf(int, Stairway, int)"/>.
        /// </summary>
        public static bool Covers(int roomVnum, Stairway which, int roomSize, int cellX, int cellY)
        {
            if (which == Stairway.None) return false;
            var at = OriginOf(roomVnum, which, roomSize);
            int footprint = FootprintFor(roomSize);
            return cellX >= at.X && cellX < at.X + footprint && cellY >= at.Y && cellY < at.Y + footprint;
        }

        /// <summary>
        /// The world position of a room's stairway: true and <paramref name="at"/>
        /// set when the stairway leads somewhere loaded, false otherwise.
        /// </summary>
        public static bool TryPositionOf(int roomVnum, Stairway which, int roomSize, out (float X, float Y) at)
        {
            // at is zeroed first so that every false return leaves it at (0,0).
            at = default;
            if (which == Stairway.None) return false;
            if (!TryDestination(roomVnum, which, out int toRoom)) return false;

            if (!WorldRooms.TryOriginOf(roomVnum, out var roomAt)) return false;
            var origin = OriginOf(roomVnum, which, roomSize);
            // The centre of the footprint's cells.
            float far = (FootprintFor(roomSize) - 1) * 0.5f;
            at = (roomAt.Item1 + origin.X + far, roomAt.Item2 + origin.Y + far);
            return true;
        }

        /// <summary>
        /// Which room a stairway reaches, by the room's up or down exit.
        /// </summary>
        public static bool TryDestination(int roomVnum, Stairway which, out int toRoom)
        {
            toRoom = 0;
            if (which == Stairway.None) return false;

            // Does not use Covers or OriginOf; it needs only the exit and a loaded target room.
            if (!WorldRooms.TryDescribe(roomVnum, out RoomData data) || data == null) return false;

            ExitData exit = data.Exits[which == Stairway.Up ? UpDoor : DownDoor];
            // A stairway whose target room has no centre is treated as absent.
            if (exit == null || !WorldRooms.TryCentreOf(exit.ToVnum, out _)) return false;
            toRoom = exit.ToVnum;
            return true;
        }

        /// <summary>
        /// Which stairway a position in a room is standing over, if any. A room can
        /// have both, so the caller is told which.
        /// </summary>
        public static Stairway Under(int roomVnum, float worldX, float worldY, int roomSize)
        {
            if (!WorldRooms.TryCellIn(roomVnum, worldX, worldY, out int cellX, out int cellY)) return Stairway.None;

            // Up is checked first; where the footprints overlap, Up wins.
            foreach (Stairway which in Both)
                if (Covers(roomVnum, which, roomSize, cellX, cellY) && TryDestination(roomVnum, which, out _))
                    return which;

            return Stairway.None;
        }

        /// <summary>
        /// Where someone who took a stairway lands in its destination: on that
        /// room's stairway leading back, or else at the room's centre.
        /// </summary>
        public static bool TryArrival(int toRoom, Stairway cameBy, int roomSize, out (float X, float Y) at)
        {
            // Anything other than Up, None included, arrives on the Up stairway.
            Stairway stairway = cameBy == Stairway.Up ? Stairway.Down : Stairway.Up;
            if (TryPositionOf(toRoom, stairway, roomSize, out at)) return true;

            return WorldRooms.TryCentreOf(toRoom, out at);
        }

        public static IReadOnlyList<Stairway> Directions => Both;

        static readonly Stairway[] Both = { Stairway.Up, Stairway.Down };

        static readonly string[] WallNames = { "north", "east", "south", "west" };

        /// <summary>The art key for a room's stairway, turned to the wall it stands against.</summary>
        public static string ArtFor(int roomVnum, Stairway which) =>
            ArtFor(which, WallOf(roomVnum, which, 7));

        public static string ArtFor(Stairway which, int wall) =>
            (which == Stairway.Up ? "stairs-up-" : "stairs-down-") + WallNames[wall < 0 || wall > 3 ? 0 : wall];

        /// <summary>Which wall a stairway's landing meets.</summary>
        /// <returns>0-3 for north, east, south, west.</returns>
        /// <remarks>
        /// A wall without an exit is preferred; failing that, the first flush wall
        /// in order; failing that, the first wall in order.
        /// </remarks>
        public static int WallOf(int roomVnum, Stairway which, int roomSize)
        {
            RoomData room = null;
            // For None, room stays null, so the first flush wall is picked without checking exits.
            if (which != Stairway.None) WorldRooms.TryDescribe(roomVnum, out room);

            var at = OriginOf(roomVnum, which, roomSize);
            int footprint = FootprintFor(roomSize);
            // Same wall orders as upOrder and downOrder in Arrange.
            int[] preference = which == Stairway.Down ? new[] { 2, 1, 3, 0 } : new[] { 0, 3, 1, 2 };

            int flush = -1;
            foreach (int wall in preference)
            {
                if (!Flush(at.X, at.Y, footprint, roomSize, wall)) continue;
                if (room == null || !HasExit(room, wall)) return wall;

                if (flush < 0) flush = wall;
            }

            // If the footprint is flush with no wall, the first wall in the order is used.
            return flush >= 0 ? flush : preference[0];
        }

        /// <summary>What the traveller is told on taking a stairway.</summary>
        public static string Arrival(Stairway which) =>
            which == Stairway.Up ? "You climb the stairs." : "You go down the stairs.";

        /// <summary>True when stepping onto a stairway that was not stood on before.</summary>
        public static bool Takes(Stairway wasOn, Stairway nowOn) =>
            nowOn != Stairway.None && wasOn != nowOn;

        /// <summary>A line naming where each of the room's stairways leads and where it stands.</summary>
        public static string Summary(int roomVnum, int roomSize)
        {
            string summary = "";
            foreach (Stairway which in Both)
            {
                // Both calls check the destination; TryDestination is called here only to get
                // toRoom.
                if (!TryDestination(roomVnum, which, out int toRoom)
                    || !TryPositionOf(roomVnum, which, roomSize, out var at)) continue;

                string name = which == Stairway.Up ? "Up" : "Down";
                if (summary.Length > 0) summary += " ";
                // The format has no culture given, so coordinates use the current culture's
                // decimal mark, unlike WhereAmI's Number.
                summary += string.Format("{0} to {1} at {2:0.##},{3:0.##}.", name, toRoom, at.X, at.Y);
            }
            return summary;
        }
    }
}
