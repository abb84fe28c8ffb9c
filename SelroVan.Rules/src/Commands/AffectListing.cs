using System;
using System.Collections.Generic;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// The `affects' command -- what is doing something to the character, and for how much longer.
    /// First the affects her race gave her, each with a permanent duration, in the order the
    /// affect flag table names its bits. Then every spell that is sitting on her, in the order she
    /// was given them, each named with what it does in plain words -- the location, then the
    /// modifier, then the time. Consecutive entries of the same spell share one name.
    /// </summary>
    public static class AffectListing
    {
        /// <summary>Said when the character has no spells on her.</summary>
        public const string Nothing = "You are not affected by any spells.";

        public const string Header = "You are affected by the following spells:";

        /// <summary>'permanently' -- the duration given at the end of a line that never runs out.</summary>
        public const string Permanently = "permanently";

        /// <summary>Blank lead standing where 'Spell: ' and the padded name would stand.</summary>
        private const string Continuation = "                      ";

        /// <summary>Everything the character is affected by, racial first, then the spells, these each in the order they were gained.</summary>
        public static List<string> List(Character character)
        {
            var said = new List<string>();
            if (character == null)
                return said;

            Racial(character, said);
            Spells(character, said);
            return said;
        }

        /// <summary>The permanent affects of the bits the character's race gave her, in the order the affect flag table names them.</summary>
        private static void Racial(Character character, List<string> said)
        {
            // A zero mask is the only early exit; any other mask walks the table in its own order.
            if (character.RaceAffects == 0)
                return;

            foreach (AffFlagInfo affect in AffFlagTable.All)
            {
                if ((character.RaceAffects & affect.flag) == 0)
                    continue;

                said.Add(string.Format("Racial: {0,-15}{1}", affect.name, Permanently));
            }
        }

        /// <summary>The spells, consecutive lines of the same one lumped together.</summary>
        private static void Spells(Character character, List<string> said)
        {
            // With no spells the "Nothing" line still follows any racial lines.
            if (character.Affects.Count == 0)
            {
                said.Add(Nothing);
                return;
            }

            said.Add(Header);

            CharacterAffect previous = null;
            foreach (CharacterAffect affect in character.Affects)
            {
                // Only consecutive spells of one type share a name; the same spell split by
                // another repeats it.
                string lead = previous != null && previous.Type == affect.Type
                    ? Continuation
                    : string.Format("Spell: {0,-15}", NameOf(affect.Type));

                // TrimEnd drops trailing spaces left by padding.
                said.Add((lead + Modifies(affect)).TrimEnd());
                previous = affect;
            }
        }

        /// <summary>What a single spell is doing, in words.</summary>
        private static string Modifies(CharacterAffect affect)
        {
            string location = ApplyLocationTable.Describe(affect.Location);

            string time = affect.IsPermanent
                ? Permanently
                : "for " + Duration(affect.TimeRemaining);

            return string.Format(": modifies {0} by {1} {2}", location, affect.Modifier, time);
        }

        /// <summary>
        /// A length of time in words, rounded up to the second: hours and minutes, minutes and
        /// seconds, or seconds alone -- "1 hour 21 minutes" for 4,862 seconds.
        /// </summary>
        public static string Duration(float seconds)
        {
            // Rounds up, so 0.2 seconds reads "1 second"; zero or negative reads "0 seconds".
            int t = seconds <= 0f ? 0 : (int)Math.Ceiling(seconds);
            int h = t / 3600;
            // Seconds are dropped once hours are shown: 4,862 seconds give 1 hour 21 minutes and
            // the 2 seconds vanish.
            int m = t % 3600 / 60;
            int s = t % 60;

            if (h > 0)
                return Join(Plural(h, "hour"), m > 0 ? Plural(m, "minute") : null);
            if (m > 0)
                return Join(Plural(m, "minute"), s > 0 ? Plural(s, "second") : null);
            return Plural(s, "second");
        }

        private static string Join(string first, string second)
        {
            return second == null ? first : first + " " + second;
        }

        private static string Plural(int count, string noun)
        {
            return count == 1 ? "1 " + noun : count + " " + noun + "s";
        }

        /// <summary>
        /// The name the game gives a spell -- looked up in the spell table.
        /// </summary>
        public static string NameOf(int type)
        {
            // Out-of-range spell types give a placeholder rather than an index error.
            if (type < 0 || type >= SpellTable.All.Length)
                return "(unknown)";

            return SpellTable.All[type].name;
        }
    }
}
