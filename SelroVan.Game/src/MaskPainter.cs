using System.Collections.Generic;
using System.IO;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Movement;
using Mirror;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace SelroVan.Game
{
    /// The builder's brush.  Paints a room's cell open or closed on the server's
    /// grid, stores it as a corner of that room's own mask, and sends the cell
    /// with its tiles and wall pieces to every viewer.
    [AddComponentMenu("SelroVan/Mask Painter")]
    public class MaskPainter : MonoBehaviour
    {
        /// The one running.
        public static MaskPainter Active { get; private set; }

        private void Awake() { Active = this; }

        /// <summary>
        /// This only clears the slot if it still points here, so a newer instance is not unset.
        /// </summary>
        private void OnDestroy() { if (Active == this) Active = null; }

        private void OnEnable()
        {
            // The trusted world host already holds the grid the brush acts on.
            // Only a client that has gone on to play there too needs to listen.
            if (NetworkClient.active)
                NetworkClient.ReplaceHandler<MaskPaint>(OnPainted, false);
        }

        private void OnDisable()
        {
            if (NetworkClient.active)
                NetworkClient.UnregisterHandler<MaskPaint>();
        }

        // ---- a player who arrives later must see the brushwork too ------------
        //
        // Ask once; the server replays every paint made so far.
        private bool asked, listening;

        public const int WallReach = 4;

        private void Update()
        {
            if (NetworkServer.active && !listening)
            {
                NetworkServer.ReplaceHandler<MaskSyncRequest>(OnSyncRequested);
                listening = true;
            }
            // When the server stops, the flag is cleared so that a later server registers its
            // handler again.
            if (!NetworkServer.active) listening = false;   // a later host, a later answer

            // Losing the connection resets the request, so a reconnect asks for the replay again.
            if (!NetworkClient.isConnected) { asked = false; return; }
            if (asked) return;

            // The handler is set before the request goes out, so no replayed paint can arrive
            // without a handler.
            NetworkClient.ReplaceHandler<MaskPaint>(OnPainted, false);
            NetworkClient.Send(new MaskSyncRequest());
            asked = true;
        }

        [Server]
        private void OnSyncRequested(NetworkConnectionToClient from, MaskSyncRequest request)
        {
            // Paints are replayed one by one, in the order they were made. Only the asker receives
            // them.
            foreach (MaskPaint paint in painted)
                from.Send(paint);
        }

        // every paint ever made, in order — what is sent to a player who joins late
        private readonly List<MaskPaint> painted = new List<MaskPaint>();

        /// Paints the room under ([worldX], [worldY]) open or closed: as a corner of that
        /// room's own mask, onto the world grid, and across every viewer.
        /// False with the reason if refused.
        [Server]
        public bool Paint(float worldX, float worldY, bool floor, out string why)
        {
            why = "";
            WorldGrid world = WorldGrid.Active;
            if (world == null || world.Grid == null) { why = "This server has no world grid."; return false; }

            // ---- the room, and the corner under that point -------------------
            if (!WorldRooms.TryRoomAt(worldX, worldY, out int roomId))
            { why = "A room's edge can only be painted inside that room."; return false; }

            if (!WorldRooms.TryCellIn(roomId, worldX, worldY, out int cellX, out int cellY))
            { why = "That room has no corner on record."; return false; }

            int maskWidth = WorldRooms.RoomCells;
            // The cell indices must lie in 0 to 6 on both axes, matching the mask width of 7.
            if (cellX < 0 || cellY < 0 || cellX >= maskWidth || cellY >= maskWidth)
            { why = "That cell is outside the room."; return false; }

            // ---- store the corner in the room's own mask ---------------------
            if (!WorldRooms.SetMaskCell(roomId, cellX, cellY,
                    floor ? CellOverride.Floor : CellOverride.Wall, maskWidth))
            { why = "That room's mask is the wrong size for this build."; return false; }

            // ---- then on the world grid ---------------------------------------
            GridPoint cell = world.Grid.CellAt(worldX, worldY);
            Apply(world.Grid, cell, floor);

            // A wall breaks around the cell, so the tiles that fit against it do too.
            MaskPaint paint = new MaskPaint {
                CellX = cell.X, CellY = cell.Y,
                Blocked = world.Grid.IsBlocked(cell),
                Tiles = TilesAround(cell.X, cell.Y),
                Walls = WallsAround(cell.X, cell.Y)
            };
            // Each paint is stored before it is sent, in order. A late joiner then gets the same
            // sequence replayed, and the last paint of a cell wins.
            painted.Add(paint);
            NetworkServer.SendToAll(paint);
            return true;
        }

        [Server]
        private static void Apply(WalkGrid grid, GridPoint cell, bool floor)
        {
            // A lectern put back where it stands is still a lectern.
            bool held = DecorSpawner.Active != null && DecorSpawner.Active.DecorBlocks(cell);
            // The cell stays blocked when decor holds it, even when it is painted open. So a paint
            // never frees a cell that decor still occupies.
            grid.SetBlocked(cell, !floor || held);
        }

        /// Every corner that meets [cell] must be drawn as itself, not as its old self.
        [Server]
        private static PaintedTile[] TilesAround(int cellX, int cellY)
        {
            List<PaintedTile> tiles = new List<PaintedTile>(4);
            // These are the four tiles that share the painted corner: (x-1, y-1), (x, y-1), (x-1,
            // y) and (x, y). Each tile reads its corners at +0 and +1, so these four are the only
            // ones whose corners include (x, y).
            for (int dy = -1; dy <= 0; dy++)
                for (int dx = -1; dx <= 0; dx++)
                    tiles.Add(TileAt(cellX + dx, cellY + dy));
            return tiles.ToArray();
        }

        /// The wall pieces of every corner within reach of ([cellX], [cellY]), sent
        /// whatever the corner now is, so every viewer redraws its own pieces.
        [Server]
        private static IsoWallPiece[] WallsAround(int cellX, int cellY)
        {
            // The kits are solved over a window twice the reach on each side.
            int reach = WallReach;
            // The solver's window starts twice the reach before the cell on each axis and spans 4
            // * reach + 1 corners, so with a reach of 4 it covers 17 by 17 from cellX - 8 and
            // cellY - 8. That leaves a margin of four corners beyond every piece that is read, so
            // each piece is worked out with its neighbours in view.
            int left = cellX - 2 * reach, bottom = cellY - 2 * reach;
            int window = 4 * reach + 1;

            IsoWallSolver solver = new IsoWallSolver(KindAt, left, bottom, window, window);
            IsoWallKits kits = new IsoWallKits(KindAt, RoomSectorAt, left, bottom, window, window, solver);

            List<IsoWallPiece> pieces = new List<IsoWallPiece>((2 * reach + 1) * (2 * reach + 1));
            // This takes every corner within reach on both axes, 9 by 9 = 81 pieces for a reach of
            // 4. Each is sent whatever it now holds, so a viewer also overwrites pieces that
            // should no longer stand.
            for (int y = cellY - reach; y <= cellY + reach; y++)
                for (int x = cellX - reach; x <= cellX + reach; x++)
                {
                    IsoWallPiece piece = new IsoWallPiece
                    {
                        X = x, Y = y, Row = (byte)kits.Row(x, y),
                        Column = (byte)kits.Column(x, y), Post = (byte)kits.Post(x, y)
                    };
                    pieces.Add(piece);
                }
            return pieces.ToArray();
        }

        /// What stands at a corner: nothing outside every room, else floor or wall.
        [Server]
        private static CellKind KindAt(int x, int y)
        {
            if (!InAnyRoom(x, y)) return CellKind.Void;
            return IsFloor(x, y) ? CellKind.Floor : CellKind.Wall;
        }

        /// The sector of the room a corner lies in, or -1 outside every room.
        [Server]
        private static int RoomSectorAt(int x, int y)
        {
            if (!TryWorldOf(x, y, out float worldX, out float worldY)) return -1;
            if (!WorldRooms.TryRoomAt(worldX, worldY, out int roomId)) return -1;
            return WorldRooms.TryDescribe(roomId, out RoomData room) ? room.Sector : -1;
        }

        /// The tile at ([x],[y]), picked from which of the four corners it touches
        /// are floor.
        [Server]
        private static PaintedTile TileAt(int x, int y)
        {
            bool sw = IsFloor(x, y), se = IsFloor(x + 1, y), nw = IsFloor(x, y + 1), ne = IsFloor(x + 1, y + 1);

            // No floor around it and no room at its corners: the tile is cleared.
            if (!sw && !se && !nw && !ne && !InAnyRoom(x, y) && !InAnyRoom(x + 1, y + 1))
                return new PaintedTile { X = x, Y = y, Key = "" };

            string set = TileLibrary.SetFor(SectorFor(x, y));
            string key = TileLibrary.KeyFor(set, nw, ne, sw, se);
            return new PaintedTile { X = x, Y = y, Key = key };
        }

        [Server]
        private static bool IsFloor(int x, int y)
        {
            WorldGrid world = WorldGrid.Active;
            if (world == null || world.Grid == null) return false;
            if (!InAnyRoom(x, y)) return false;
            GridPoint cell = new GridPoint(x, y);
            // A corner held by decor counts as floor for drawing, even though Apply keeps it
            // blocked for walking.
            if (DecorSpawner.Active != null && DecorSpawner.Active.DecorBlocks(cell)) return true;
            return !world.Grid.IsBlocked(cell);
        }

        /// Whether a corner lies in any room at all.
        [Server]
        private static bool InAnyRoom(int x, int y)
        {
            return TryWorldOf(x, y, out float worldX, out float worldY)
                && WorldRooms.TryRoomAt(worldX, worldY, out _);
        }

        /// The sector a cell's tiles come from when the set is picked — the majority
        /// among its floor cells' own sectors, ties to the lowest so a shared border
        /// belongs to the earlier sector; 0 when none is floor.
        [Server]
        private static int SectorFor(int x, int y)
        {
            Dictionary<int, int> counts = new Dictionary<int, int>();
            void Count(int cx, int cy)
            {
                if (!IsFloor(cx, cy)) return;
                if (!TryWorldOf(cx, cy, out float worldX, out float worldY)) return;
                if (!WorldRooms.TryRoomAt(worldX, worldY, out int roomId)) return;
                if (!WorldRooms.TryDescribe(roomId, out RoomData room)) return;
                counts.TryGetValue(room.Sector, out int held);
                counts[room.Sector] = held + 1;
            }
            Count(x, y); Count(x + 1, y); Count(x, y + 1); Count(x + 1, y + 1);

            // Ties go to the lower sector id. With one floor corner in sector 3 and one in sector
            // 1, the result is 1. When no corner is floor the dictionary is empty and the result
            // is 0.
            int best = 0, bestCount = 0;
            foreach (KeyValuePair<int, int> pair in counts)
                if (pair.Value > bestCount || (pair.Value == bestCount && pair.Key < best))
                { best = pair.Key; bestCount = pair.Value; }
            return bestCount > 0 ? best : 0;
        }

        private static bool TryWorldOf(int x, int y, out float worldX, out float worldY)
        {
            // The outs are zeroed first because they must be set even when there is no world.
            worldX = worldY = 0;
            WorldGrid world = WorldGrid.Active;
            if (world == null) return false;
            // A corner maps to its world position as origin plus index times cell size. With an
            // origin x of 10, a cell size of 0.5 and x = 4, worldX is 12.
            worldX = world.Origin.x + x * world.CellSize;
            worldY = world.Origin.y + y * world.CellSize;
            return true;
        }

        /// Put one change on this machine's copy of the grid and on its streaming
        /// tilemap, so what is drawn and what is walked there cannot disagree.
        private void OnPainted(MaskPaint paint)
        {
            WorldGrid world = WorldGrid.Active;
            if (world != null && world.Grid != null)
                world.Grid.SetBlocked(new GridPoint(paint.CellX, paint.CellY), paint.Blocked);

            // The walls are redrawn before the tiles are repainted.
            if (IsoWallPieces.Active != null)
                IsoWallPieces.Active.Repaint(paint.Walls);

            Tilemap ground = TileLibrary.Active != null ? TileLibrary.Active.Ground : null;
            // Without a ground tilemap only the grid and walls are updated.
            if (ground == null || paint.Tiles == null) return;
            foreach (PaintedTile tile in paint.Tiles)
                ground.SetTile(new Vector3Int(tile.X, tile.Y, 0), string.IsNullOrEmpty(tile.Key) ? null : TileLibrary.For(tile.Key));
        }

        /// Back to the masks: drops every paint, rebuilds the grid, reloads every
        /// sub-area's `.props`, and resends each painted cell.  Returns how many.
        [Server]
        public int Revert()
        {
            WorldGrid world = WorldGrid.Active;
            if (world == null) return 0;

            // The cells are copied before the list is cleared. After the rebuild, each of these
            // cells is resent with its restored state. A cell painted twice is sent twice.
            List<(int, int)> touched = new List<(int, int)>(painted.Count);
            foreach (MaskPaint paint in painted) touched.Add((paint.CellX, paint.CellY));
            painted.Clear();

            // The grid is rebuilt before the masks are reloaded, and the tiles and walls are
            // worked out only after both. That way each resend reflects the restored grid.
            world.Rebuild();
            Reload();

            foreach ((int x, int y) in touched)
                NetworkServer.SendToAll(new MaskPaint {
                    CellX = x, CellY = y, Blocked = world.Grid.IsBlocked(new GridPoint(x, y)),
                    Tiles = TilesAround(x, y), Walls = WallsAround(x, y)
                });
            return touched.Count;
        }

        /// Where the sub-areas' `.props` files are kept.
        public static string AreasDirectory() { return DecorSpawner.AreasDirectory(); }

        /// Put every sub-area's mask and fittings back the way their own files say —
        /// each `.props` in the areas directory — and the masks onto the world grid.
        [Server]
        public void Reload()
        {
            // All masks are cleared before the files are read, so a sub-area with no file ends up
            // with no mask.
            WorldRooms.ClearMasks();
            foreach (string path in Directory.GetFiles(AreasDirectory(), "*.props"))
            {
                // One bad file is logged and skipped, so the rest still load. Its mask has already
                // been cleared above and stays empty.
                try { WorldRooms.AddProps(PropsReader.Read(File.ReadAllText(path), Path.GetFileName(path), WorldRooms.RoomCells)); }
                catch (System.Exception caught) { Debug.LogWarning($"[SelroVan][world] mask revert: {Path.GetFileName(path)}: {caught.Message}"); }
            }

            // Each mask's walls and floors go on the world grid; a default cell keeps the room's own.
            WorldGrid world = WorldGrid.Active;
            if (world == null) return;
            foreach (KeyValuePair<int, CellOverride[,]> room in WorldRooms.Masks)
            {
                if (room.Value == null || !WorldRooms.TryOriginOf(room.Key, out (float X, float Y) origin)) continue;
                for (int x = 0; x < room.Value.GetLength(0); x++)
                    for (int y = 0; y < room.Value.GetLength(1); y++)
                        if (room.Value[x, y] != CellOverride.Default)
                            Apply(world.Grid, world.Grid.CellAt(origin.X + x, origin.Y + y), room.Value[x, y] == CellOverride.Floor);
            }
        }
    }
}
