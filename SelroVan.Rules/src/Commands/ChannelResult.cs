/*
 * Carries the result of a channel command: its outcome, kingdom channel, actor and text, with
 * ShouldSpeak true only for Speak.
 */
using SelroVan.Rules.Commands;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Commands
{
    /// <summary>The outcome of a channel command.</summary>
    public struct ChannelResult
    {
        public ChannelOutcome Outcome;
        public Kingdom Channel;
        public string Actor;
        public string Text;

        public bool ShouldSpeak => Outcome == ChannelOutcome.Speak;
    }
}
