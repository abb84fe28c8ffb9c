using SelroVan.Rules.Areas;
using SelroVan.Rules.Groups;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// Who may fight whom. Kingdoms are at war with each other; staff and anyone standing in a
    /// safe room are out of reach; a charmed follower will not turn on its master; and a blast
    /// spares the caster's own side.
    /// </summary>
    public static class Hostility
    {
        /// <summary>
        /// Players of two different kingdoms. Monsters, and anyone of no kingdom, are nobody's
        /// enemy.
        /// </summary>
        public static bool AreEnemies(Character a, Character b)
        {
            if (a == null || b == null || ReferenceEquals(a, b)) return false;
            if (a.IsNpc || b.IsNpc) return false;
            if (a.Kingdom == Kingdom.None || b.Kingdom == Kingdom.None) return false;
            return a.Kingdom != b.Kingdom;
        }

        /// <summary>
        /// Whether <paramref name="attacker"/> may start or carry on a fight with
        /// <paramref name="victim"/>.
        /// </summary>
        public static bool CanAttack(Character attacker, Character victim)
        {
            if (attacker == null || victim == null || ReferenceEquals(attacker, victim)) return false;
            if (!victim.IsAlive || victim.IsDead) return false;

            // Staff are beyond reach, whoever swings.
            if (WhoList.IsStaff(victim)) return false;

            // A charmed follower does not raise a hand against its master.
            if (ReferenceEquals(attacker.Master, victim) && Charming.IsCharmed(attacker)) return false;

            if (InSafeRoom(victim) || InSafeRoom(attacker)) return false;

            return true;
        }

        /// <summary>
        /// Whether a harmful spell of <paramref name="caster"/>'s may touch
        /// <paramref name="victim"/>: as <see cref="CanAttack"/>, and never the caster's own group
        /// or followers, nor (for a monster casting) another monster that is not fighting it.
        /// </summary>
        public static bool CanSpell(Character caster, Character victim)
        {
            if (caster == null || victim == null || ReferenceEquals(caster, victim)) return false;
            if (Grouping.IsSameGroup(caster, victim)) return false;
            if (ReferenceEquals(victim.Master, caster) || ReferenceEquals(caster.Master, victim)) return false;

            // A monster's blast spares other monsters unless they are at it, or someone's pet.
            if (caster.IsNpc && victim.IsNpc
                && !ReferenceEquals(victim.Fighting, caster) && victim.Master == null)
            {
                return false;
            }

            return CanAttack(caster, victim);
        }

        private static bool InSafeRoom(Character who)
        {
            // A place outside any known room is not safe.
            return WorldRooms.TryRoomAt(who.X, who.Y, out int vnum)
                && WorldRooms.TryDescribe(vnum, out RoomData room)
                && room != null
                && (room.RoomFlags & (long)RoomFlags.Safe) != 0L;
        }
    }
}
