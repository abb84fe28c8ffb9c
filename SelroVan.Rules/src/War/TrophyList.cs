using System;
using System.Collections.Generic;

namespace SelroVan.Rules.War
{
    /// <summary>One victim on a trophy list and how many times they have been killed.</summary>
    public sealed class TrophyEntry
    {
        /// <summary>The victim's name as it was first recorded.</summary>
        public string Name;

        /// <summary>How many kills of this victim.</summary>
        public int Kills;
    }

    /// <summary>
    /// A character's trophy: every victim killed in war, in the order first killed, with a count
    /// each. Names compare without case, so "Bob" and "bob" are one victim.
    /// </summary>
    public sealed class TrophyList
    {
        private readonly List<TrophyEntry> entries = new List<TrophyEntry>();

        /// <summary>The victims, in the order first killed.</summary>
        public IReadOnlyList<TrophyEntry> Entries => entries;

        /// <summary>How many different victims.</summary>
        public int Count => entries.Count;

        /// <summary>
        /// Counts one more kill of <paramref name="victim"/> and returns that victim's count now;
        /// 0 for a nameless victim, which is not recorded.
        /// </summary>
        public int Record(string victim)
        {
            if (string.IsNullOrWhiteSpace(victim)) return 0;

            TrophyEntry entry = Find(victim);
            if (entry == null)
            {
                entry = new TrophyEntry { Name = victim, Kills = 0 };
                entries.Add(entry);
            }
            entry.Kills++;
            return entry.Kills;
        }

        /// <summary>
        /// Puts back a stored entry. A victim already present has the kills added; a nameless or
        /// killless row is dropped.
        /// </summary>
        public void Restore(string victim, int kills)
        {
            if (string.IsNullOrWhiteSpace(victim) || kills <= 0) return;

            TrophyEntry entry = Find(victim);
            if (entry == null) entries.Add(new TrophyEntry { Name = victim, Kills = kills });
            else entry.Kills += kills;
        }

        /// <summary>Forgets every victim.</summary>
        public void Clear()
        {
            entries.Clear();
        }

        private TrophyEntry Find(string victim)
        {
            foreach (TrophyEntry entry in entries)
            {
                if (string.Equals(entry.Name, victim, StringComparison.OrdinalIgnoreCase)) return entry;
            }
            return null;
        }
    }
}
