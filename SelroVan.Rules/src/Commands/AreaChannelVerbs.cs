using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// yell and shout (Wrath's act_comm.c: do_yell, do_shout). Both carry a line to the
    /// players in the area who have not turned quiet on. Silence (CommFlags.NoChannels)
    /// revokes both; the shout mute (NoShout) revokes both as well. An empty shout is the
    /// channel toggle rather than a speech - it flips the ShoutsOff flag hearers filter by.
    /// </summary>
    public enum AreaChannelOutcome
    {
        Refused,
        Toggled,
        Speak
    }

    public struct AreaChannelResult
    {
        public AreaChannelOutcome Outcome;

        /// <summary>The speaker's own line (Toggled says the toggle; Speak says the shout).</summary>
        public string Actor;

        /// <summary>The line everyone else in the area hears (Speak only).</summary>
        public string Bystander;

        /// <summary>The speech to broadcast, exactly as words were kept.</summary>
        public string Text;

        public bool ShouldSpeak
        {
            get { return Outcome == AreaChannelOutcome.Speak; }
        }
    }

    public static class AreaChannelVerbs
    {
        public const string ChannelsRevoked = "Your channel priviliges have been revoked.";
        public const string CannotYell = "You can't yell.";
        public const string CannotShout = "You can't shout.";
        public const string YellWhat = "Yell what?";
        public const string ShoutsOn = "You can hear shouts again.";
        public const string ShoutsOff = "You will no longer hear shouts.";

        /// <summary>do_yell: everyone in the area</summary>
        public static AreaChannelResult Yell(Character speaker, string argument)
        {
            if (speaker == null)
            {
                return Refuse(YellWhat);
            }

            // NPCs are never stopped by NoChannels on yell, but they are by NoShout just below.
            if (!speaker.IsNpc && (speaker.Comm & CommFlags.NoChannels) != 0)
            {
                return Refuse(ChannelsRevoked);
            }

            // The shout mute blocks yelling too.
            if ((speaker.Comm & CommFlags.NoShout) != 0)
            {
                return Refuse(CannotYell);
            }

            string text = (argument ?? "").Trim();
            if (text.Length == 0)
            {
                return Refuse(YellWhat);
            }

            return new AreaChannelResult
            {
                Outcome = AreaChannelOutcome.Speak,
                Text = text,
                Actor = "You yell '" + text + "'",
                Bystander = "{0} yells '" + text.Replace("{", "{{").Replace("}", "}}") + "'"
            };
        }

        /// <summary>do_shout: the toggle with nothing to say</summary>
        public static AreaChannelResult Shout(Character speaker, string argument)
        {
            if (speaker == null)
            {
                return Refuse(CannotShout);
            }

            string text = (argument ?? "").Trim();

            // The toggle is checked before any mute or silence, so a muted player can still
            // toggle.
            if (text.Length == 0)
            {
                // The toggle: ShoutsOff comes off, or goes on.
                bool turningBackOn = (speaker.Comm & CommFlags.ShoutsOff) != 0;

                if (turningBackOn)
                {
                    speaker.Comm &= ~CommFlags.ShoutsOff;
                }
                else
                {
                    speaker.Comm |= CommFlags.ShoutsOff;
                }

                return new AreaChannelResult
                {
                    Outcome = AreaChannelOutcome.Toggled,
                    Actor = turningBackOn ? ShoutsOn : ShoutsOff
                };
            }

            if ((speaker.Comm & CommFlags.NoShout) != 0)
            {
                return Refuse(CannotShout);
            }

            if ((speaker.Comm & CommFlags.NoChannels) != 0)
            {
                // On shout, NoChannels applies to NPCs as well, unlike yell.
                return Refuse(ChannelsRevoked);
            }

            // Shouting turns the speaker's own hearing of shouts back on.
            speaker.Comm &= ~CommFlags.ShoutsOff;

            return new AreaChannelResult
            {
                Outcome = AreaChannelOutcome.Speak,
                Text = text,
                Actor = "You shout '" + text + "'",
                Bystander = "{0} shouts '" + text.Replace("{", "{{").Replace("}", "}}") + "'"
            };
        }

        /// <summary>The hearing filter for a yell: players who have not turned quiet on; never an NPC.</summary>
        public static bool HearsYell(Character listener)
        {
            // Yells take no account of ShoutsOff; only Quiet mutes them.
            return listener != null && !listener.IsNpc && (listener.Comm & CommFlags.Quiet) == 0;
        }

        /// <summary>The hearing filter for a shout: the yell's, plus the ShoutsOff toggle.</summary>
        public static bool HearsShout(Character listener)
        {
            return HearsYell(listener) && (listener.Comm & CommFlags.ShoutsOff) == 0;
        }

        private static AreaChannelResult Refuse(string why)
        {
            return new AreaChannelResult { Outcome = AreaChannelOutcome.Refused, Actor = why };
        }
    }
}
