using System;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Progression
{
    /// <summary>
    /// A character's attribute ceilings.
    /// <para>
    /// The caps are what a race, a class and the level cap decide between a trainer's
    /// refusal and a trained stat.
    /// </para>
    /// </summary>
    public static class StatCaps
    {
        /// <summary>The most a wielded item may lift a stat above its trained ceiling.</summary>
        public const int EquipmentHeadroom = 4;

        /// <summary>The extra a class's prime attribute gets.</summary>
        public const int PrimeAttributeBonus = 2;

        /// <summary>The extra a bonus race gets.</summary>
        public const int HumanBonus = 1;

        private const int LevelCap = 70;

        private const int StatCeiling = 25;

        /// <summary>
        /// The highest score a character may carry in <paramref name="stat"/> with equipment:
        /// the race's ceiling plus the equipment headroom, plus 2 when <paramref name="stat"/>
        /// is the class's prime attribute and 1 for a bonus race, never more than 25 - and 25
        /// outright when <paramref name="isNpc"/>, past level 70 or for an unknown race.
        /// </summary>
        public static int Effective(string raceName, string className, Stat stat, bool isNpc,
            int level)
        {
            // NPCs and characters past the level cap get the flat ceiling, skipping race and
            // class.
            if (isNpc || level > LevelCap)
            {
                return StatCeiling;
            }
            // An unknown race falls back to the flat ceiling rather than failing.
            if (!RaceTable.TryGetPlayerRace(raceName, out PlayerRaceInfo race))
            {
                return StatCeiling;
            }

            // Worked example: race max 18 plus headroom 4, prime +2, bonus race +1 gives 25, which
            // is also the ceiling.
            int cap = race.MaxStat(stat) + EquipmentHeadroom;
            if (ClassTable.TryGet(className, out ClassInfo c) && c.PrimeStat == stat)
            {
                cap += PrimeAttributeBonus;
            }
            if (IsBonusRace(raceName))
            {
                cap += HumanBonus;
            }

            // The final ceiling of 25 applies after all bonuses, so bonuses above it are lost.
            return Math.Min(cap, StatCeiling);
        }

        /// <summary>
        /// The ceiling the trainers hand out: without <see cref="EquipmentHeadroom"/>, the
        /// race's ceiling plus the prime attribute's extra (one more for a bonus race), never
        /// more than 25 - and 25 outright when <paramref name="isNpc"/>, past level 70 or for
        /// an unknown race.
        /// </summary>
        public static int Trainable(string raceName, string className, Stat stat, bool isNpc,
            int level)
        {
            if (isNpc || level > LevelCap)
            {
                return StatCeiling;
            }
            if (!RaceTable.TryGetPlayerRace(raceName, out PlayerRaceInfo race))
            {
                return StatCeiling;
            }

            // Unlike Effective, the bonus race extra only applies to the prime attribute here.
            int cap = race.MaxStat(stat);
            if (ClassTable.TryGet(className, out ClassInfo c) && c.PrimeStat == stat)
            {
                cap += IsBonusRace(raceName) ? PrimeAttributeBonus + HumanBonus
                                             : PrimeAttributeBonus;
            }

            return Math.Min(cap, StatCeiling);
        }

        private static bool IsBonusRace(string raceName)
        {
            foreach (string bonus in BonusRaces)
            {
                // Race names match without regard to case.
                if (string.Equals(raceName, bonus, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public static readonly string[] BonusRaces =
            { "human", "tieran human", "kaelan human" };
    }
}
