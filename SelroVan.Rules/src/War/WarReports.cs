/*
 * Builds text tables of the war standings. Ledger reads each kingdom's tally from Warscore in the
 * fixed Columns order to make six labelled rows plus a final total row. ListLedger pads those rows
 * into fixed-width lines under a kingdom header. Rank numbers an already ordered sequence of top
 * players, and ListTopPlayers turns each entry into one sentence.
 */
using System.Collections.Generic;

namespace SelroVan.Rules.War
{
    public static class WarReports
    {
        /// <summary>
        /// This column order is shared by the header and every row. ListLedger reads indexes 0 to 2
        /// of each row, so it depends on this array holding three kingdoms.
        /// </summary>
        public static readonly Kingdom[] Columns =
        {
            Kingdom.Tier, Kingdom.Kael, Kingdom.Undermountain
        };

        public const string EnemiesVanquished = "Enemies Vanquished";
        public const string Casualties = "Casualties";
        public const string LegendsKilled = "Legend and up killed";
        public const string LegendsLost = "Legend and up lost";
        public const string Raids = "Successfull Raids";
        public const string BeenRaided = "Raided by enemies";
        public const string Total = "Warscore";

        public struct WarscoreRow
        {
            public string Label;
            public int[] Values;
        }

        public static List<WarscoreRow> Ledger()
        {
            var rows = new List<WarscoreRow>();
            rows.Add(Row(EnemiesVanquished, t => t.Killed));
            rows.Add(Row(Casualties, t => t.Lost));
            rows.Add(Row(LegendsKilled, t => t.LegendsKilled));
            rows.Add(Row(LegendsLost, t => t.LegendsLost));
            rows.Add(Row(Raids, t => t.Raids));
            rows.Add(Row(BeenRaided, t => t.BeenRaided));

            // The total row comes from Warscore.Total rather than being summed from the rows above
            // it.
            var total = new int[Columns.Length];
            for (int i = 0; i < Columns.Length; i++)
                total[i] = Warscore.Total(Columns[i]);
            rows.Add(new WarscoreRow { Label = Total, Values = total });
            return rows;
        }

        private static WarscoreRow Row(string label, System.Func<WarTally, int> read)
        {
            var values = new int[Columns.Length];
            for (int i = 0; i < Columns.Length; i++)
                values[i] = read(Warscore.Of(Columns[i]));
            return new WarscoreRow { Label = label, Values = values };
        }

        public static List<string> ListLedger()
        {
            var lines = new List<string>();
            // Left-aligns the label in 22 characters and the first two kingdoms in 10 each, while
            // the last column is unpadded.
            lines.Add(string.Format("{0,-22}{1,-10}{2,-10}{3}",
                "", Columns[0], Columns[1], Columns[2]));
            foreach (var row in Ledger())
            {
                lines.Add(string.Format("{0,-22}{1,-10}{2,-10}{3}",
                    row.Label, row.Values[0], row.Values[1], row.Values[2]));
            }
            return lines;
        }

        public static string Line(TopPlayerEntry entry)
        {
            return string.Format("{0,3}. {1} the {2} from {3} ",
                entry.Rank, entry.Name, entry.Race, entry.Kingdom)
                + string.Format("has {0} warpoints.", entry.WarPoints);
        }

        public static List<string> ListTopPlayers(IEnumerable<TopPlayerEntry> entries)
        {
            var lines = new List<string>();
            // A null input gives an empty list, but an empty sequence gives the single placeholder
            // line.
            if (entries == null) return lines;
            foreach (var e in entries) lines.Add(Line(e));
            if (lines.Count == 0) lines.Add("Nobody has scored a warpoint yet.");

            return lines;
        }

        public static List<TopPlayerEntry> Rank(IEnumerable<TopPlayerEntry> sorted)
        {
            var ranked = new List<TopPlayerEntry>();
            if (sorted == null) return ranked;
            int rank = 0;
            // Ranks follow input order with no sorting or tie handling, so three entries get 1, 2
            // and 3 even when their points are equal.
            foreach (var entry in sorted)
            {
                var e = entry;
                e.Rank = ++rank;
                ranked.Add(e);
            }
            return ranked;
        }
    }
}
