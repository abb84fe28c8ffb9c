using System.Collections.Generic;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Groups;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// One armed trap: where it was set, by whom (level and kingdom), its
    /// type, and the room it was set in (0 when no room was found).
    /// </summary>
    public sealed class PlacedTrap
    {
        public float X;
        public float Y;
        public int Level;
        public Kingdom Kingdom;
        public TrapType Type;
        public int RoomVnum;
    }

    /// <summary>
    /// The traps that are actually down on the ground right now, plus which
    /// trap each staff watcher was last shown.
    /// </summary>
    public static class Traps
    {
        /// <summary>
        /// How close a character has to come to a trap to spring or watch it.
        /// </summary>
        public const float TriggerDiameter = 6f;
        /// <summary>
        /// The radius is 3, and range checks compare squared distances against 9 so no square root
        /// is taken.
        /// </summary>
        public const float TriggerRadius = TriggerDiameter / 2f;

        public static IReadOnlyList<PlacedTrap> All => Armed;

        public static void Clear()
        {
            Armed.Clear();
            Shown.Clear();
        }

        /// <summary>
        /// Remove one trap itself, by reference. Returns `false` when nothing
        /// was removed.
        /// </summary>
        public static bool Remove(PlacedTrap trap)
        {
            // The keys are copied first because entries are removed while iterating. Watchers
            // shown this trap then forget it.
            foreach (Character held in new List<Character>(Shown.Keys))
            {
                if (Shown[held] == trap) Shown.Remove(held);
            }
            return Armed.Remove(trap);
        }

        /// <summary>
        /// Adds exactly one trap at the setter's own current coordinate, first
        /// removing any trap already set in the same room, so at most one trap
        /// is ever down in any one room at a time.
        /// </summary>
        public static PlacedTrap Set(Character setter, TrapType type)
        {
            if (setter == null) return null;
            int roomVnum = Areas.WorldRooms.TryRoomAt(setter.X, setter.Y, out int found) ? found : 0;

            // A trap set where no room was found has RoomVnum 0. It never replaces other traps,
            // and no later trap replaces it.
            if (roomVnum != 0)
            {
                // The loop runs backwards so RemoveAt does not shift entries that are still to be
                // checked.
                for (int i = Armed.Count - 1; i >= 0; i--)
                {
                    if (Armed[i].RoomVnum == roomVnum) Armed.RemoveAt(i);
                }
            }

            var placed = new PlacedTrap
            {
                X = setter.X,
                Y = setter.Y,
                Level = setter.Level,
                Kingdom = setter.Kingdom,
                Type = type,
                RoomVnum = roomVnum,
            };
            Armed.Add(placed);
            return placed;
        }

        /// <summary>
        /// The first trap of another kingdom within the trigger radius of a
        /// living, non-staff player; null when there is none.
        /// </summary>
        public static PlacedTrap Triggering(Character walker)
        {
            if (walker == null || walker.IsNpc || walker.IsDead) return null;
            if (WhoList.IsStaff(walker)) return null;

            // Traps are checked in the order they were set, and the first one in range wins. The
            // walker's own kingdom's traps, including their own, never fire.
            foreach (PlacedTrap trap in Armed)
            {
                if (trap.Kingdom == walker.Kingdom) continue;
                float dx = walker.X - trap.X;
                float dy = walker.Y - trap.Y;
                if (dx * dx + dy * dy <= TriggerRadius * TriggerRadius) return trap;
            }
            return null;
        }

        /// <summary>
        /// Staff and players with any skill in detecting traps can see them.
        /// </summary>
        public static bool CanSee(Character who)
        {
            if (who == null || who.IsNpc) return false;
            return WhoList.IsStaff(who) || SkillLookup.Of(who, TrapSkill.DetectSkillName) > 0;
        }

        /// <summary>
        /// Every trap within `radius` of a character who can see traps at all.
        /// </summary>
        public static List<PlacedTrap> VisibleTo(Character who, float radius)
        {
            var visible = new List<PlacedTrap>();
            if (!CanSee(who)) return visible;

            foreach (PlacedTrap trap in Armed)
            {
                float dx = who.X - trap.X;
                float dy = who.Y - trap.Y;
                if (dx * dx + dy * dy <= radius * radius) visible.Add(trap);
            }
            return visible;
        }

        /// <summary>
        /// The trap a staff member has just come within the trigger radius of,
        /// once per trap: the same trap is not reported again while the watcher
        /// stays beside it. Leaving every trap behind forgets what was shown.
        /// </summary>
        public static PlacedTrap Watching(Character walker)
        {
            if (walker == null || walker.IsNpc || walker.IsDead) return null;
            if (!WhoList.IsStaff(walker)) return null;

            // Only the first trap in range is considered. If it was already shown, the result is
            // null even when another trap is also in range.
            foreach (PlacedTrap trap in Armed)
            {
                float dx = walker.X - trap.X;
                float dy = walker.Y - trap.Y;
                if (dx * dx + dy * dy > TriggerRadius * TriggerRadius) continue;

                if (Shown.TryGetValue(walker, out PlacedTrap already) && ReferenceEquals(already, trap)) return null;
                Shown[walker] = trap;
                return trap;
            }

            // Once no trap is in range, the watcher's record is cleared, so coming back to the
            // same trap reports it again.
            Shown.Remove(walker);
            return null;
        }

        private static readonly List<PlacedTrap> Armed = new List<PlacedTrap>();

        /// <summary>
        /// Which trap each staff watcher was last shown, so `Watching` reports
        /// each trap once and `Remove` can forget a removed trap.
        /// </summary>
        private static readonly Dictionary<Character, PlacedTrap> Shown = new Dictionary<Character, PlacedTrap>();
    }
}
