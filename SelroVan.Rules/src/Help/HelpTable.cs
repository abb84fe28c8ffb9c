using System.Collections.Generic;

namespace SelroVan.Rules.Help
{
    /// <summary>
    /// The loaded help table: a process-wide list of the entries the help reader
    /// registers, read by the help command.
    /// </summary>
    public static class HelpTable
    {
        /// <summary>
        /// The live list, not a copy: loading or clearing while it is enumerated throws.
        /// </summary>
        public static IReadOnlyList<HelpEntry> All
        {
            get
            {
                return entries;
            }
        }

        public static int Count
        {
            get
            {
                return entries.Count;
            }
        }

        /// <summary>Appends the entry to the end of the table; null is ignored.</summary>
        public static void Register(HelpEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            // No check for duplicates: the same keyword can sit in the table twice, and help shows
            // both.
            entries.Add(entry);
        }

        /// <summary>Empties the table.</summary>
        public static void Clear()
        {
            entries.Clear();
        }

        private static readonly List<HelpEntry> entries = new List<HelpEntry>();
    }
}
