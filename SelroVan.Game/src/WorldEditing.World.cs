using SelroVan.Rules.Items;
using Mirror;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// World building, in the world, at runtime, on the authoritative server.
    ///
    /// The client sends a command and the server checks that the sender's character
    /// is WhoList staff. Only then does anything change. A command from anyone else
    /// does nothing.
    /// </summary>
    [AddComponentMenu("SelroVan/World Edit Input")]
    [RequireComponent(typeof(CharacterView))]
    public class WorldEditInput : NetworkBehaviour
    {
        /// <summary>
        /// Cached in Awake; MayEdit and Allowed both read through it, so a missing CharacterView
        /// means nobody may edit.
        /// </summary>
        CharacterView view;

        /// <summary>
        /// Static, so it is one flag for the whole process, not one per character.
        /// </summary>
        public static bool Editing;

        void Awake()
        {
            view = GetComponent<CharacterView>();
        }

        public event System.Action<string> Reported;

        /// <summary>
        /// This only reads the view's flag; the server's own gate is Allowed, which asks WhoList
        /// instead.
        /// </summary>
        public bool MayEdit => view != null && view.IsStaffFlag;

        /// <summary>
        /// The line every report and refusal comes back as, sent to the client that
        /// sent the command.
        /// </summary>
        [TargetRpc]
        void TargetReport(NetworkConnectionToClient target, string line)
            => Reported?.Invoke(line);

        [Server]
        void Report(string line)
        {
            // A server-owned object has no client connection, and then the report goes nowhere.
            if (connectionToClient != null)
                TargetReport(connectionToClient, line);
        }

        /// <summary>
        /// Refusals travel the same way as reports; the client sees no difference between them.
        /// </summary>
        [Server]
        void Refuse(string why) => Report(why);

        /// <summary>
        /// The one gate every edit passes through first: a character, and a character
        /// WhoList counts as staff. It returns the spawner too, since every edit below
        /// needs it and asking twice is waste.
        /// </summary>
        [Server]
        bool Allowed(out DecorSpawner spawner)
        {
            // Cleared first because an out parameter must be set on every path, including the
            // refusal.
            spawner = null;
            SelroVan.Rules.Character who = view != null ? view.Character : null;
            // A non-staff sender gets no reply at all, so a refused command stays silent on that
            // client.
            if (who == null || !SelroVan.Rules.WhoList.IsStaff(who))
            {
                return false;
            }

            spawner = DecorSpawner.Active;
            if (spawner != null)
            
                return true;
            
            // Only staff reach this line, so only staff learn that the spawner is missing.
            Report("This server has no decor spawner; nothing can be edited.");
            return false;
        }

        [Command]
        public void CmdMoveDecor(NetworkIdentity piece, float x, float y)
        {
            if (!Allowed(out DecorSpawner spawner))
            
                return;
            
            // Checked on the server, since the client can name any networked object here, or one
            // that no longer exists.
            DecorView view = piece != null ? piece.GetComponent<DecorView>() : null;
            if (view == null)
            {
                Refuse("That is not a piece of scenery.");
                return;
            }

            // A false result means the spawner does not hold this piece, even though it has a
            // DecorView.
            if (!spawner.Move(view, x, y))
            
                Refuse("That piece is not in the world.");
            
        }

        [Command]
        public void CmdDeleteDecor(NetworkIdentity piece)
        {
            if (!Allowed(out DecorSpawner spawner))
            {
                return;
            }

            DecorView view = piece != null ? piece.GetComponent<DecorView>() : null;
            if (view == null)
            {
                Refuse("That is not a piece of scenery.");
                return;
            }

            // The art key is read after the delete, so it is still there for the report.
            if (spawner.Delete(view))
            
                Report($"Removed '{view.ArtKey}'.");
            
            else
            
                Refuse("That piece is not in the world.");
            
        }

        /// <summary>
        /// Places a new piece, by art key, at a point. The piece is filed under the
        /// room nearest to those coordinates.
        /// </summary>
        [Command]
        public void CmdCreateDecor(string artKey, float x, float y)
        {
            if (!Allowed(out DecorSpawner spawner))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(artKey))
            {
                Refuse("No scenery chosen.");
                return;
            }

            // Checked before the room lookup so an unknown key is refused even where no area is
            // loaded.
            if (!DecorArtLibrary.Knows(artKey))
            {
                Refuse($"'{artKey}' is not a piece of scenery this server has art for.");
                return;
            }

            // Scenery needs only a room to be filed under, not a position inside that room.
            if (!SelroVan.Rules.Areas.WorldRooms.TryNearestRoom(x, y, out int vnum))
            {
                Refuse("There is no room to file that under. Is an area loaded?");
                return;
            }

            spawner.Place(artKey, x, y, vnum);
            Report($"Placed '{artKey}'.");
        }

        /// <summary>
        /// Moves an object lying on the floor. It files the object into the room its
        /// new place falls in, in its own cell of that room.
        ///
        /// The new place is recorded as authored data for the object's vnum; an object
        /// without a vnum is still moved, but the move will not persist.
        /// </summary>
        [Command]
        public void CmdMoveItem(NetworkIdentity piece, float x, float y)
        {
            if (!Allowed(out DecorSpawner spawner))
            {
                return;
            }

            GroundItemTag tag = piece != null ? piece.GetComponent<GroundItemTag>() : null;
            if (tag == null || tag.Item == null)
            {
                Refuse("That is not an object lying on the floor.");
                return;
            }

            if (!SelroVan.Rules.Areas.WorldRooms.TryNearestRoom(x, y, out int vnum))
            {
                Refuse("There is no room to file that under. Is an area loaded?");
                return;
            }

            // Unlike scenery, which may stand outside any room, an object has to lie
            // inside one of its room's 7x7 cells.
            if (!SelroVan.Rules.Areas.WorldRooms.TryCellIn(vnum, x, y, out int cellX, out int cellY)
                || cellX < 0 || cellY < 0 || cellX >= SelroVan.Rules.Areas.WorldRooms.RoomCells
                || cellY >= SelroVan.Rules.Areas.WorldRooms.RoomCells)
            {
                Refuse("An object has to lie inside its room. Scenery may stand outside one; this cannot.");
                return;
            }

            // A missing template counts as vnum 0 and takes the path that does not persist.
            int itemVnum = tag.Item.Template != null ? tag.Item.Template.Vnum : 0;
            if (itemVnum <= 0)
            {
                // Not authored data, so there is nothing to persist it into.
                Ground.Put(tag.Item, x, y);
                Report($"Moved '{tag.Item.Name}', but it has no vnum to author -- this will not persist.");
                return;
            }

            // The placement is written before the object is put down, so the position read back
            // below is the authored one.
            SelroVan.Rules.Areas.WorldRooms.SetPlacement(vnum, itemVnum, cellX, cellY);

            // The object lies where its authored placement puts it, if there is one.
            (float ax, float ay) placed = default;
            float absX = x;
            float absY = y;
            // If no authored placement is read back, the object stays at the raw point that was
            // sent.
            if (SelroVan.Rules.Areas.WorldRooms.TryPlacementOf(vnum, itemVnum, ref placed))
            {
                absX = placed.ax;
                absY = placed.ay;
            }

            Ground.Put(tag.Item, absX, absY);
            Report($"'{tag.Item.Name}' lies at cell ({cellX}, {cellY}) of room {vnum}. Save to keep it.");
        }

        /// <summary>
        /// Paints a blocked edge at a point through the active mask painter.
        /// <paramref name="floor"/> says which floor to paint on.
        /// </summary>
        [Command]
        public void CmdPaintMask(float x, float y, bool floor)
        {
            if (!Allowed(out DecorSpawner spawner))
            {
                return;
            }

            MaskPainter painter = MaskPainter.Active;
            if (painter == null)
            {
                Refuse("This server has no mask painter; edges cannot be painted.");
                return;
            }

            // The painter supplies its own refusal text, and that text is passed on unchanged.
            if (!painter.Paint(x, y, floor, out string reason))
            {
                Refuse(reason);
            }
        }

        /// <summary>
        /// Saves the world's edits, server-wide, through the decor spawner.
        /// </summary>
        [Command]
        public void CmdSaveWorld()
        {
            if (!Allowed(out DecorSpawner spawner))
            {
                return;
            }

            // Saves everything that is unsaved on the server, not just this sender's edits.
            if (spawner.Save(out string saved))
            {
                Report($"Saved: {saved}.");
            }
            else
            {
                Refuse("Nothing was saved. See the server log.");
            }
        }

        /// <summary>
        /// Discards every unsaved edit, world-wide: the mask painter's edges and the
        /// spawner's scenery both go back to the last save. There is no per-player
        /// undo.
        /// </summary>
        [Command]
        public void CmdRevertWorld()
        {
            if (!Allowed(out DecorSpawner spawner))
            {
                return;
            }

            // With no mask painter, only the scenery is reverted, and the report shows 0 cells.
            int walls = MaskPainter.Active != null ? MaskPainter.Active.Revert() : 0;
            int pieces = spawner.Revert();

            Report($"Reverted to the last save: {pieces} piece(s), {walls} cell(s) of edge.");
        }
    }
}
