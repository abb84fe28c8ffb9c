using System.Collections.Generic;

namespace SelroVan.Rules.War
{
    /// <summary>
    /// The live war ledger: one <see cref="WarTally"/> for each kingdom that fights, held for the
    /// whole server and saved by it.
    /// </summary>
    public static class Warscore
    {
        /// <summary>A victim of this level or above is a legend.</summary>
        public const int LegendLevel = 50;

        private static readonly Dictionary<Kingdom, WarTally> tallies = new Dictionary<Kingdom, WarTally>();

        /// <summary>Whether the ledger keeps a line for this kingdom: the ones that fight.</summary>
        public static bool Indexable(Kingdom kingdom)
        {
            return kingdom == Kingdom.Tier || kingdom == Kingdom.Kael || kingdom == Kingdom.Undermountain;
        }

        /// <summary>
        /// A kingdom's line; an empty one for a kingdom with no line yet, or one the ledger does
        /// not keep.
        /// </summary>
        public static WarTally Of(Kingdom kingdom)
        {
            if (!Indexable(kingdom)) return new WarTally();
            if (!tallies.TryGetValue(kingdom, out WarTally tally))
            {
                tally = new WarTally();
                tallies[kingdom] = tally;
            }
            return tally;
        }

        /// <summary>Replaces a kingdom's line with a stored one.</summary>
        public static void Restore(Kingdom kingdom, WarTally tally)
        {
            if (!Indexable(kingdom) || tally == null) return;
            tallies[kingdom] = tally;
        }

        /// <summary>Empties the whole ledger.</summary>
        public static void Clear()
        {
            tallies.Clear();
        }

        /// <summary>
        /// A kill in the war: the killer's kingdom scores it and the victim's loses one, and a
        /// legend's death counts again on both sides.
        /// </summary>
        public static void RecordKill(Kingdom killer, Kingdom victim, int victimLevel)
        {
            bool legend = victimLevel >= LegendLevel;
            if (Indexable(killer))
            {
                WarTally tally = Of(killer);
                tally.Killed++;
                if (legend) tally.LegendsKilled++;
            }
            if (Indexable(victim))
            {
                WarTally tally = Of(victim);
                tally.Lost++;
                if (legend) tally.LegendsLost++;
            }
        }

        /// <summary>
        /// A kingdom's warscore: what it has won (kills, legend kills and raids) less what it has
        /// lost the same ways. A legend is counted in both columns, so it weighs double, as it
        /// does in war points.
        /// </summary>
        public static int Total(Kingdom kingdom)
        {
            WarTally tally = Of(kingdom);
            return tally.Killed + tally.LegendsKilled + tally.Raids
                 - tally.Lost - tally.LegendsLost - tally.BeenRaided;
        }
    }
}
