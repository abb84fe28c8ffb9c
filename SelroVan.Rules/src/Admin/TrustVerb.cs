using System.Collections.Generic;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// The staff trust command: `trust &lt;char&gt; &lt;level&gt;` sets a
    /// character's trust. Level 0 resets it; no one can grant above their
    /// own trust.
    /// </summary>
    public static class TrustVerb
    {
        public const string Syntax = "Syntax: trust <char> <level>.";

        /// <summary>The refusal when no character matches the name.</summary>
        public const string NotHere = "That player is not here.";

        public const string BeyondYours = "Limited to your trust.";

        public static string BadLevel
            => "Level must be 0 (reset) or 1 to 75.";

        /// <summary>The reply: trusted to a level, or the trust removed.</summary>
        public static string Granted(string name, int level)
            => level == 0
                ? $"{name} is no longer trusted above their level."
                : $"{name} is now trusted to {level}.";

        /// <summary>Looks the target up, checks the level against the bounds and
        /// the actor's own trust, then writes it.</summary>
        public static List<string> Trust(Character actor, string argument,
            IEnumerable<Character> everyone)
        {
            var result = new List<string>();
            if (actor == null)
                return result;

            string rest = (argument ?? "").Trim();
            string whoText = FirstWord(ref rest);
            string levelText = FirstWord(ref rest);
            if (whoText.Length == 0 || levelText.Length == 0
                || !int.TryParse(levelText, out int number))
            {
                result.Add(Syntax);
                return result;
            }

            var victim = WorldLocator.Find(whoText, everyone);
            if (victim == null)
            {
                result.Add(NotHere);
                return result;
            }

            if (number < 0 || number > Character.MaxLevel)
            {
                result.Add(BadLevel);
                return result;
            }
            if (number > Trusted(actor))
            {
                result.Add(BeyondYours);
                return result;
            }

            victim.Trust = number;
            result.Add(Granted(victim.Name, number));
            return result;
        }

        /// <summary>The actor's effective trust.</summary>
        public static int Trusted(Character c) => Interpreter.TrustOf(c);

        private static string FirstWord(ref string rest)
        {
            rest = (rest ?? "").TrimStart();
            if (rest.Length == 0)
                return "";
            int cut = rest.IndexOf(' ');
            if (cut < 0)
            {
                string whole = rest;
                rest = "";
                return whole;
            }
            string first = rest.Substring(0, cut);
            rest = rest.Substring(cut + 1);
            return first;
        }
    }
}
