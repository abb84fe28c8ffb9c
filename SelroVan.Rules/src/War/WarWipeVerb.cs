using System;

namespace SelroVan.Rules.War
{
    /// <summary>What a war wipe clears.</summary>
    public enum WarWipeTarget
    {
        /// <summary>Nothing was named.</summary>
        None = 0,

        /// <summary>The kingdoms' ledger.</summary>
        Ledger = 1,

        /// <summary>Every character's war points.</summary>
        Leaderboard = 2,

        /// <summary>Both.</summary>
        All = 3,
    }

    /// <summary>
    /// `warwipe ledger|points|all`: the words, what each clears, and what is said after. The
    /// store is cleared by the server; the live ledger here.
    /// </summary>
    public static class WarWipeVerb
    {
        /// <summary>Said for a word that names nothing to wipe.</summary>
        public const string Usage = "Wipe what? warwipe ledger | points | all";

        /// <summary>The target a word names; None for a word that names nothing.</summary>
        public static WarWipeTarget Parse(string argument)
        {
            string word = (argument ?? "").Trim();
            if (Is(word, "ledger") || Is(word, "warscore")) return WarWipeTarget.Ledger;
            if (Is(word, "points") || Is(word, "leaderboard") || Is(word, "topplayers")) return WarWipeTarget.Leaderboard;
            if (Is(word, "all") || Is(word, "both")) return WarWipeTarget.All;
            return WarWipeTarget.None;
        }

        /// <summary>Whether the kingdoms' ledger is cleared.</summary>
        public static bool ClearsLedger(WarWipeTarget target)
            => target == WarWipeTarget.Ledger || target == WarWipeTarget.All;

        /// <summary>Whether every character's war points are cleared.</summary>
        public static bool ClearsLeaderboard(WarWipeTarget target)
            => target == WarWipeTarget.Leaderboard || target == WarWipeTarget.All;

        /// <summary>Clears the live ledger when the target includes it.</summary>
        public static void ClearLive(WarWipeTarget target)
        {
            if (ClearsLedger(target)) Warscore.Clear();
        }

        /// <summary>What is said for a target: the usage for None, else what was wiped.</summary>
        public static string Describe(WarWipeTarget target)
        {
            switch (target)
            {
                case WarWipeTarget.Ledger: return "The war ledger is wiped clean.";
                case WarWipeTarget.Leaderboard: return "Every character's war points are back to nothing.";
                case WarWipeTarget.All: return "The war ledger and every character's war points are wiped clean.";
                default: return Usage;
            }
        }

        private static bool Is(string word, string name)
            => string.Equals(word, name, StringComparison.OrdinalIgnoreCase);
    }
}
