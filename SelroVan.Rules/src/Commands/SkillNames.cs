using System;
using System.Collections.Generic;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// Resolving a typed skill or spell name to the one the tables hold.
    ///
    /// Skill and spell names are player-typed and may be abbreviated — exact
    /// match wins, otherwise the first table entry the typed text is the
    /// beginning of. What is returned is the table's own spelling.
    /// </summary>
    public static class SkillNames
    {
        public static string Resolve(string typed)
        {
            string wanted = (typed ?? "").Trim();
            if (wanted.Length == 0) return null;

            // An exact match anywhere in the table is checked first, so it beats an earlier entry
            // that only starts with the typed text.
            foreach (SpellInfo spell in SpellTable.All)
                if (string.Equals(spell.name, wanted, StringComparison.OrdinalIgnoreCase))
                    return spell.name;

            // Otherwise the earliest prefix match in table order wins.
            foreach (SpellInfo spell in SpellTable.All)
                if (spell.name != null && spell.name.StartsWith(wanted, StringComparison.OrdinalIgnoreCase))
                    return spell.name;

            return null;
        }

        /// <summary>Every skill and spell name, in table order — for the help.</summary>
        public static IEnumerable<string> All()
        {
            foreach (SpellInfo spell in SpellTable.All)
                if (!string.IsNullOrEmpty(spell.name))
                    yield return spell.name;
        }
    }
}
