using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// The command log (Wrath's interpret): every line a watched character types is
    /// written as
    ///     Log {name}: {line}
    /// Policy decides per command: Always logs the line whether or not the character is
    /// watched, Never logs it without its text (as for passwords).
    /// </summary>
    public enum CommandLogPolicy
    {
        Normal,

        /// <summary>logged even when the character is not watched</summary>
        Always,

        /// <summary>logged without the typed text</summary>
        Never
    }

    public static class CommandLog
    {
        public const string Format = "Log {0}: {1}";

        /// <summary>
        /// When set, every character's commands are logged.
        /// </summary>
        public static bool All;

        /// <summary>A player carrying the log flag</summary>
        public static bool IsWatched(Character who)
        {
            // NPCs are never watched by the flag, but the All switch below still logs them.
            return who != null && !who.IsNpc && (who.PlayerFlags & PlrFlags.Log) != 0;
        }

        /// <summary>Whether this character's commands are logged: the flag or the global switch.</summary>
        public static bool Watching(Character who)
        {
            return IsWatched(who) || All;
        }

        /// <summary>Sets or clears the log flag; returns the state now in force.</summary>
        public static bool Watch(Character who, bool on)
        {
            if (who == null)
            {
                return false;
            }

            if (on)
            {
                who.PlayerFlags |= PlrFlags.Log;
            }
            else
            {
                who.PlayerFlags &= ~PlrFlags.Log;
            }

            // Returns what was asked for; a null character always reports false.
            return on;
        }

        /// <summary>
        /// The log line this character's input owes, or null when nothing belongs in
        /// the log: the character must be watched, the global switch on, or the policy
        /// Always; under Never the typed text is left out.
        /// </summary>
        public static string LineFor(Character who, CommandLogPolicy policy, string typed)
        {
            if (who == null)
            {
                return null;
            }

            // Never keeps the log line but blanks the text, so the log shows who typed without
            // what.
            string words = policy == CommandLogPolicy.Never ? "" : typed ?? "";

            // Always logs any character, watched or not, NPCs included.
            if (!(IsWatched(who) || All || policy == CommandLogPolicy.Always))
            {
                return null;
            }

            return string.Format(Format, who.Name, words);
        }

        public static void Clear()
        {
            // Clears only the global switch; flags set on characters stay.
            All = false;
        }
    }
}
