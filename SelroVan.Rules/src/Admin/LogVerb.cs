using System;
using System.Collections.Generic;
using SelroVan.Rules.Commands;

namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// Turn command logging on or off for one player, or for everybody.
    /// </summary>
    public static class LogVerb
    {
        public const string LogWhom = "Log whom?";
        public const string AllOn = "Log ALL on.";
        public const string AllOff = "Log ALL off.";
        public const string NotHere = "They aren't here.";
        public const string NotOnNpcs = "Not on NPC's.";
        public const string Set = "LOG set.";
        public const string Removed = "LOG removed.";

        public const string Everybody = "all";

        /// <summary>
        /// Returns what the actor is told. "all" toggles logging for everybody; a name
        /// toggles it for that player.
        /// </summary>
        public static List<string> Log(Character actor, string argument,
            IEnumerable<Character> everyone)
        {
            var told = new List<string>();
            if (actor == null) return told;

            // The first word only.
            string name = (argument ?? "").Trim();
            // Anything after the first space is ignored.
            int space = name.IndexOf(' ');
            if (space >= 0) name = name.Substring(0, space);

            if (name.Length == 0) { told.Add(LogWhom); return told; }

            // Case does not matter, so "ALL" also toggles everybody.
            if (string.Equals(name, Everybody, StringComparison.OrdinalIgnoreCase))
            {
                // A toggle, not a set: sending "all" twice restores the earlier state.
                CommandLog.All = !CommandLog.All;
                told.Add(CommandLog.All ? AllOn : AllOff);
                return told;
            }

            // Everybody is checked before a name, so a player named "all" cannot be chosen by
            // name.
            Character target = WorldLocator.Find(name, everyone);
            if (target == null) { told.Add(NotHere); return told; }
            if (target.IsNpc) { told.Add(NotOnNpcs); return told; }

            // Each call flips that player's state; the reply tells which way it went.
            bool on = !CommandLog.IsWatched(target);
            CommandLog.Watch(target, on);

            told.Add(on ? Set : Removed);
            return told;
        }
    }
}
