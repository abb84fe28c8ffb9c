using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Movement;
using Mirror;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// A stair or a rift end is a place, so it is drawn where it stands and walked through.
    ///
    /// The marker is a DecorView: its sprite follows the art key written at its vnum
    /// (NetworkArtKey), the same contract every decoration uses.
    /// </summary>
    [AddComponentMenu("SelroVan/Stairwell Watcher")]
    public class StairwellWatcher : MonoBehaviour
    {
        /// <summary>Depth a marker is drawn at.</summary>
        private const float MarkerZ = 0.2f;

        /// <summary>
        /// Door indices that are stairs; every other door of Portals.Doors is drawn as a rift.
        /// </summary>
        private const int UpDoor = 4;
        private const int DownDoor = 5;

        /// <summary>A character's last standing door; a missing key is fresh standing (nowhere).</summary>
        private readonly System.Collections.Generic.Dictionary<Character, int> where = new System.Collections.Generic.Dictionary<Character, int>();

        /// <summary>
        /// The subscription lasts only while enabled; standings of characters that leave while
        /// disabled stay in the map.
        /// </summary>
        private void OnEnable()
        {
            CharacterRegistry.Leaving += Forget;
        }

        private void OnDisable()
        {
            CharacterRegistry.Leaving -= Forget;
        }

        /// <summary>A logout drops its standing; otherwise the map keeps every character that
        /// ever walked, which is every player who ever signed in.</summary>
        private void Forget(Character who)
        {
            if (who != null) where.Remove(who);
        }

        /// <summary>A marker at every doorway of every described room; returns how many were placed.</summary>
        [Server]
        public int PlaceMarkers()
        {
            // Returns 0 with a warning when called on a client.
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Int32 SelroVan.Game.StairwellWatcher::PlaceMarkers()' called when server was not active"); return default; }
            var prefab = DecorSpawner.Active != null ? DecorSpawner.Active.DecorPrefab : null;
            if (prefab == null) return 0;
            // The room size in tiles passed to every Portals call; Update uses the same value, so
            // markers and crossings agree.
            var size = WorldRooms.RoomCells;
            var placed = 0;
            // Copied first so the room collection can change while markers spawn.
            foreach (var vnum in new System.Collections.Generic.List<int>(WorldRooms.DescribedRooms))
                foreach (var door in Portals.Doors)
                {
                    if (!Portals.TryPositionOf(vnum, door, size, out var at)) continue;
                    var art = door == DownDoor ? Stairs.ArtFor(vnum, Stairway.Down)
                        : door == UpDoor ? Stairs.ArtFor(vnum, Stairway.Up)
                        : ArtFor(door);
                    // Every placed marker is kept in markers and counted, whether or not it
                    // carries a DecorView to receive the art.
                    var marker = Object.Instantiate(prefab, new Vector3(at.X, at.Y, MarkerZ), Quaternion.identity);
                    marker.name = $"Portal {Portals.Names[door]} ({vnum})";
                    var decor = marker.GetComponent<DecorView>();
                    if (decor != null)
                    {
                        decor.NetworkArtKey = art;
                        decor.NetworkRoomVnum = vnum;
                        decor.NetworkSpot = new Vector2(at.X, at.Y);
                    }
                    NetworkServer.Spawn(marker);
                    markers.Add(marker);
                    placed++;
                }
            return placed;
        }

        private static string ArtFor(int door)
        {
            if (door == DownDoor) return Stairs.ArtFor(Stairway.Down, 2);
            if (door == UpDoor) return Stairs.ArtFor(Stairway.Up, 0);
            return "rift";
        }

        private readonly System.Collections.Generic.List<GameObject> markers = new System.Collections.Generic.List<GameObject>();

        /// <summary>Whether this server's markers have been placed.</summary>
        private bool placed;

        private void Update()
        {
            if (!NetworkServer.active) { placed = false; return; }
            // The markers go down on the first frame the server runs, as the scenery does.
            if (!placed) { placed = true; PlaceMarkers(); }
            var size = WorldRooms.RoomCells;
            // Copied because teleporting inside Take can change the registry while it is walked.
            foreach (var view in new System.Collections.Generic.List<CharacterView>(CharacterRegistry.All))
            {
                var self = view != null ? view.Character : null;
                if (self == null) continue;
                // NPCs never take doors, and any standing they had is dropped.
                if (self.IsNpc) { where.Remove(self); continue; }
                Look(view, self, size);
            }
        }

        /// <summary>Where a person stands now, and whether a door was crossed since the last look.</summary>
        private void Look(CharacterView view, Character self, int size)
        {
            // -1 stands for no door, including standing outside every room.
            var now = Portals.None;
            var room = 0;
            if (WorldRooms.TryRoomAt(self.X, self.Y, out room))
                now = Portals.Under(room, self.X, self.Y, size, Footprint.RadiusOf(self));
            // The first look only records the standing, so someone who logs in or spawns on a door
            // is not sent through it.
            if (!where.TryGetValue(self, out var fromDoor))
            {
                where[self] = now;
                return;
            }
            where[self] = now;
            // Portals.Takes decides from the previous and current doors whether a crossing
            // happened, so standing still on a door fires it only once.
            if (!Portals.Takes(fromDoor, now)) return;
            Take(view, self, room, now, size);
        }

        private void Take(CharacterView view, Character self, int fromRoom, int which, int size)
        {
            // Each step can fail because a door leads nowhere, the room has no centre, or there is
            // no arrival spot; the person then stays put and the new standing is kept.
            if (!WorldRooms.TryPortal(fromRoom, which, out var to)) return;
            if (!WorldRooms.TryCentreOf(to, out var centre)) return;
            if (!Portals.TryArrival(to, which, size, out var at)) return;
            var move = view.GetComponent<CharacterMovement>();
            if (move == null) return;
            var x = at.X;
            var y = at.Y;
            // Nudges the arrival to a clear spot near the door when a grid exists, so the
            // traveller does not land inside something.
            if (WorldGrid.Active != null)
                Placement.TryClearNear(WorldGrid.Active.Grid, x, y, out x, out y,
                    Footprint.RadiusOf(self));
            move.Teleport(x, y);
            where[self] = Portals.Under(to, x, y, size, Footprint.RadiusOf(self));

            Messenger.Send(self, new GameMessage(MessageChannel.System, MessageKind.Said, Portals.Arrival(which)));
            if (view.connectionToClient != null) view.TargetTraversed(view.connectionToClient, which);
        }
    }
}
