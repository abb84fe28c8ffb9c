using System.Text;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Social
{
    /// <summary>
    /// The emote verb: its refusals, the line observers read, and the
    /// floating text over the emoter's head.
    /// </summary>
    public static class EmoteVerb
    {
        /// <summary>The emote command.</summary>
        public const string EmoteCommand = "emote";

        /// <summary>The private emote command.</summary>
        public const string PmoteCommand = "pmote";

        /// <summary>The short alias for emote.</summary>
        public const string EmoteAlias = ",";

        /// <summary>
        /// Refusal lines; Colour is the colour code put in front of the floating text.
        /// </summary>
        public const string CannotShow = "You can't show your emotions.";
        public const string ChannelsRevoked = "Your channel priviliges have been revoked.";
        public const string EmoteWhat = "Emote what?";
        public const string Colour = "{m";

        /// <summary>The refusal line, or null when the emote may go through.</summary>
        public static string? Refusal(Character? actor, string? argument, bool isPmote = false)
        {
            // A missing actor gets the plain "Emote what?" reply.
            if (actor is null) return EmoteWhat;
            // NoEmote is ignored for NPCs.
            if (!actor.IsNpc && (actor.Comm & CommFlags.NoEmote) != 0) return CannotShow;

            // A player is refused on NoChannels; an NPC only for a pmote.
            if ((isPmote || !actor.IsNpc)
                && (actor.Comm & CommFlags.NoChannels) != 0) return ChannelsRevoked;

            // Blank text is refused only after the flag checks, so a flagged player sees the flag
            // reason first.
            return string.IsNullOrWhiteSpace(argument) ? EmoteWhat : null;
        }

        /// <summary>
        /// What an observer is shown: the actor's name followed by her text.
        /// </summary>
        public static string Line(Character? actor, Character? observer, string? argument)
            => Act.Render("$n $T", actor, null, observer, null, argument, null, null);

        /// <summary>
        /// What one observer reads: her own name in the actor's text becomes
        /// "you".  The actor herself, or no observer, reads the text as is.
        /// </summary>
        /// <param name="argument">The actor's own text.</param>
        public static string PersonalLine(Character? actor, Character? observer, string? argument)
        {
            // The actor, or no observer, gets the text unchanged.
            string text = observer is null || ReferenceEquals(observer, actor)
                ? argument : YouFor(argument, observer.Name);

            return Act.Render("$n $T", actor, null, observer, null, text, null, null);
        }

        /// <summary>
        /// Case-blind replacement of the name with "you".  After a whole
        /// match an apostrophe becomes "r" (so a possessive reads "your's"
        /// minus its s), and a following "s" is dropped.
        /// </summary>
        public static string YouFor(string? text, string? name)
        {
            // Null or empty text is returned as given, and so is text with no name to replace.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(name)) return text!;

            var sb = new StringBuilder(text.Length + 8);
            int matched = 0, start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Right after a whole match: an apostrophe makes "your",
                // a plain s is dropped.
                if (matched == name.Length)
                {
                    // Matched stays full, so more apostrophes go on turning into "r"; one s after
                    // a whole match is dropped.
                    if (c == '\'') { sb.Append('r'); continue; }
                    if (c == 's') { matched = 0; continue; }
                    matched = 0;
                }

                // Matching is case-blind; the replacement is always lowercase "you".
                if (char.ToLowerInvariant(c) == char.ToLowerInvariant(name[matched]))
                {
                    if (matched == 0) start = i;
                    matched++;
                    if (matched == name.Length) sb.Append("you");
                }
                else
                {
                    // A partial match that fails is written back from the original text, keeping
                    // its case.
                    if (matched > 0) sb.Append(text, start, matched);
                    matched = 0;

                    // A broken match may start the next one here.
                    if (char.ToLowerInvariant(c) == char.ToLowerInvariant(name[0]))
                    {
                        start = i;
                        matched = 1;
                        // Only a one-letter name completes here.
                        if (matched == name.Length) sb.Append("you");
                        continue;
                    }
                    sb.Append(c);
                }
            }
            // A partial match left at the end of the text is written back unchanged.
            if (matched > 0 && matched < name.Length) sb.Append(text, start, matched);

            return sb.ToString();
        }

        /// <summary>The floating text an emote puts over the emoter's head.</summary>
        /// <remarks>
        /// Coloured, with the colour reset at the end; empty for a blank line.
        /// </remarks>
        public static string Floating(string? line)
            => string.IsNullOrWhiteSpace(line) ? "" : Colour + line + "{x";
    }
}
