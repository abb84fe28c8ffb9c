using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Social
{
    /// <summary>
    /// The player's own ignore list, and the check the channels ask before
    /// a line reaches her.
    /// </summary>
    public static class Ignoring
    {
        // The most names one list holds.
        public const int Limit = 20;

        /// <summary>
        /// Refusals checked in Toggle before a name is added.
        /// </summary>
        public const string Nobody = "You are not ignoring anyone.";
        public const string NoSuchPlayer = "There is no player by that name here.";

        public const string OnlyPlayers = "You can only ignore players.";

        public const string NotStaff = "You cannot ignore the staff.";

        public const string NotYourself = "You cannot ignore yourself.";

        /// <summary>
        /// The wording says twenty, so it must change along with Limit.
        /// </summary>
        public const string TooMany = "You can ignore at most twenty people.  `ignore <name>` again to stop ignoring someone.";

        /// <summary>
        /// Whether listener's list names the speaker.  Never when either is
        /// an NPC, when they are the same character, or when the speaker is
        /// staff.
        /// </summary>
        public static bool Ignores(Character? listener, Character? speaker)
        {
            // Missing characters never count as ignored, so Hears returns true for them.
            if (listener is null || speaker is null) return false;

            if (listener.IsNpc || speaker.IsNpc) return false;

            if (ReferenceEquals(listener, speaker)) return false;

            // Staff are always heard.
            if (WhoList.IsStaff(speaker)) return false;

            return Ignores(listener, speaker.Name);
        }

        /// <summary>
        /// Whether speakerName is on listener's list, case-blind.
        /// </summary>
        public static bool Ignores(Character? listener, string? speakerName)
        {
            // The name comparison is case-blind, matching Toggle and Parsed.
            if (listener?.Ignored == null || string.IsNullOrEmpty(speakerName)) return false;

            foreach (var mutedName in listener.Ignored)
                if (string.Equals(mutedName, speakerName, StringComparison.OrdinalIgnoreCase))
                    return true;

            return false;
        }

        /// <summary>
        /// Whether the listener hears the speaker — the inverse of Ignores.
        /// </summary>
        public static bool Hears(Character? listener, Character? speaker)
            => !Ignores(listener, speaker);

        // ───────────────────────────────────────── the command

        /// <summary>
        /// The ignore command.  With no name it lists; a listed name is
        /// removed; otherwise the target, which the caller resolved from the
        /// name, is added.
        /// </summary>
        public static string Toggle(Character? actor, string? name, Character? target)
        {
            if (actor == null || actor.IsNpc) return "You cannot do that.";

            // The list is created on first use, so Listing and the loops below never see null.
            actor.Ignored ??= new List<string>();
            name = (name ?? "").Trim();

            if (name.Length == 0) return Listing(actor);

            // A listed name is removed and reported as it was stored.
            for (int i = 0; i < actor.Ignored.Count; i++)
            {
                // Removal is checked before any target test, so a name can still be taken off
                // after that player has gone or become staff.
                if (!string.Equals(actor.Ignored[i], name, StringComparison.OrdinalIgnoreCase))
                    continue;
                string stored = actor.Ignored[i];
                actor.Ignored.RemoveAt(i);
                return "You no longer ignore " + stored + ".";
            }

            // From here the name is an addition and must be a player.
            if (target == null) return NoSuchPlayer;
            if (target.IsNpc) return OnlyPlayers;
            if (ReferenceEquals(target, actor)) return NotYourself;
            if (WhoList.IsStaff(target)) return NotStaff;

            // Removal is allowed at the limit; only additions are refused.
            if (actor.Ignored.Count >= Limit) return TooMany;

            // The target's own name is stored, not the typed text, so the stored spelling is the
            // real one.
            actor.Ignored.Add(target.Name);
            return "You now ignore " + target.Name + ".  Their tells, says, channels"
                 + " and emotes will not reach you.  `ignore " + target.Name + "` again to stop.";
        }

        /// <summary>
        /// The list as one line, or the line for an empty list.
        /// </summary>
        public static string Listing(Character? actor)
            => actor?.Ignored == null || actor.Ignored.Count == 0
                ? Nobody
                : "You are ignoring: " + string.Join(", ", actor.Ignored) + ".";

        // ─────────────────────────────── storage

        /// <summary>
        /// The stored form: one trimmed name per line, blank names dropped.
        /// Empty for an empty list.
        /// </summary>
        public static string Stored(IReadOnlyList<string>? ignored)
        {
            if (ignored == null || ignored.Count == 0) return "";

            // Duplicates are kept here; Parsed removes them when the list is read back.
            var kept = new List<string>(ignored.Count);
            foreach (var name in ignored)
                if (!string.IsNullOrWhiteSpace(name)) kept.Add(name.Trim());
            // Newline is the separator, so a name holding a newline would split into two on
            // reading.
            return string.Join("\n", kept);
        }

        /// <summary>
        /// Read a stored list back, dropping blank lines, case-blind
        /// duplicates and names past the limit.
        /// </summary>
        public static List<string> Parsed(string? stored)
        {
            var list = new List<string>();
            if (string.IsNullOrEmpty(stored)) return list;

            foreach (var raw in stored.Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0) continue;

                bool duplicate = false;
                foreach (var have in list)
                    if (string.Equals(have, line, StringComparison.OrdinalIgnoreCase))
                    { duplicate = true; break; }
                if (duplicate) continue;

                // Past the limit, later lines are dropped and the earliest names are kept.
                if (list.Count < Limit) list.Add(line);
            }
            return list;
        }
    }
}
