using System;
using System.Collections.Generic;
using SelroVan.Rules;

namespace SelroVan.Game
{
    /// <summary>
    /// Which body sprite book a character's looks are drawn from. The key is the folder
    /// name: `"human_m"`, `"human_f"`, `"elf_m"`, `"elf_f"`, and for anything with no drawn
    /// art of its own it falls back to the humanoid body, so a missing sheet is never fatal.
    /// </summary>
    public static class BodySheets
    {
        /// <summary>
        /// The humanoid body every race without its own art draws from until that art exists.
        /// </summary>
        public const string DefaultBody = "human";

        /// <summary>
        /// The living bodies this game has art for.
        /// </summary>
        public static readonly string[] Drawn = { "human_m", "human_f", "elf_f", "elf_m" };

        /// <summary>Creature bodies: drawn, never placed by the living-body rule.</summary>
        public static readonly string[] Creatures = { "bat" };

        /// <summary>
        /// Which body family sits behind each race's name: every elven race draws the elf
        /// body. A name with no row here falls back to the humanoid body.
        /// </summary>
        private static readonly Dictionary<string, string> BodyByRace = new Dictionary<string, string>(
            StringComparer.OrdinalIgnoreCase)
        {
            { "elf", "elf" },
            { "high elf", "elf" },
            { "sun elf", "elf" },
            { "wood elf", "elf" },
            { "drow", "elf" }
        };

        private const string MaleSuffix = "_m";
        private const string FemaleSuffix = "_f";

        /// <summary>The body key for a character; no character draws the human male body.</summary>
        public static string KeyFor(Character character)
        {
            // A null character draws the human male body.
            return character == null ? "human_m" : KeyFor(character.RaceName, character.Sex);
        }

        /// <summary>
        /// A race that is itself a drawn key is the body. Otherwise the race's family is used
        /// with the sex's suffix, then the humanoid body with that suffix, then the human male.
        /// </summary>
        public static string KeyFor(string raceName, Sex sex)
        {
            // A race name that is already a drawn key, such as "elf_f" or a creature key like
            // "bat", is used as is and ignores the sex.
            if (raceName != null && IsDrawn(raceName)) { return raceName; }
            // One skeleton per sex per body family: the female variant for a female, the male otherwise.
            string suffix = sex == Sex.Female ? FemaleSuffix : MaleSuffix;
            // Lookup ignores case, so "High Elf" finds the elf family; a family whose key for this
            // sex is not drawn falls through to the humanoid body.
            if (raceName != null && BodyByRace.TryGetValue(raceName, out string family))
            {
                // For example, "drow" with Sex.Female gives "elf" + "_f" = "elf_f".
                string key = family + suffix;
                if (IsDrawn(key)) { return key; }
            }
            // The humanoid key for this sex; if it is not drawn either, "human_m" is the final
            // answer, so a null or unknown race still yields a key.
            string v = DefaultBody + suffix;
            return IsDrawn(v) ? v : "human_m";
        }

        public static bool IsDrawn(string key)
        {
            // Matching is ordinal and case-sensitive here, unlike the race lookup, so "Human_M" is
            // not a drawn key.
            foreach (string name in Drawn) { if (string.Equals(name, key, StringComparison.Ordinal)) { return true; } }
            foreach (string c in Creatures) { if (string.Equals(c, key, StringComparison.Ordinal)) { return true; } }
            return false;
        }
    }
}
