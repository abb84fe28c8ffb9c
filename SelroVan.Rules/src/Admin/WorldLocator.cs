using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// How a candidate's name measured up against what was typed.
    /// </summary>
    public enum LocateMatch
    {
        None,
        /// <summary>The typed text is the start of a keyword of the name.</summary>
        Prefix,
        /// <summary>The keyword IS the typed text.</summary>
        Exact,
    }

    /// <summary>
    /// The character hunt the staff verbs share. Names are matched keyword by
    /// keyword, never as a bare substring; exact matches rank before prefixes
    /// and players before mobiles.
    /// </summary>
    public static class WorldLocator
    {
        /// <summary>Compares the typed text against each space-separated keyword
        /// of the name: an exact keyword wins at once, otherwise a keyword that
        /// starts with the text makes a prefix match.</summary>
        public static LocateMatch Match(string name, string needle)
        {
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(needle))
                return LocateMatch.None;

            needle = needle.Trim();
            var best = LocateMatch.None;
            int position = 0;
            while (position < name.Length)
            {
                while (position < name.Length && name[position] == ' ')
                    position++;
                if (position >= name.Length)
                    break;

                int wordEnd = name.IndexOf(' ', position);
                if (wordEnd < 0)
                    wordEnd = name.Length;
                int wordLength = wordEnd - position;
                if (wordLength >= needle.Length
                    && string.Compare(name, position, needle, 0, needle.Length,
                        StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (wordLength == needle.Length)
                        return LocateMatch.Exact;
                    best = LocateMatch.Prefix;
                }

                position = wordEnd;
            }

            return best;
        }

        /// <summary>Each pass checks every candidate for an exact keyword match
        /// before falling back to prefix for any of them: exact players, prefix
        /// players, exact mobiles, prefix mobiles.</summary>
        public static Character Find(string needle, IEnumerable<Character> world)
        {
            if (string.IsNullOrWhiteSpace(needle) || world == null)
                return null;

            Character exactPlayer = Pass(needle, world, npcs: false, want: LocateMatch.Exact);
            if (exactPlayer != null)
                return exactPlayer;
            Character prefixPlayer = Pass(needle, world, npcs: false, want: LocateMatch.Prefix);
            if (prefixPlayer != null)
                return prefixPlayer;
            Character exactNpc = Pass(needle, world, npcs: true, want: LocateMatch.Exact);
            if (exactNpc != null)
                return exactNpc;
            return Pass(needle, world, npcs: true, want: LocateMatch.Prefix);
        }

        private static Character Pass(string needle, IEnumerable<Character> world, bool npcs,
            LocateMatch want)
        {
            foreach (var candidate in world)
            {
                if (candidate == null || candidate.IsNpc != npcs)
                    continue;
                if (Match(candidate.Name, needle) == want)
                    return candidate;
            }
            return null;
        }
    }
}
