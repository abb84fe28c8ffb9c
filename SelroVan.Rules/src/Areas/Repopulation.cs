using System;
using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// Runs an area's resets, spawning its mobiles, their equipment and
    /// the objects placed in its rooms.
    /// </summary>
    public static class ResetRunner
    {
        /// <summary>
        /// Runs every reset, including objects and containers. Container
        /// contents go into the named container, or into the object that
        /// the last O placed.
        /// </summary>
        /// <param name="existing">
        /// Mobiles that are already in the world, so a reset only tops a room
        /// up to its limits instead of spawning a fresh set on every attempt.
        /// </param>
        public static ResetResult RunAll (
            AreaFile area, IRandomSource random, float spread = 4f,
            WorldPopulation existing = null, HashSet<int> onlyRooms = null,
            HashSet<int> watchedRooms = null)
        {
            ResetResult result = new ResetResult();
            // With no area or no random source nothing spawns and the result stays empty.
            if (area == null || random == null) return result;

            Populate(area, random, spread, result.Mobiles, result.Objects, existing, onlyRooms, watchedRooms);
            return result;
        }

        public static List<PendingMobile> Run(AreaFile area, IRandomSource random, float spread = 4f)
        {
            List<PendingMobile> spawned = new List<PendingMobile>();
            if (area == null || random == null) return spawned;

            // Objects still run through the loop, so P resets can fill containers, but the object
            // list is thrown away.
            Populate(area, random, spread, spawned, new List<PendingObject>(), null, null, null);
            return spawned;
        }

        /// <summary>
        /// The one execution loop. <paramref name="pending"/> and <paramref name="pendingObjects"/>
        /// are lists because <see cref="RunAll"/> wants every reset the area had,
        /// while <see cref="Run"/> still wants the mobiles alone.
        /// </summary>
        private static void Populate(
            AreaFile area, IRandomSource random, float spread,
            List<PendingMobile> pending, List<PendingObject> pendingObjects,
            WorldPopulation existing, HashSet<int> onlyRooms, HashSet<int> watchedRooms)
        {
            // The last object that could hold things. A 'P' names the
            // container it goes into; where that is not found, the one
            // the last O placed is used.
            Item lastContainer = null;
            // Zero is used as the room when no O has run yet; it only matters once lastContainer
            // is set.
            int lastContainerRoom = 0;

            // What this run spawned, so the room and world limits below count
            // what is already on the way and not only what is already walking.
            Dictionary<int, int> fresh = new Dictionary<int, int>();
            // Keyed by (mob vnum, room vnum), so the room limit counts each room separately.
            Dictionary<ValueTuple<int, int>, int> freshInRoom = new Dictionary<ValueTuple<int, int>, int>();

            Character last = null;
            bool lastBlockOpen = false;

            foreach (ResetData reset in area.Resets)
            {
                char command = reset.Command;

                switch (command)
                {
                    case 'M':
                        // Any M closes the previous mobile's block, even when this one spawns
                        // nothing, so E and G after a skipped M attach to no one.
                        last = null;
                        lastBlockOpen = false;

                        int vnum = reset.Arg1;
                        int worldLimit = reset.Arg2;
                        int roomVnum = reset.Arg3;
                        int roomLimit = reset.Arg4;

                        if (onlyRooms != null && !onlyRooms.Contains(roomVnum)) break;

                        fresh.TryGetValue(vnum, out int freshWorld);
                        int worldCount = freshWorld + (existing?.InWorld(vnum) ?? 0);
                        // A limit of zero or less means no world limit.
                        if (worldLimit > 0 && worldCount >= worldLimit) break;

                        freshInRoom.TryGetValue(new ValueTuple<int, int>(vnum, roomVnum), out int freshRoom);
                        int roomCount = freshRoom + (existing?.InRoom(vnum, roomVnum) ?? 0);
                        // Again, zero or less means no room limit; 'fresh' holds only this run's
                        // spawns, and 'existing' is added to it once per check.
                        if (roomLimit > 0 && roomCount >= roomLimit) break;

                        MobTemplate template;
                        if (!MobCatalog.TryGet(vnum, out template)) break;
                        if (!WorldRooms.TryCentreOf(roomVnum, out ValueTuple<float, float> centre)) break;

                        Character spawn = MobFactory.Create(template, random);
                        if (spawn == null) break;

                        // Written after the spawn succeeds, so failed spawns never use up a limit
                        // slot.
                        fresh[vnum] = freshWorld + 1;
                        freshInRoom[new ValueTuple<int, int>(vnum, roomVnum)] = freshRoom + 1;

                        // Scattered inside the room.
                        float offsetX = (float)((random.Range(0, 1000) / 1000.0 - 0.5) * 2.0 * spread);
                        // Range(0,1000)/1000 is 0..0.999, shifted to -0.5..0.499 and scaled, so
                        // with spread 4 the offset lies in -4..+3.996.
                        float offsetY = (float)((random.Range(0, 1000) / 1000.0 - 0.5) * 2.0 * spread);
                        spawn.X = centre.Item1 + offsetX;
                        spawn.Y = centre.Item2 + offsetY;
                        if (Darkness.IsRoomDark(roomVnum, null))
                        {
                            // A mobile spawned in a dark room sees by infrared.
                            spawn.RaceAffects |= AffFlags.Infrared;
                            spawn.RecomputeAffectCache();
                        }

                        pending.Add(new PendingMobile
                        {
                            Mobile = spawn, X = spawn.X, Y = spawn.Y, RoomVnum = roomVnum,
                        });

                        last = spawn;
                        lastBlockOpen = true;
                        break;

                    case 'E':
                        // E and G only act on the mobile spawned by the most recent M.
                        if (!lastBlockOpen || last == null) break;

                        Item worn = ItemCatalog.Create(reset.Arg1);
                        if (worn == null) break;

                        WearLocation where = (WearLocation)reset.Arg3;
                        // Wear locations outside 0..19 are ignored.
                        if ((int)where < 0 || (int)where >= Character.WearLocationCount) break;

                        // One item per wear location.
                        if (last.WornAt(where) != null) break;

                        // The item is placed in inventory first because Wear takes it from there;
                        // on failure it is removed so it is not left carried.
                        last.Inventory.Add(worn);
                        if (Equipment.Wear(last, worn, where) != WearError.None)
                        {
                            last.Inventory.Remove(worn);
                        }
                        break;

                    case 'G':
                        if (!lastBlockOpen || last == null) break;

                        Item carried = ItemCatalog.Create(reset.Arg1);
                        if (carried != null) Carrying.TryTake(last, carried);
                        break;

                    case 'O':
                        int itemVnum = reset.Arg1;
                        int objectRoom = reset.Arg3;
                        // A skipped O leaves the P after it no container to fall back on.
                        lastContainer = null;

                        if (onlyRooms != null && !onlyRooms.Contains(objectRoom)) break;
                        // Rooms with a player near get no fresh loose objects.
                        if (IsWatched(watchedRooms, objectRoom)) break;
                        if (!WorldRooms.TryCentreOf(objectRoom, out ValueTuple<float, float> objectSpot)) break;
                        // Checked against this run's objects, so a repeated O for the same room
                        // and vnum places only one.
                        if (AlreadyInRoom(pendingObjects, itemVnum, objectRoom)) break;

                        // One per room.
                        if ((existing?.InRoom(itemVnum, objectRoom) ?? 0) > 0) break;

                        Item loose = ItemCatalog.Create(itemVnum);
                        if (loose == null) break;

                        pendingObjects.Add(new PendingObject
                        {
                            Item = loose, RoomVnum = objectRoom,
                            X = objectSpot.Item1, Y = objectSpot.Item2,
                        });

                        // So a <c>P</c> after this one puts its
                        // contents somewhere, rather than nowhere.
                        lastContainer = loose;
                        lastContainerRoom = objectRoom;
                        break;

                    case 'P':
                        int putVnum = reset.Arg1;
                        int intoVnum = reset.Arg3;
                        // A count of zero or less means one.
                        int putLimit = reset.Arg4 > 0 ? reset.Arg4 : 1;

                        // A named container placed this run wins; otherwise the object the last O
                        // placed is used, whatever its vnum.
                        Item into = FindContainer(pendingObjects, intoVnum, out int intoRoom);
                        if (into == null)
                        {
                            into = lastContainer;
                            intoRoom = lastContainerRoom;
                        }
                        if (into == null || !into.CanHoldThings) break;
                        if (IsWatched(watchedRooms, intoRoom)) break;

                        // 6 is how many one of a kind is ever to be.
                        int globalLimit = reset.Arg2 > 50 ? 6 : reset.Arg2 == -1 ? 999 : reset.Arg2;
                        int globalCount = existing?.InWorld(putVnum) ?? 0;

                        int count = CountOf(into, putVnum);
                        // Only a container holding more than the limit is skipped; at the limit
                        // the loop simply does not run.
                        if (count > putLimit) break;

                        // globalCount starts from the world count, so items created this run by an
                        // earlier P for the same vnum are not counted.
                        while (count < putLimit && (globalLimit <= 0 || globalCount < globalLimit))
                        {
                            Item inside = ItemCatalog.Create(putVnum);
                            if (inside == null) break;

                            Containers.PutIn(inside, into);
                            count++;
                            globalCount++;
                        }

                        // Resets the container's flag state to the template's, after filling it.
                        into.Container = into.Template.ContainerFlags;
                        break;

                    default:
                        // Any other command closes the mobile block, so a later E or G has nothing
                        // to equip.
                        lastBlockOpen = false;
                        last = null;
                        break;
                }
            }

            // Fill the pools of every mobile spawned above.
            foreach (PendingMobile entry in pending)
            {
                // Pools are filled after every reset, once all equipment from E and G is on.
                MobFactory.FillPools(entry.Mobile);
            }
        }

        private static bool IsWatched(HashSet<int> watchedRooms, int roomVnum)
        {
            return watchedRooms != null && watchedRooms.Contains(roomVnum);
        }

        /// <summary>
        /// A container already on its way, so <c>P</c> can put things in a
        /// chest that was placed earlier in the area rather than only the
        /// one just before it.
        /// </summary>
        private static Item FindContainer(List<PendingObject> placed, int vnum)
        {
            return FindContainer(placed, vnum, out _);
        }

        private static Item FindContainer(List<PendingObject> placed, int vnum, out int room)
        {
            room = 0;
            // Vnum zero or less never names a container, so P falls back to the last placed
            // object.
            if (vnum <= 0) return null;

            // Searched from the end, so the most recently placed container of that vnum wins.
            for (int i = placed.Count - 1; i >= 0; i--)
            {
                if (placed[i].Item.Template.Vnum == vnum)
                {
                    room = placed[i].RoomVnum;
                    return placed[i].Item;
                }
            }
            return null;
        }

        private static int CountOf(Item container, int vnum)
        {
            int count = 0;
            foreach (Item held in container.Contents)
            {
                if (held.Template.Vnum == vnum) count++;
            }
            return count;
        }

        /// <summary>
        /// Whether this run has already placed an object of this vnum in
        /// the room. An object is taken once per room.
        /// </summary>
        private static bool AlreadyInRoom(List<PendingObject> placed, int vnum, int room)
        {
            foreach (PendingObject entry in placed)
            {
                if (entry.RoomVnum == room && entry.Item.Template.Vnum == vnum) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Decides, every so often, which of an area's spawn points need a
    /// mobile again.
    /// </summary>
    public sealed class Repopulator
    {
        /// <summary>In seconds.</summary>
        public const float SecondsPerAreaPulse = 100f;

        /// <summary>
        /// A spawn point only repopulates once it is three pulses old.
        /// </summary>
        public const int MinimumAge = 3;

        /// <summary>Ten pulses.</summary>
        public const int OccupiedAge = 10;

        /// <summary>Twenty-five pulses.</summary>
        public const int DormantAge = 25;

        /// <summary>
        /// How near a player has to be to a spawn point to count as near it.
        /// </summary>
        public float Range = 25f;

        /// <summary>
        /// Age counts pulses since this room last reset; Empty marks that reset as done with nobody
        /// near.
        /// </summary>
        private sealed class Point
        {
            public int Age;
            public bool Empty;
        }

        private readonly Dictionary<int, Point> points = new Dictionary<int, Point>();

        public void Clear()
        {
            points.Clear();
        }

        public int Count
        {
            get { return points.Count; }
        }

        /// <summary>The age of one spawn point, or zero if it is unknown.</summary>
        public int AgeOf(int roomVnum)
        {
            return points.TryGetValue(roomVnum, out Point point) ? point.Age : 0;
        }

        /// <summary>
        /// Whether a spawn point was last reset while nobody was near it.
        /// </summary>
        public bool IsDormant(int roomVnum)
        {
            return points.TryGetValue(roomVnum, out Point point) && point.Empty;
        }

        /// <summary>
        /// One pulse. Returns what running the area's resets spawned, or an
        /// empty result if this pulse leaves the area alone.
        /// </summary>
        public ResetResult Tick(
            AreaFile area, IRandomSource random,
            IEnumerable<ValueTuple<float, float>> playerPositions,
            WorldPopulation existing = null)
        {
            HashSet<int> eligible = new HashSet<int>();
            HashSet<int> spawning = new HashSet<int>();
            ResetResult result = new ResetResult();
            if (area == null || random == null) return result;

            List<ValueTuple<float, float>> players = new List<ValueTuple<float, float>>();
            // Copied once, because it is enumerated again for every spawn point.
            if (playerPositions != null) players.AddRange(playerPositions);

            foreach (int room in SpawnPoints(area))
            {
                if (!points.TryGetValue(room, out Point point))
                {
                    point = new Point();
                    points[room] = point;
                }

                bool near = AnyoneNear(room, players);

                // Someone is near again, so a point reset while nobody
                // was around is treated like any other again.
                if (near) point.Empty = false;

                point.Age++;
                // For the first two pulses a point is never due.
                if (point.Age < MinimumAge) continue;

                // A point with nobody near is due at 3 pulses, one with a player near waits for
                // 10, and a dormant point waits for 25 either way.
                bool due = (!point.Empty && (!near || point.Age >= OccupiedAge))
                           || point.Age >= DormantAge;
                if (!due) continue;

                eligible.Add(room);
                if (near) spawning.Add(room);

                // The age restarts at 0 to 2, so points staggered in this way do not all come due
                // on the same pulse.
                point.Age = random.Range(0, 3);

                // A point reset with nobody near is marked as such.
                if (!near) point.Empty = true;
            }

            if (eligible.Count == 0) return result;

            // Runs the resets for the rooms that are due; those with a
            // player near are passed as watched.
            return ResetRunner.RunAll(area, random, 4f, existing, eligible, spawning);
        }

        /// <summary>
        /// Every room an area's own <c>M</c> and <c>O</c> resets name in
        /// <c>arg3</c>.
        /// </summary>
        private static IEnumerable<int> SpawnPoints(AreaFile area)
        {
            List<int> rooms = new List<int>();

            foreach (ResetData reset in area.Resets)
            {
                if (reset.Command != 'M' && reset.Command != 'O') continue;
                // Linear Contains keeps first-seen order and drops duplicates; fine for the size
                // of one area's resets.
                if (!rooms.Contains(reset.Arg3)) rooms.Add(reset.Arg3);
            }

            return rooms;
        }

        private bool AnyoneNear(int roomVnum, List<ValueTuple<float, float>> players)
        {
            // Nobody on means nobody near.
            if (players.Count == 0) return false;

            // A room with no stored position has no "near" to be.
            if (!WorldRooms.TryCentreOf(roomVnum, out ValueTuple<float, float> spawn)) return false;

            // Compared squared so no square root is needed; with Range 25 anyone within 625
            // squared units counts.
            float range = Range * Range;
            foreach (ValueTuple<float, float> player in players)
            {
                float playerX = player.Item1;
                float playerY = player.Item2;
                float dx = playerX - spawn.Item1;
                float dy = playerY - spawn.Item2;
                if (dx * dx + dy * dy <= range) return true;
            }

            return false;
        }
    }
}
