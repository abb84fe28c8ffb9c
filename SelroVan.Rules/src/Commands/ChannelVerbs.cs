/*
 * Maps the gossip, bellow and snarl words to kingdom channels and checks whether a character may
 * speak on one. Speak runs its checks in a fixed order: a known speaker and channel, then level,
 * then the channel matching the speaker's kingdom (staff excepted), then ChatRouting.CanSpeak. A
 * blank argument yields Toggle; otherwise the trimmed text is slurred and returned as Speak.
 */
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Commands;

// gossip, bellow and snarl share one handler and differ only in which channel they speak on.
public static class ChannelVerbs
{
    public const int MinimumLevel = 5;
    public const string TooLowLevel = "You must at least be level 5 to use global communication.";
    public const string ToggleUnavailable = "Channels cannot be turned off yet. Say something after the command to use it.";

    /// <summary>
    /// Any other word gives Kingdom.None, which Speak refuses before any other check.
    /// </summary>
    public static Kingdom ChannelFor(string commandName) => commandName switch
    {
        "gossip" => Kingdom.Tier,
        "bellow" => Kingdom.Kael,
        "snarl" => Kingdom.Undermountain,
        _ => Kingdom.None,
    };

    // The word that speaks on a channel, or null for a channel nothing can speak on.
    public static string VerbFor(Kingdom kingdom) => kingdom switch
    {
        Kingdom.Tier => "gossip",
        Kingdom.Kael => "bellow",
        Kingdom.Undermountain => "snarl",
        _ => null,
    };

    public static string WrongKingdom(Kingdom channel) => channel switch
    {
        Kingdom.Tier => "Gossip is for Tier only. Use bellow in Kael or snarl in undermountain.",
        Kingdom.Kael => "Bellow is for Kael only.",
        Kingdom.Undermountain => "Snarl is used by undermountain.",
        _ => null,
    };

    // The whole gate for a global channel.
    public static ChannelResult Speak(Character speaker, Kingdom channel, string argument,
        IRandomSource random = null)
    {
        var result = new ChannelResult { Outcome = ChannelOutcome.Refused, Channel = channel };
        // This refusal sets no Actor sentence here, unlike the later refusals.
        if (speaker == null || channel == Kingdom.None) return result;

        // The level check comes first, so a level 4 speaker in the wrong kingdom sees the level
        // message.
        if (speaker.Level < MinimumLevel)
        {
            result.Actor = TooLowLevel;
            return result;
        }

        // Staff may speak on every kingdom's channel.
        if (speaker.Kingdom != channel && !WhoList.IsStaff(speaker))
        {
            result.Actor = WrongKingdom(channel);
            return result;
        }

        if (!ChatRouting.CanSpeak(speaker))
        {
            result.Actor = "You cannot speak right now.";
            return result;
        }

        // Text made only of whitespace counts as empty and reaches Toggle, not speech.
        if (string.IsNullOrWhiteSpace(argument))
        {
            return new ChannelResult
            {
                Outcome = ChannelOutcome.Toggle,
                Channel = channel,
                Actor = ToggleUnavailable,
            };
        }

        // The random source is passed on unchanged, even when it is null.
        return new ChannelResult
        {
            Outcome = ChannelOutcome.Speak,
            Channel = channel,
            Text = DrunkSpeech.Slurred(speaker, argument.Trim(), random),
        };
    }
}
