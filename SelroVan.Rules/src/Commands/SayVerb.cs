using System;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// The outcome of a speak: what the speaker and the bystanders are told.
    /// A rejected result carries its own line to the speaker.
    /// </summary>
    public struct SayResult
    {
        public SayOutcome Outcome;
        /// <summary>say, ask, exclaim, state or quote.</summary>
        public string Verb;
        /// <summary>The line given the actor back.</summary>
        public string Actor;
        /// <summary>The line bystanders hear, with {0} for the speaker's name.</summary>
        public string Bystander;
        /// <summary>The words themselves.</summary>
        public string Text;

        /// <summary>
        /// Anything but Speak means Actor holds the refusal and Bystander is null.
        /// </summary>
        public bool ShouldSpeak => Outcome == SayOutcome.Speak;
    }

    /// <summary>
    /// SAY &lt;words&gt;. Nothing is delivered here: this decides whether the
    /// words go anywhere and what the speaker and the room are told. Hearing
    /// the words at all is the transport's business.
    /// </summary>
    public static class SayVerb
    {
        public const string SayWhat = "Say what?";
        public const string ChannelsRevoked = "Your channel priviliges have been revoked.";
        public const float Range = 6f;

        public static SayResult Say(Character speaker, string argument)
        {
            string words = (argument ?? "").Trim();
            // Whitespace-only input is refused the same as empty input.
            if (words.Length == 0) return Refuse(SayWhat);

            // NO_CHANNELS silences the speaker, not the listener.
            if (speaker != null && !speaker.IsNpc
                && (speaker.Comm & CommFlags.NoChannels) != 0)
                return Refuse(ChannelsRevoked);

            string verb = VerbFor(words);
            return new SayResult
            {
                Outcome = SayOutcome.Speak,
                Verb = verb,
                Text = words,
                Actor = $"You {verb} '{words}'",
                Bystander = "{0} " + verb + "s '" + words.Replace("{", "{{").Replace("}", "}}") + "'",
            };
        }

        /// <summary>
        /// The verb the last character gives a line: a question is asked, an
        /// exclamation is exclaimed, a sentence is stated, a quote is quoted,
        /// anything else is simply said.
        /// </summary>
        public static string VerbFor(string text)
        {
            // The text is judged by its last character, which comes after the trim in Say.
            if (string.IsNullOrEmpty(text)) return "say";
            switch (text[text.Length - 1])
            {
                case '?': return "ask";
                case '!': return "exclaim";
                case '.': return "state";
                case '"': return "quote";
                default: return "say";
            }
        }

        /// <summary>
        /// Whether a character has ears for it: an NPC's hearing is the
        /// scheduler's business, and a sleeper hears nothing.
        /// </summary>
        public static bool Hears(Character listener) =>
            listener != null && !listener.IsNpc
            && (int)listener.Position > (int)Position.Sleeping;

        private static SayResult Refuse(string why) =>
            new SayResult { Outcome = SayOutcome.Refused, Actor = why };
    }
}
