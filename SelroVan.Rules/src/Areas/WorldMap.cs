using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    /// <summary>How the value at one cell of the world map should be read.</summary>
    public enum CellKind
    {
        /// <summary>Nowhere - beyond the map, or a cell no room covers.</summary>
        Void,
        /// <summary>A room's ground.</summary>
        Floor,
        /// <summary>Wall, drawn only at a room's boundary where no exit points that way.</summary>
        Wall,
    }

    /// <summary>
    /// The explored world, laid out as flat cell arrays.
    /// </summary>
    public sealed class WorldMap
    {
        /// <summary>
        /// How many cells one room is drawn as, per side.
        /// </summary>
        public const int DefaultRoomSize = 10;

        private readonly List<CellKind> kinds = new List<CellKind>();
        private readonly List<int> sectors = new List<int>();
        private readonly Dictionary<int, ValueTuple<int, int>> roomOrigins = new Dictionary<int, ValueTuple<int, int>>();

        public int RoomSize { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public CellKind KindAt(int x, int y)
        {
            if (!Inside(x, y)) return CellKind.Void;
            return kinds[y * Width + x];
        }

        public int SectorAt(int x, int y)
        {
            if (!Inside(x, y)) return -1;
            return sectors[y * Width + x];
        }

        public bool IsWalkable(int x, int y)
        {
            return KindAt(x, y) == CellKind.Floor;
        }

        private bool Inside(int x, int y)
        {
            return x >= 0 && y >= 0 && x < Width && y < Height;
        }

        /// <summary>
        /// The centre of a room's cell. Returns <c>false</c> for a room that
        /// is not part of the map.
        /// </summary>
        public bool TryCentreOf(int vnum, out ValueTuple<int, int> cell)
        {
            if (!roomOrigins.TryGetValue(vnum, out ValueTuple<int, int> origin))
            {
                cell = default;
                return false;
            }

            // With size 10 and origin (20,30) the centre cell is (25,35).
            cell = (origin.Item1 + RoomSize / 2, origin.Item2 + RoomSize / 2);
            return true;
        }

        public IReadOnlyDictionary<int, ValueTuple<int, int>> RoomOrigins
        {
            get { return roomOrigins; }
        }

        public static WorldMap Build(AreaFile area, RoomLayout layout, int roomSize)
        {
            WorldMap map = new WorldMap { RoomSize = roomSize };
            // A null input or a non-positive size gives an empty 0 by 0 map where every cell reads
            // Void.
            if (area == null || layout == null || roomSize <= 0) return map;

            // For example, 3 rooms wide at size 10 gives 30 cells wide.
            map.Width = layout.WidthInRooms * roomSize;
            map.Height = layout.HeightInRooms * roomSize;

            int cells = map.Width * map.Height;
            for (int i = 0; i < cells; i++)
            {
                map.kinds.Add(CellKind.Void);
                map.sectors.Add(-1);
            }

            Dictionary<int, RoomData> byVnum = new Dictionary<int, RoomData>();
            foreach (RoomData data in area.Rooms) byVnum[data.Vnum] = data;

            foreach (KeyValuePair<int, RoomPlacement> placement in layout.Placements)
            {
                if (!byVnum.TryGetValue(placement.Key, out RoomData room)) continue;

                RoomPlacement at = placement.Value;
                // Shifted by MinX and MinY so the lowest grid room starts at cell 0 and no origin
                // is negative.
                int originX = (at.X - layout.MinX) * roomSize;
                int originY = (at.Y - layout.MinY) * roomSize;

                map.roomOrigins[room.Vnum] = (originX, originY);
                map.Paint(room, originX, originY, roomSize);
            }

            return map;
        }

        /// <summary>
        /// The ground and walls of one room. The north wall is the row at
        /// the largest y, the south wall the row at the smallest.
        /// </summary>
        private void Paint(RoomData room, int originX, int originY, int size)
        {
            bool north = room.Exits[0] != null;
            bool east = room.Exits[1] != null;
            bool south = room.Exits[2] != null;
            bool west = room.Exits[3] != null;

            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    // Here x is used as the row offset and y as the column offset, so the north
                    // and south tests below look at rows and east and west at columns.
                    int index = (originY + x) * Width + (originX + y);
                    kinds[index] = CellKind.Floor;
                    sectors[index] = room.Sector;

                    // A wall stands on the room's boundary wherever there is
                    // no exit that way.
                    bool wall = (x == size - 1 && !north)
                                || (x == 0 && !south)
                                || (y == size - 1 && !east)
                                || (y == 0 && !west);

                    if (wall)
                    {
                        kinds[index] = CellKind.Wall;
                        // Wall cells carry sector -1, the same as cells outside any room.
                        sectors[index] = -1;
                    }
                }
            }
        }
    }
}
