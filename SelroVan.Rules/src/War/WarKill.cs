/*
 * Applies the war rewards for a death in player-versus-player combat. Resolve walks the characters
 * near the kill and credits each grouped member of the killer who is from a kingdom other than the
 * victim's. When anyone was credited, it also records the kill once in Warscore and on the victim.
 * RecordFinalBlow separately gives a bonus point to the killer alone, and shares no state with
 * Resolve.
 */
using System.Collections.Generic;
using SelroVan.Rules.Groups;

namespace SelroVan.Rules.War
{
    public static class WarKill
    {
        public const int LevelBand = 10;

        public static List<WarAward> Resolve(Character killer, Character victim,
            IEnumerable<Character> nearby)
        {
            var awards = new List<WarAward>();
            // Returns an empty list with no counters changed when either side is missing or either
            // is an NPC.
            if (killer == null || victim == null || killer.IsNpc) return awards;
            if (victim.IsNpc) return awards;

            bool legend = victim.Level >= Warscore.LegendLevel;
            // The killer is credited only if present in nearby, and a null sequence counts as
            // empty.
            foreach (var c in nearby ?? System.Array.Empty<Character>())
            {
                if (c == null || c.IsNpc) continue;
                if (!Grouping.IsSameGroup(c, killer)) continue;
                if (c.Kingdom == victim.Kingdom) continue;
                // Skips anyone more than LevelBand levels above the victim: a level 30 member
                // earns nothing for a level 19 victim but is credited for a level 20 one.
                if (victim.Level < c.Level - LevelBand) continue;

                int points = legend ? 2 : 1;
                c.WarPoints += points;
                c.EnemiesKilled++;
                if (legend) c.LegendsKilled++;

                int trophy = c.Trophy.Record(victim.Name);
                awards.Add(new WarAward
                {
                    Beneficiary = c,
                    WarPoints = points,
                    WasLegend = legend,
                    TrophyCount = trophy
                });
            }

            // Warscore and the victim's death count change once per kill, and only when at least
            // one character was credited.
            if (awards.Count > 0)
            {
                Warscore.RecordKill(killer.Kingdom, victim.Kingdom, victim.Level);
                victim.PlayerKilled++;
            }
            return awards;
        }

        public const string FinalBlowMessage = "FINAL BLOW bonus awarded to you!";
        public const int FinalBlowMinimumLevel = 10;
        public const int FinalBlowWarPoints = 1;

        public static bool RecordFinalBlow(Character killer, Character victim)
        {
            if (killer == null || victim == null) return false;
            if (killer.IsNpc || victim.IsNpc) return false;
            if (killer == victim) return false;
            // The comparison is strict, so a level 10 victim gives no bonus and a level 11 victim
            // does.
            if (victim.Level <= FinalBlowMinimumLevel) return false;
            if (killer.Kingdom == victim.Kingdom) return false;

            killer.FinalBlows++;
            killer.WarPoints += FinalBlowWarPoints;
            return true;
        }
    }
}
