namespace SelroVan.Rules.Messaging;

using SelroVan.Rules.Flags;

/// <summary>
/// Who may speak on the kingdom channels, who hears a line there, and under what name the
/// speaker is heard.
/// </summary>
public static class ChatRouting
{
    /// <summary>
    /// Whether a character may speak at all: not when the staff have revoked their channels, nor
    /// while they have turned quiet on.
    /// </summary>
    public static bool CanSpeak(Character speaker)
    {
        if (speaker == null) return false;
        if ((speaker.Comm & CommFlags.NoChannels) != 0) return false;
        return (speaker.Comm & CommFlags.Quiet) == 0;
    }

    /// <summary>
    /// Whether a listener hears a kingdom's channel: players only, of that kingdom or staff, and
    /// not while quiet.
    /// </summary>
    public static bool CanHear(Character listener, Kingdom channel)
    {
        if (listener == null || listener.IsNpc) return false;
        if ((listener.Comm & CommFlags.Quiet) != 0) return false;
        return listener.Kingdom == channel || WhoList.IsStaff(listener);
    }

    /// <summary>
    /// The speaker as this listener knows them: the true name, a titled name, or a mask, as
    /// <see cref="Identity.Describe"/> decides.
    /// </summary>
    public static string SpeakerNameFor(Character listener, Character speaker)
    {
        if (speaker == null) return "Someone";
        string shown = Identity.Describe(listener, speaker).Text;
        return string.IsNullOrEmpty(shown) ? speaker.Name : shown;
    }
}
