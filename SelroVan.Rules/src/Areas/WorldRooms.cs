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
        // The side of each room added from a map, at that map's room size; a room registered
        // from its area is DefaultRoomSize wide.
        private static readonly Dictionary<int, int> sizes = new Dictionary<int, int>();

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
            bool found = false;
            foreach (KeyValuePair<int, ValueTuple<float, float>> entry in centres)
            {
                // Half a room each way from the centre, at the size the room's map was built with.
                float half = (sizes.TryGetValue(entry.Key, out int size) ? size : WorldMap.DefaultRoomSize) * 0.5f;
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
                sizes[origin.Key] = map.RoomSize;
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
            sizes.Clear();
            described.Clear();
            origins.Clear();
            squares.Clear();
            areaOf.Clear();
            layouts.Clear();
            parked.Clear();
            parkingCursor = 0;
            ClearDecor();
            ClearPlacements();
            ClearMasks();
        }

        /// <summary>How many cells a room has per side in the live world.</summary>
        public const int RoomCells = 7;

        // Where each registered room stands: its square in room units, and the centre of its
        // cell (0,0) in world coordinates.
        private static readonly Dictionary<int, ValueTuple<int, int>> squares
            = new Dictionary<int, ValueTuple<int, int>>();
        private static readonly Dictionary<int, ValueTuple<float, float>> origins
            = new Dictionary<int, ValueTuple<float, float>>();
        // Which area file each registered room came from.
        private static readonly Dictionary<int, string> areaOf = new Dictionary<int, string>();
        // Each registered area's layout, by file name.
        private static readonly Dictionary<string, RoomLayout> layouts
            = new Dictionary<string, RoomLayout>(StringComparer.OrdinalIgnoreCase);
        // Where along the parking row each area without a placement stands.
        private static readonly Dictionary<string, int> parked
            = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static int parkingCursor;

        /// <summary>
        /// Lays an area's rooms out and puts them in the world: each room gets a square, a
        /// centre and a cell origin, is described, and is filed under the area's file name. The
        /// area stands where <see cref="AreaPlacements"/> puts it, or along the parking row;
        /// a floor holding a room moved on its own moves with that room. Registering the same
        /// file again replaces what it registered before.
        /// </summary>
        public static void Register(AreaFile area)
        {
            if (area == null) return;
            string file = area.FileName ?? "";

            // The rooms this file registered last time are dropped, so a room taken out of the
            // file does not linger.
            List<int> stale = new List<int>();
            foreach (KeyValuePair<int, string> entry in areaOf)
                if (string.Equals(entry.Value, file, StringComparison.OrdinalIgnoreCase)) stale.Add(entry.Key);
            foreach (int vnum in stale)
            {
                areaOf.Remove(vnum);
                squares.Remove(vnum);
                origins.Remove(vnum);
                centres.Remove(vnum);
                described.Remove(vnum);
            }

            RoomLayout layout = RoomLayout.Build(area);
            layouts[file] = layout;

            ValueTuple<int, int> at;
            if (!AreaPlacements.TryPlacementOf(file, out (int X, int Y) placed))
            {
                if (!parked.TryGetValue(file, out int along))
                {
                    along = parkingCursor;
                    parked[file] = along;
                    parkingCursor += layout.WidthInRooms + AreaPlacements.Gap;
                }
                placed = AreaPlacements.Parking(along);
            }
            at = (placed.X, placed.Y);

            // A room moved on its own carries its whole floor by the same offset.
            Dictionary<int, ValueTuple<int, int>> floorShift = new Dictionary<int, ValueTuple<int, int>>();
            foreach (KeyValuePair<int, (int X, int Y)> piece in AreaPlacements.PiecesIn(file))
            {
                if (!layout.Placements.TryGetValue(piece.Key, out RoomPlacement plan)) continue;
                if (!layout.FloorOf.TryGetValue(piece.Key, out int floor) || floorShift.ContainsKey(floor)) continue;
                floorShift[floor] = (piece.Value.X - (at.Item1 + plan.X - layout.MinX),
                                     piece.Value.Y - (at.Item2 + plan.Y - layout.MinY));
            }

            Describe(area);
            foreach (KeyValuePair<int, RoomPlacement> entry in layout.Placements)
            {
                int x = at.Item1 + entry.Value.X - layout.MinX;
                int y = at.Item2 + entry.Value.Y - layout.MinY;
                if (layout.FloorOf.TryGetValue(entry.Key, out int floor)
                    && floorShift.TryGetValue(floor, out ValueTuple<int, int> shift))
                {
                    x += shift.Item1;
                    y += shift.Item2;
                }

                // A square is DefaultRoomSize wide, with the room's cells centred in it, so the
                // centre falls on the middle cell.
                float centreX = x * WorldMap.DefaultRoomSize + WorldMap.DefaultRoomSize * 0.5f;
                float centreY = y * WorldMap.DefaultRoomSize + WorldMap.DefaultRoomSize * 0.5f;
                squares[entry.Key] = (x, y);
                centres[entry.Key] = (centreX, centreY);
                sizes.Remove(entry.Key);
                origins[entry.Key] = (centreX - RoomCells / 2, centreY - RoomCells / 2);
                areaOf[entry.Key] = file;
            }
        }

        /// <summary>Every room a loaded area describes, by vnum.</summary>
        public static IEnumerable<int> DescribedRooms
        {
            get { return described.Keys; }
        }

        /// <summary>The area file a registered room belongs to.</summary>
        public static bool TryAreaOf(int vnum, out string areaFile)
        {
            return areaOf.TryGetValue(vnum, out areaFile);
        }

        /// <summary>The area file of the room a position falls in.</summary>
        public static bool TryAreaAt(float x, float y, out string areaFile)
        {
            areaFile = null;
            return TryRoomAt(x, y, out int vnum) && TryAreaOf(vnum, out areaFile);
        }

        /// <summary>Whether an area of that file name has been registered.</summary>
        public static bool IsAreaLoaded(string areaFile)
        {
            return !string.IsNullOrEmpty(areaFile) && layouts.ContainsKey(areaFile);
        }

        /// <summary>
        /// The room a position falls in, or else the room whose centre is nearest; false only
        /// when no room has a position. Ties go to the lowest vnum.
        /// </summary>
        public static bool TryNearestRoom(float x, float y, out int vnum)
        {
            if (TryRoomAt(x, y, out vnum)) return true;

            bool found = false;
            float best = float.MaxValue;
            foreach (KeyValuePair<int, ValueTuple<float, float>> entry in centres)
            {
                float dx = x - entry.Value.Item1;
                float dy = y - entry.Value.Item2;
                float distance = dx * dx + dy * dy;
                if (found && (distance > best || (distance == best && entry.Key >= vnum))) continue;

                best = distance;
                vnum = entry.Key;
                found = true;
            }

            return found;
        }

        /// <summary>The world position of a room's cell (0,0), the centre of that cell.</summary>
        public static bool TryOriginOf(int vnum, out ValueTuple<float, float> origin)
        {
            return origins.TryGetValue(vnum, out origin);
        }

        /// <summary>
        /// The cell of a room a world position falls in, counted from the room's cell (0,0).
        /// The answer may lie outside 0 .. <see cref="RoomCells"/>-1 for a position beyond the
        /// room's cells; false only when the room has no position.
        /// </summary>
        public static bool TryCellIn(int vnum, float x, float y, out int cellX, out int cellY)
        {
            cellX = 0;
            cellY = 0;
            if (!origins.TryGetValue(vnum, out ValueTuple<float, float> origin)) return false;

            // The origin is a cell's centre, so a cell reaches half a cell either side of it.
            cellX = (int)Math.Floor(x - origin.Item1 + 0.5f);
            cellY = (int)Math.Floor(y - origin.Item2 + 0.5f);
            return true;
        }

        /// <summary>
        /// Where a room's door leads when taking it is a jump rather than a walk: the up and
        /// down doors, and any edge door whose room is not the next square that way.
        /// </summary>
        public static bool TryPortal(int vnum, int door, out int toVnum)
        {
            toVnum = 0;
            if (door < 0 || door > 5) return false;
            if (!described.TryGetValue(vnum, out RoomData room) || room?.Exits == null || door >= room.Exits.Length) return false;

            ExitData exit = room.Exits[door];
            if (exit == null || !centres.ContainsKey(exit.ToVnum)) return false;

            if (door <= 3
                && squares.TryGetValue(vnum, out ValueTuple<int, int> from)
                && squares.TryGetValue(exit.ToVnum, out ValueTuple<int, int> to)
                && to.Item1 == from.Item1 + StepX[door] && to.Item2 == from.Item2 + StepY[door])
                return false;

            toVnum = exit.ToVnum;
            return true;
        }

        // One square per edge door: north, east, south, west.
        private static readonly int[] StepX = { 0, 1, 0, -1 };
        private static readonly int[] StepY = { 1, 0, -1, 0 };

        private static readonly Dictionary<int, RoomPlacement> NoShape = new Dictionary<int, RoomPlacement>();

        /// <summary>Every registered area's file name.</summary>
        public static IEnumerable<string> ShapedAreas
        {
            get { return layouts.Keys; }
        }

        /// <summary>Where an area's rooms sit on its own grid; empty for an area not registered.</summary>
        public static IReadOnlyDictionary<int, RoomPlacement> ShapeOf(string areaFile)
        {
            return areaFile != null && layouts.TryGetValue(areaFile, out RoomLayout layout) ? layout.Placements : NoShape;
        }

        /// <summary>An area's extent in rooms; (0, 0) for an area not registered.</summary>
        public static (int Width, int Length) SizeOf(string areaFile)
        {
            if (areaFile == null || !layouts.TryGetValue(areaFile, out RoomLayout layout)) return (0, 0);
            return (layout.WidthInRooms, layout.HeightInRooms);
        }

        /// <summary>
        /// Whether an area put at square (x, y) would share a square with a room of another
        /// area where it stands now; <paramref name="against"/> names that area.
        /// </summary>
        public static bool WouldCollide(string areaFile, int x, int y, out string against)
        {
            against = null;
            if (areaFile == null || !layouts.TryGetValue(areaFile, out RoomLayout layout)) return false;

            HashSet<ValueTuple<int, int>> wanted = new HashSet<ValueTuple<int, int>>();
            foreach (RoomPlacement plan in layout.Placements.Values)
                wanted.Add((x + plan.X - layout.MinX, y + plan.Y - layout.MinY));

            foreach (KeyValuePair<int, ValueTuple<int, int>> room in squares)
            {
                string owner = areaOf[room.Key];
                if (string.Equals(owner, areaFile, StringComparison.OrdinalIgnoreCase)) continue;
                if (!wanted.Contains(room.Value)) continue;

                against = owner;
                return true;
            }

            return false;
        }

        // ---- builder props: scenery, objects laid in rooms, and wall masks ----

        /// <summary>A piece of scenery at a world position, filed under a room.</summary>
        public struct DecorAt
        {
            public string ArtKey;
            public float X;
            public float Y;
            public int RoomVnum;
        }

        private static readonly List<(int Room, DecorPlacement Piece)> decor = new List<(int, DecorPlacement)>();
        private static readonly Dictionary<int, Dictionary<int, ValueTuple<int, int>>> placements
            = new Dictionary<int, Dictionary<int, ValueTuple<int, int>>>();
        private static readonly Dictionary<int, CellOverride[,]> masks = new Dictionary<int, CellOverride[,]>();

        /// <summary>
        /// Every piece of scenery whose room has a position, at the world position of its
        /// cell. A piece whose room is not registered is left out.
        /// </summary>
        public static IEnumerable<DecorAt> Decor
        {
            get
            {
                foreach ((int room, DecorPlacement piece) in decor)
                {
                    if (!origins.TryGetValue(room, out ValueTuple<float, float> origin)) continue;
                    yield return new DecorAt { ArtKey = piece.ArtKey, X = origin.Item1 + piece.X, Y = origin.Item2 + piece.Y, RoomVnum = room };
                }
            }
        }

        /// <summary>Objects laid in rooms: room vnum, then object vnum to its cell.</summary>
        public static IReadOnlyDictionary<int, Dictionary<int, ValueTuple<int, int>>> Placements
        {
            get { return placements; }
        }

        /// <summary>Each room's wall mask, by room vnum.</summary>
        public static IReadOnlyDictionary<int, CellOverride[,]> Masks
        {
            get { return masks; }
        }

        /// <summary>Forgets every piece of scenery.</summary>
        public static void ClearDecor() => decor.Clear();

        /// <summary>Forgets every object laid in a room.</summary>
        public static void ClearPlacements() => placements.Clear();

        /// <summary>Forgets every room's wall mask.</summary>
        public static void ClearMasks() => masks.Clear();

        /// <summary>Takes a props file's scenery, laid objects and masks in, room by room.</summary>
        public static void AddProps(PropsFile props)
        {
            if (props == null) return;

            foreach (KeyValuePair<int, RoomProps> room in props.Rooms)
            {
                if (room.Value == null) continue;
                if (room.Value.Mask != null) masks[room.Key] = room.Value.Mask;
                foreach (DecorPlacement piece in room.Value.Decor) decor.Add((room.Key, piece));
                foreach (ItemPlacement item in room.Value.Items) SetPlacement(room.Key, item.Vnum, item.X, item.Y);
            }
        }

        /// <summary>Lays an object of a vnum at a cell of a room, replacing where it lay there before.</summary>
        public static void SetPlacement(int roomVnum, int itemVnum, int cellX, int cellY)
        {
            if (!placements.TryGetValue(roomVnum, out Dictionary<int, ValueTuple<int, int>> room))
            {
                room = new Dictionary<int, ValueTuple<int, int>>();
                placements[roomVnum] = room;
            }
            room[itemVnum] = (cellX, cellY);
        }

        /// <summary>The world position an object of a vnum is laid at in a room, the centre of its cell.</summary>
        public static bool TryPlacementOf(int roomVnum, int itemVnum, ref ValueTuple<float, float> at)
        {
            if (!placements.TryGetValue(roomVnum, out Dictionary<int, ValueTuple<int, int>> room)
                || !room.TryGetValue(itemVnum, out ValueTuple<int, int> cell)
                || !origins.TryGetValue(roomVnum, out ValueTuple<float, float> origin))
                return false;

            at = (origin.Item1 + cell.Item1, origin.Item2 + cell.Item2);
            return true;
        }

        /// <summary>
        /// Sets one cell of a room's mask, making a blank mask of that width when the room has
        /// none. False when the cell is off the mask or the room's mask is another width.
        /// </summary>
        public static bool SetMaskCell(int roomVnum, int cellX, int cellY, CellOverride value, int width)
        {
            if (!masks.TryGetValue(roomVnum, out CellOverride[,] mask))
            {
                mask = new CellOverride[width, width];
                masks[roomVnum] = mask;
            }
            if (mask.GetLength(0) != width || mask.GetLength(1) != width) return false;
            if (cellX < 0 || cellY < 0 || cellX >= width || cellY >= width) return false;

            mask[cellX, cellY] = value;
            return true;
        }
    }
}
