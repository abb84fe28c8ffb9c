using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// Turns the race a mobile's entry names into the race table's own spelling, so "storm_giant"
    /// and "STORM GIANT" both become "Storm Giant".
    /// </summary>
    public static class AreaRaceNames
    {
        /// <summary>The race with no merge, given to a race the table does not know.</summary>
        public const string Unknown = "unique";

        /// <summary>The table's name for the race; <see cref="Unknown"/> for a blank or unknown one.</summary>
        public static string Resolve(string written)
        {
            if (string.IsNullOrWhiteSpace(written)) return Unknown;

            string name = written.Trim();
            if (RaceTable.TryGet(name, out RaceInfo info)) return info.Name;

            // Area files written for tools that split on spaces join words with '_'.
            if (RaceTable.TryGet(name.Replace('_', ' '), out info)) return info.Name;

            return Unknown;
        }
    }
}
