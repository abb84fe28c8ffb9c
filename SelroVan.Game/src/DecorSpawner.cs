using System.Collections.Generic;
using System.IO;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Movement;
using Mirror;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Puts the world's scenery on the map, and lets it be edited.
    ///
    /// The decor comes from the world's rooms (WorldRooms.Decor), which the
    /// <c>.props</c> sidecars next to the area files fill. It is placed once,
    /// and a decor piece names no prototype to return to, so "revert" (see
    /// Revert) destroys the live views and gives back what is on disk.
    ///
    /// DecorView is an ordinary NetworkBehaviour -- the server spawns it, the
    /// clients build their own copy under the same net id.
    /// </summary>
    [AddComponentMenu("SelroVan/Decor Spawner")]
    public class DecorSpawner : MonoBehaviour
    {
        /// <summary>The bare network object for one piece of scenery: a GameObject carrying a DecorView.</summary>
        public GameObject DecorPrefab;

        /// <summary>
        /// The depth ordinary decor is drawn at. Mobiles sit at 0, and a
        /// larger depth is further from the camera, so ordinary decor is
        /// drawn behind the creatures standing in front of it.
        /// </summary>
        public const float ZOffset = 0.2f;

        /// <summary>
        /// The depth <b>overhead</b> decor is drawn at -- in front of a mobile,
        /// so anything standing under it reads as below it. Reserved for
        /// pieces that are meant to pass over the creatures beneath them, such
        /// as clouds; ordinary decor stays at <see cref="ZOffset"/>.
        /// </summary>
        public const float OverheadZ = -0.2f;

        /// <summary>No spawner in a scene that has no scenery, and one per server.</summary>
        public static DecorSpawner Active { get; private set; }

        /// <summary>The depth to draw a piece of decor at -- overhead art over the mobiles, ordinary art behind them.</summary>
        public static float DepthOf(string artKey)
            => DecorArtLibrary.IsOverhead(artKey) ? OverheadZ : ZOffset;

        /// <summary>
        /// Whether a piece of scenery is standing on this cell -- a tree, a
        /// market stall, anything <see cref="DecorArtLibrary.IsPassable"/> is
        /// false for. A tavern door is passable and no trunk is: the world
        /// says where you can walk, so that is what this asks rather than
        /// which nouns appear in an art key.
        /// </summary>
        public bool DecorBlocks(GridPoint cell)
            => blockedByDecor.ContainsKey(cell);

        /// <summary>
        /// The live pieces, in placement order; every entry has a blocked-cell claim recorded
        /// through BlockFor, so removal must go through UnblockFor first.
        /// </summary>
        private readonly List<DecorView> live = new List<DecorView>();
        /// <summary>
        /// Claims per cell, counting only cells this spawner blocked itself; a cell already blocked
        /// by something else never enters here, so it is never unblocked here.
        /// </summary>
        private readonly Dictionary<GridPoint, int> blockedByDecor = new Dictionary<GridPoint, int>();

        public IReadOnlyList<DecorView> Live => live;

        /// <summary>
        /// Last one awake wins; OnDestroy clears Active only when it still points at this instance,
        /// so a newer spawner is not wiped out by an older one going away.
        /// </summary>
        void Awake() => Active = this;
        void OnDestroy() { if (Active == this) Active = null; }

        /// <summary>Whether this server's scenery has been placed.</summary>
        private bool placed;

        /// <summary>
        /// The scenery is placed on the first frame the server runs, once its areas are loaded;
        /// a later server in the same process places it again.
        /// </summary>
        void Update()
        {
            if (!NetworkServer.active) { placed = false; return; }
            if (placed) return;
            placed = true;
            SpawnAll();
        }

        // ---------- startup ----------

        /// <summary>
        /// Places the world's scenery. Returns how many pieces were placed.
        /// </summary>
        [Server]
        public int SpawnAll()
        {
            // Off the server this returns 0 without placing anything.
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Int32 SelroVan.Game.DecorSpawner::SpawnAll()' called when server was not active"); return default; }
            if (DecorPrefab == null)
            {
                // Never build the world without its furniture silently:
                // broken is visible, and a room full of unexplained blocked
                // cells is not.
                Debug.LogError("[SelroVan][world] DecorSpawner has no prefab. No scenery will exist.");
                return 0;
            }

            // Pieces with unknown art are still placed, and can still block; they are only counted
            // so the startup log says how many will show nothing.
            int without = 0;
            foreach (WorldRooms.DecorAt at in WorldRooms.Decor)
            {
                if (!DecorArtLibrary.Knows(at.ArtKey)) without++;
                Place(at.ArtKey, at.X, at.Y, at.RoomVnum);
            }

            Debug.Log($"[SelroVan][world] Decor: {live.Count} piece(s) placed, {blockedByDecor.Count} cell(s) blocked"
                      + (without > 0 ? $", {without} with no art." : "."));
            // The count is the whole live list, so calling SpawnAll twice counts and places every
            // piece twice.
            return live.Count;
        }

        [Server]
        public DecorView Place(string artKey, float x, float y, int roomVnum)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'SelroVan.Game.DecorView SelroVan.Game.DecorSpawner::Place(System.String,System.Single,System.Single,System.Int32)' called when server was not active"); return default; }
            if (DecorPrefab == null) return null;

            // The depth is fixed at spawn from the art key; Move recomputes it the same way so
            // overhead pieces stay in front of mobiles.
            var go = Instantiate(DecorPrefab, new Vector3(x, y, DepthOf(artKey)), Quaternion.identity);
            go.name = $"Decor '{artKey}' ({roomVnum})";

            var view = go.GetComponent<DecorView>();
            if (view != null)
            {
                // The SyncVars are set before Spawn so the first state a client receives already
                // carries the art, room and spot.
                view.NetworkArtKey = artKey;
                view.NetworkRoomVnum = roomVnum;
                view.NetworkSpot = new Vector2(x, y);
            }

            // Spawned even when the prefab lacks a DecorView, but such an object is never tracked,
            // blocked or saved.
            NetworkServer.Spawn(go);

            if (view != null)
            {
                live.Add(view);
                // Blocking reads the transform, which Instantiate has already put at x, y.
                BlockFor(view);
            }
            return view;
        }

        // ---------- editing ----------

        /// <summary>
        /// Puts a piece somewhere else, with its blocked cell with it. Its
        /// room is whichever area the new spot lands in, so a label now points
        /// at the right neighbourhood rather than at the one it was taken from
        /// -- a building does not stop being The Wanderer's Rest because it was
        /// dragged half a room sideways.
        /// </summary>
        [Server]
        public bool Move(DecorView view, float x, float y)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Boolean SelroVan.Game.DecorSpawner::Move(SelroVan.Game.DecorView,System.Single,System.Single)' called when server was not active"); return default; }
            // Only pieces this spawner tracks can be moved; anything else is refused so the claim
            // counts stay true.
            if (view == null || !live.Contains(view)) return false;

            // Unblock at the old position before the transform changes, or UnblockFor would look
            // up the new cell and leave the old one blocked.
            UnblockFor(view);

            view.transform.position = new Vector3(x, y, DepthOf(view.ArtKey));
            view.NetworkSpot = new Vector2(x, y);
            // When no room is found the piece keeps its old room, which may then no longer contain
            // the spot; Save drops such a piece.
            if (WorldRooms.TryNearestRoom(x, y, out int room))
                view.NetworkRoomVnum = room;

            BlockFor(view);
            return true;
        }

        [Server]
        public bool Delete(DecorView view)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Boolean SelroVan.Game.DecorSpawner::Delete(SelroVan.Game.DecorView)' called when server was not active"); return default; }
            if (view == null || !live.Contains(view)) return false;

            // Same order as Move: the claim is released while the transform still marks the cell
            // it was taken on.
            UnblockFor(view);
            live.Remove(view);
            NetworkServer.Destroy(view.gameObject);
            return true;
        }

        // ---------- the files ----------

        /// <summary>
        /// Where the <c>.props</c> sidecars live. Under StreamingAssets, next
        /// to the <c>.are</c> files they describe, and reachable on every platform.
        /// </summary>
        public static string AreasDirectory()
            => Path.Combine(Application.streamingAssetsPath, "selrovan", "areas");

        // ---------- save ----------

        /// <summary>
        /// Writes every area's scenery back into its <c>.props</c> sidecar --
        /// the area files are never touched (see <see cref="PropsWriter"/>).
        ///
        /// A file is written when the game has something to say about the area
        /// or when it already had one; an unloaded area with no props file is
        /// left with no props file.
        /// </summary>
        /// <param name="report">What was written, or what went wrong, for the chat line.</param>
        [Server]
        public bool Save(out string report)
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Boolean SelroVan.Game.DecorSpawner::Save(System.String&)' called when server was not active"); report = default; return default; }

            // Group the live pieces by the area their room belongs to.
            var byArea = new Dictionary<string, List<DecorView>>();
            int orphaned = 0;
            foreach (DecorView piece in live)
            {
                // Destroyed views compare equal to null in Unity, so pieces destroyed elsewhere
                // are skipped rather than read.
                if (piece == null) continue;

                if (!WorldRooms.TryAreaOf(piece.RoomVnum, out string area))
                {
                    orphaned++; // a piece whose room is in no loaded area is dropped, not guessed at
                    continue;
                }
                if (!byArea.TryGetValue(area, out var list)) { list = new List<DecorView>(); byArea[area] = list; }
                list.Add(piece);
            }

            // An area whose rooms hold a painted mask has something to say too, pieces or not.
            foreach (int room in WorldRooms.Masks.Keys)
                if (WorldRooms.TryAreaOf(room, out string area) && !byArea.ContainsKey(area))
                    byArea[area] = new List<DecorView>();

            // An area that has a props file, but which now has no scenery,
            // must still be written -- its emptiness is a change and the file
            // has to say so, or a deleted piece would be back on the next
            // load. The rule for which areas qualify is PropsSaveSet's.
            int untouched = 0;
            foreach (string area in AllAreasWithProps())
            {
                bool hasPieces = byArea.ContainsKey(area);
                if (PropsSaveSet.ShouldWrite(hasPieces, WorldRooms.IsAreaLoaded(area)))
                {
                    // An empty list makes WriteArea clear that file's decor, so a deleted last
                    // piece does not come back on the next load.
                    if (!hasPieces) byArea[area] = new List<DecorView>();
                }
                else
                {
                    untouched++;
                }
            }

            int filesWritten = 0;
            int piecesWritten = 0;
            // Areas with pieces are written whatever PropsSaveSet says; the untouched count only
            // covers areas reached through their props file alone.
            foreach (var kv in byArea)
            {
                if (WriteArea(kv.Key, kv.Value, out int written))
                {
                    filesWritten++;
                    piecesWritten += written;
                }
            }

            report = $"{piecesWritten} piece(s) across {filesWritten} file(s)"
                     + (orphaned > 0 ? $", {orphaned} dropped with no area" : "")
                     + (untouched > 0 ? $", {untouched} file(s) left alone (area not loaded)" : "");
            // Always true once the server is active; individual file failures only show as a
            // smaller file count in the report.
            return true;
        }

        /// <summary>
        /// Every area name (its <c>area_file_name</c>) that has a
        /// <c>.props</c> sidecar on disk -- the areas this spawner could be
        /// holding scenery for, whether or not any of its current pieces
        /// mention them.
        /// </summary>
        private IEnumerable<string> AllAreasWithProps()
        {
            string dir = AreasDirectory();
            if (!Directory.Exists(dir)) yield break;
            // GetFiles on a missing folder would throw, which the Exists check above avoids.
            foreach (string path in Directory.GetFiles(dir, "*.props"))
                // The sidecar is named after its area, so the area_file_name is
                // the file name with the .props extension swapped for .are.
                yield return Path.GetFileNameWithoutExtension(path) + ".are";
        }

        /// <summary>Rewrites one area's props file, keeping everything this file does not place.</summary>
        private bool WriteArea(string areaFileName, List<DecorView> pieces, out int written)
        {
            written = 0;
            // For example "town.are" maps to "town.props" in AreasDirectory.
            string path = Path.Combine(AreasDirectory(), Path.GetFileNameWithoutExtension(areaFileName) + ".props");

            PropsFile props;
            try
            {
                // The room size is the same one Revert reads the files with.
                props = File.Exists(path)
                    ? PropsReader.Read(File.ReadAllText(path), Path.GetFileName(path), WorldRooms.RoomCells)
                    : new PropsFile { AreaFileName = areaFileName, FormatVersion = 1 };
            }
            catch (System.Exception e)
            {
                // Refusing to write is the safe bet: a file we could not read
                // still has work in it, and overwriting it with what we happen
                // to hold would destroy that work without saying so.
                Debug.LogError($"[SelroVan][world] save: {Path.GetFileName(path)} could not be read ({e.Message}); refusing to overwrite it.");
                // Nothing is written for this area, and its pieces are not counted in the report.
                return false;
            }

            // Scenery is replaced wholesale for the areas we write: the spawner
            // knows the whole truth about it, and a half-updated list would
            // leave both the old and the new arrangement in the file.
            foreach (var kv in props.Rooms) kv.Value.Decor.Clear();

            foreach (DecorView piece in pieces)
            {
                if (piece == null) continue;
                Vector3 p = piece.transform.position;

                // The .props file stores CELLS; the piece stores a world spot.
                // Turning one into the other is what WorldRooms does -- here it
                // is TRIED rather than forced, because a spot the room's own
                // cells no longer contain would freeze in the middle of a wall
                // on the next load.
                if (!WorldRooms.TryCellIn(piece.RoomVnum, p.x, p.y, out int cellX, out int cellY))
                    continue; // dropped from this save

                props.Room(piece.RoomVnum).Decor.Add(new DecorPlacement { ArtKey = piece.ArtKey, X = cellX, Y = cellY });
                written++;
            }

            // The furniture is replaced wholesale too. A room's items are
            // dropped and rewritten from what the game has taken and put down;
            // clearing every room's items first is what removes the ones that
            // are no longer there, the same way clearing its decor is what
            // removes the scenery that is.
            foreach (var kv in props.Rooms) kv.Value.Items.Clear();

            foreach (var room in WorldRooms.Placements)
            {
                // Only rooms belonging to this area are written, so one area's save never copies
                // items into another area's file.
                if (!WorldRooms.TryAreaOf(room.Key, out string owner) || owner != areaFileName) continue;
                foreach (var put in room.Value)
                    props.Room(room.Key).Items.Add(new ItemPlacement { Vnum = put.Key, X = put.Value.Item1, Y = put.Value.Item2 });
            }

            // A room's mask is written where the world holds one for it; a
            // room with none keeps whatever its file already said.
            foreach (var room in WorldRooms.Masks)
            {
                // A null mask is skipped so the file keeps the mask it already had.
                if (room.Value == null) continue;
                if (!WorldRooms.TryAreaOf(room.Key, out string owner) || owner != areaFileName) continue;
                props.Room(room.Key).Mask = room.Value;
            }

            // Keep the name the file already had; only a file this spawner
            // itself made starts a new one.
            if (string.IsNullOrEmpty(props.AreaFileName)) props.AreaFileName = areaFileName;

            try
            {
                File.WriteAllText(path, PropsWriter.Write(props));
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[SelroVan][world] save: could not write {Path.GetFileName(path)}: {e.Message}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Puts everything back the way the files are, which is the point of
        /// having files: the editor is allowed to be wrong, because nothing it
        /// does is kept unless someone saves it.
        /// </summary>
        [Server]
        public int Revert()
        {
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Int32 SelroVan.Game.DecorSpawner::Revert()' called when server was not active"); return default; }

            // Destroy first, off a snapshot, and only then clear.
            foreach (DecorView view in new List<DecorView>(live))
            {
                UnblockFor(view);
                if (view != null) NetworkServer.Destroy(view.gameObject);
            }
            live.Clear();
            // Cleared again in case a claim could not be matched to a view, so the next placement
            // starts from zero counts.
            blockedByDecor.Clear();

            // All three are cleared before reading so pieces, items and masks from deleted files
            // or rows do not survive the revert.
            WorldRooms.ClearDecor();
            WorldRooms.ClearPlacements();
            WorldRooms.ClearMasks();
            // Unlike AllAreasWithProps this has no Exists check, so a missing folder throws here
            // after everything has been destroyed.
            foreach (string file in Directory.GetFiles(AreasDirectory(), "*.props"))
            {
                try
                {
                    WorldRooms.AddProps(PropsReader.Read(File.ReadAllText(file), Path.GetFileName(file), WorldRooms.RoomCells));
                }
                catch (System.Exception e)
                {
                    // A bad file only loses its own props; the other files are still loaded.
                    Debug.LogWarning($"[SelroVan][world] revert: {Path.GetFileName(file)}: {e.Message}");
                }
            }

            // Place goes through the same blocking as startup, so claims are rebuilt from scratch.
            foreach (WorldRooms.DecorAt at in WorldRooms.Decor)
                Place(at.ArtKey, at.X, at.Y, at.RoomVnum);

            Debug.Log($"[SelroVan][world] Decor reverted to disk: {live.Count} piece(s).");
            return live.Count;
        }

        // ---------- blocking ----------

        private void BlockFor(DecorView view)
        {
            // Passable art (such as a door) never claims a cell, and UnblockFor skips it alike.
            if (view == null || DecorArtLibrary.IsPassable(view.ArtKey)) return;

            var grid = WorldGrid.Active != null ? WorldGrid.Active.Grid : null;
            if (grid == null) return; // standalone DecorSpawner in a test scene, with no world to block

            Vector3 p = view.transform.position;
            GridPoint cell = grid.CellAt(p.x, p.y);

            // Refcounted so two blockers that land on one cell do not fight
            // over it -- and so deleting one does not unblock what another
            // still claims.
            if (blockedByDecor.TryGetValue(cell, out int claims))
            {
                blockedByDecor[cell] = claims + 1;
                return;
            }
            // A cell blocked by something else is left uncounted, so this spawner never unblocks
            // what it did not block.
            if (grid.IsBlocked(cell)) return; // already blocked by something else

            grid.SetBlocked(cell, true);
            blockedByDecor[cell] = 1;
        }

        private void UnblockFor(DecorView view)
        {
            if (view == null || DecorArtLibrary.IsPassable(view.ArtKey)) return;

            var grid = WorldGrid.Active != null ? WorldGrid.Active.Grid : null;
            if (grid == null) return;

            Vector3 p = view.transform.position;
            GridPoint cell = grid.CellAt(p.x, p.y);

            if (!blockedByDecor.TryGetValue(cell, out int claims)) return;
            // Two trees on one cell hold claims 2; removing one leaves 1 and the cell stays
            // blocked.
            if (claims > 1) { blockedByDecor[cell] = claims - 1; return; }

            blockedByDecor.Remove(cell);
            grid.SetBlocked(cell, false);
        }
    }
}
