/*
 * Answers the strategy command: with no argument it reports the character's current strategy and
 * lists every Strategy value as a lowercase word, and otherwise it sets the first value whose word
 * starts with the argument, ignoring case.
 */
using System;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// strategy [name]: how the character fights. Alone it tells the current strategy and the
    /// choices; with a name (or the start of one) it sets it.
    /// </summary>
    public static class StrategyVerb
    {
        public static string Choose(Character c, string argument)
        {
            if (c == null) return null;
            string wanted = (argument ?? "").Trim();
            if (wanted.Length == 0)
            {
                return "Your combat strategy is " + Word(c.Strategy) + ". Choose from: "
                    + string.Join(", ", Words()) + ".";
            }
            // Enum.GetValues yields values in ascending numeric order, so a prefix that fits
            // several strategies picks the lowest-valued one.
            foreach (Strategy strategy in Enum.GetValues(typeof(Strategy)))
            {
                if (!Word(strategy).StartsWith(wanted, StringComparison.OrdinalIgnoreCase)) continue;
                // This returns at once, so a later strategy matching the same prefix is never
                // reached.
                if (strategy == c.Strategy) return "You already fight that way.";
                c.Strategy = strategy;
                return "Your combat strategy is now " + Word(strategy) + ".";
            }
            return "No such strategy. Choose from: " + string.Join(", ", Words()) + ".";
        }

        private static string Word(Strategy strategy) => strategy.ToString().ToLowerInvariant();

        private static string[] Words()
        {
            Array values = Enum.GetValues(typeof(Strategy));
            var words = new string[values.Length];
            for (int i = 0; i < values.Length; i++) words[i] = Word((Strategy)values.GetValue(i));
            return words;
        }
    }
}
