using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Commands;

/// <summary>
/// The immortal channel: a god-to-gods voice, gated MORE tightly than the loud god-class
/// channels (which <see cref="ChannelVerb"/> owns). Send = IsStaff and not COMM_NOWIZ;
/// hear = IsStaff and not COMM_NOWIZ; the text is slurred through DrunkSpeech.Slurred.
/// Hears() is the receive seam.
/// </summary>
public struct ImmortalChannelResult
{
    public ImmortalChannelOutcome Outcome;
    /// <summary>
    /// For a refusal or a toggle this holds the line to show the speaker; when speaking it stays
    /// null.
    /// </summary>
    public string Actor;
    /// <summary>The slurred text to broadcast; only meaningful when <see cref="ShouldSpeak"/>.</summary>
    public string Text;
    public bool ShouldSpeak => Outcome == ImmortalChannelOutcome.Speak;
}

public static class ImmortalChannel
{
    public const string NowOn = "Immortal channel is now {gON{x.";
    public const string NowOff = "Immortal channel is now {rOFF{x.";
    public const string NotStaff = "Huh?";

    /// <summary>The tagged line every immortal hears: {c[{y name{c]: text{x.</summary>
    public static string Line(string speakerName, string text) =>
        "{c[{y" + speakerName + "{c]: " + text + "{x";

    /// <summary>Receive side: staff who are allowed to listen right now.</summary>
    public static bool Hears(Character listener) =>
        listener != null && !listener.IsNpc && WhoList.IsStaff(listener)
        && (listener.Comm & CommFlags.NoWiz) == 0;

    public static ImmortalChannelResult Speak(Character speaker, string argument, IRandomSource random = null)
    {
        // A non-staff speaker gets "Huh?", as if the command did not exist.
        if (speaker == null || speaker.IsNpc || !WhoList.IsStaff(speaker))
            return new ImmortalChannelResult { Outcome = ImmortalChannelOutcome.Refused, Actor = NotStaff };

        if (string.IsNullOrWhiteSpace(argument))
        {
            // "on" is true when the NoWiz flag is set, meaning the channel was off and is now
            // being turned back on.
            var on = (speaker.Comm & CommFlags.NoWiz) != 0;
            if (on)
                speaker.Comm &= ~CommFlags.NoWiz;        // toggling channels back on
            else
                speaker.Comm |= CommFlags.NoWiz;
            return new ImmortalChannelResult { Outcome = ImmortalChannelOutcome.Toggled, Actor = on ? NowOn : NowOff };
        }

        // Speaking clears NoWiz, so a speaker who had the channel off hears the channel again from
        // now on.
        speaker.Comm &= ~CommFlags.NoWiz;                // speaking on while off turns it back on
        return new ImmortalChannelResult { Outcome = ImmortalChannelOutcome.Speak, Text = DrunkSpeech.Slurred(speaker, argument.Trim(), random) };
    }
}
