/*
 * Turns a mudprog flag word into the single bit it stands for, within one of four tables chosen by
 * MobProgFlagTable. Each table maps a lowercase word to a letter code. Lookup normalises the word,
 * picks the table through TableFor and converts the letter with Bit. Blank or unknown words give
 * 0, and WordsIn hands back the words a table accepts.
 */
using System.Collections.Generic;

namespace SelroVan.Rules.Npc
{
    /// <summary>
    /// The flag words a mudprog names, in the form they are actually written in.
    /// </summary>
    public static class MobProgFlagWords
    {
        /// <summary>
        /// Keys are lowercase, so the lowercasing in Lookup makes matching case-insensitive.
        /// Letters A to Z give bits 0 to 25 and aa to ee give bits 26 to 30, so "hunt" yields 1L
        /// &lt;&lt; 30.
        /// </summary>
        private static readonly Dictionary<string, string> ActWords = new Dictionary<string, string>
        {
            { "npc", "A" }, { "sentinel", "B" }, { "scavenger", "C" },
            { "aggressive", "F" }, { "mount", "E" }, { "noflee", "D" },
            { "stay_area", "G" }, { "wimpy", "H" }, { "pet", "I" },
            { "train", "J" }, { "practice", "K" },
            { "prac_war_bar", "L" }, { "prac_kni_ran", "M" },
            { "prac_mag_ill_wrl", "N" }, { "undead", "O" },
            { "prac_cle_dru", "P" }, { "cleric", "Q" }, { "mage", "R" },
            { "thief", "S" }, { "warrior", "T" }, { "noalign", "U" },
            { "nopurge", "V" }, { "outdoors", "W" }, { "prac_nec", "X" },
            { "indoors", "Y" }, { "prac_ass_bar", "Z" }, { "healer", "aa" },
            { "gain", "bb" }, { "update_always", "cc" }, { "changer", "dd" },
            { "hunt", "ee" }
        };

        /// <summary>
        /// A letter absent from a table, such as L here, has no word, so Lookup can never return
        /// that bit for this table.
        /// </summary>
        private static readonly Dictionary<string, string> AffectWords = new Dictionary<string, string>
        {
            { "blind", "A" }, { "invisible", "B" }, { "detect_evil", "C" },
            { "detect_invis", "D" }, { "detect_magic", "E" }, { "detect_hidden", "F" },
            { "detect_good", "G" }, { "sanctuary", "H" }, { "faerie_fire", "I" },
            { "infrared", "J" }, { "curse", "K" }, { "poison", "M" },
            { "protect_evil", "N" }, { "protect_good", "O" }, { "sneak", "P" },
            { "hide", "Q" }, { "sleep", "R" }, { "charm", "S" }, { "flying", "T" },
            { "pass_door", "U" }, { "haste", "V" }, { "calm", "W" }, { "plague", "X" },
            { "weaken", "Y" }, { "dark_vision", "Z" }, { "berserk", "aa" },
            { "swim", "bb" }, { "regeneration", "cc" }, { "slow", "dd" }
        };

        private static readonly Dictionary<string, string> OffenceWords = new Dictionary<string, string>
        {
            { "area_attack", "A" }, { "backstab", "B" }, { "bash", "C" },
            { "berserk", "D" }, { "disarm", "E" }, { "dodge", "F" }, { "fade", "G" },
            { "fast", "H" }, { "kick", "I" }, { "dirt_kick", "J" }, { "parry", "K" },
            { "rescue", "L" }, { "tail", "M" }, { "trip", "N" }, { "crush", "O" },
            { "assist_all", "P" }, { "assist_align", "Q" }, { "assist_race", "R" },
            { "assist_players", "S" }, { "assist_guard", "T" }, { "assist_vnum", "U" }
        };

        /// <summary>
        /// U, V and W have no word here, so "wood" jumps from the T bit straight to X, which is bit
        /// 23.
        /// </summary>
        private static readonly Dictionary<string, string> ImmunityWords = new Dictionary<string, string>
        {
            { "summon", "A" }, { "charm", "B" }, { "magic", "C" }, { "weapon", "D" },
            { "bash", "E" }, { "pierce", "F" }, { "slash", "G" }, { "fire", "H" },
            { "cold", "I" }, { "lightning", "J" }, { "acid", "K" }, { "poison", "L" },
            { "negative", "M" }, { "holy", "N" }, { "energy", "O" }, { "mental", "P" },
            { "disease", "Q" }, { "drowning", "R" }, { "light", "S" }, { "sound", "T" },
            { "wood", "X" }, { "silver", "Y" }, { "iron", "Z" }
        };

        /// <summary>The bit a word stands for, or 0 for a word this table does not know.</summary>
        public static long Lookup(MobProgFlagTable table, string word)
        {
            // Null, empty and all-space words return 0 before any table is touched, the same
            // result an unknown word gets.
            if (string.IsNullOrWhiteSpace(word))
            {
                return 0;
            }

            Dictionary<string, string> map = TableFor(table);
            string letter;

            // Trimming and lowercasing first means "  Sentinel " finds "sentinel", letter B, and
            // returns 1L << 1, which is 2.
            return map.TryGetValue(word.Trim().ToLowerInvariant(), out letter)
                ? Bit(letter)
                : 0;
        }

        public static IEnumerable<string> WordsIn(MobProgFlagTable table)
        {
            // Returns the dictionary's live key collection rather than a copy, in whatever order
            // the dictionary enumerates.
            return TableFor(table).Keys;
        }

        /// <summary>
        /// Only the first character is read. A single capital counts from 'A', so K gives bit 10,
        /// while a two-character code counts from 'a' plus 26, so bb gives bit 27.
        /// </summary>
        private static long Bit(string letter)
        {
            // Doubled lowercase letters continue the bits after Z.
            return letter.Length == 2
                ? 1L << (26 + (letter[0] - 'a'))
                : 1L << (letter[0] - 'A');
        }

        private static Dictionary<string, string> TableFor(MobProgFlagTable table)
        {
            // Any value other than Act, Affect or Offence, including one outside the enum's named
            // members, falls through to the immunity table.
            switch (table)
            {
                case MobProgFlagTable.Act: return ActWords;
                case MobProgFlagTable.Affect: return AffectWords;
                case MobProgFlagTable.Offence: return OffenceWords;
                default: return ImmunityWords;
            }
        }
    }
}
