namespace SelroVan.Rules.Messaging;

using SelroVan.Rules;
using SelroVan.Rules.Flags;

/// <summary>
/// The news channel — a shared chronicle of what happens out in the game.
///
/// A reporter builds the line with one of the named formatters below, then hands it to
/// <see cref="Line"/>, which opens it with the <see cref="Tag"/> — and if that gives
/// <c>null</c>, sends nothing at all:
/// <code>
/// string news = NewsChannel.Line(NewsChannel.NewPlayer(name));
/// </code>
///
/// A player of the given kingdom hears the channel unless they have switched it off
/// (<see cref="CommFlags.NoNews"/>); <see cref="Hears"/> says who counts, and
/// <see cref="Toggle"/> switches it.
/// </summary>
public static class NewsChannel
{
    /// <summary>The tag a news line opens with: <c>[NEWS]:</c> in yellow, then the colour
    /// reset.</summary>
    public const string Tag = "{y[NEWS]:{x ";

    /// <summary>What the <c>NEWS</c> toggle tells the player when it switches the channel
    /// back on.</summary>
    public const string ChannelOn = "News channel is now {gON{x.";

    /// <summary>What the <c>NEWS</c> toggle tells the player when it switches the channel off.</summary>
    public const string ChannelOff = "News channel is now {rOFF{x.";

    /// <summary>The line for a brand-new player entering SelroVan for the first time, telling
    /// everyone to welcome them.</summary>
    public static string NewPlayer(string name)
        => $"{name} is a new player welcome them to SelroVan.";

    /// <summary>The line for a player entering the game.</summary>
    public static string Entered(string name)
        => $"{name} has entered the game!";

    /// <summary>The line for a player leaving the game.</summary>
    public static string Left(string name)
        => $"{name} has left the game.";

    /// <summary>The line for a player who has just self deleted.</summary>
    public static string SelfDeleted(string name)
        => $"SelroVan just lost a player. {name} has self deleted.";

    /// <summary>The line for a player who has just been caught stealing.</summary>
    public static string CaughtStealing(string name)
        => $"{name} was caught stealing!!";

    /// <summary>The line for a player purged from the game.</summary>
    public static string Purged(string name)
        => $"{name} has been PURGED from SelroVan!!";

    /// <summary>The line for a killer who has just murdered a victim, branding them a
    /// traitor.</summary>
    public static string Murdered(string killer, string victim)
        => $"{killer} has just murdered {victim}! TRAITOR!";

    /// <summary>The line for a kill told as a victory.</summary>
    public static string Victory(string killer, string victim)
        => $"Victory, {killer} has just killed {victim}.";

    /// <summary>The line for a death told as a loss.</summary>
    public static string Loss(string victim, string killer)
        => $"Loss, {victim} was butchered by {killer}.";

    /// <summary>The same death told as R.I.P. rather than Loss.</summary>
    public static string RestInPeace(string victim, string killer)
        => $"R.I.P. {victim} was butchered by {killer}.";

    /// <summary>Wraps a line's message in the <see cref="Tag"/> for the channel — or <c>null</c>
    /// for an empty message, which the channel does not send at all.</summary>
    public static string? Line(string? message)
        => string.IsNullOrEmpty(message) ? null : Tag + message;

    /// <summary>Does this character hear the news channel of the given kingdom — a player (not an
    /// NPC) of that kingdom who has not switched it off with <see cref="CommFlags.NoNews"/>.</summary>
    public static bool Hears(Character listener, Kingdom side)
        => listener != null && !listener.IsNpc && listener.Kingdom == side && (listener.Comm & CommFlags.NoNews) == 0;

    /// <summary>Toggles a character's own receipt of the channel — on if they were off, off if
    /// they were on — and reports what they have switched it to: <see cref="ChannelOn"/> or
    /// <see cref="ChannelOff"/>. No one at all answers <c>null</c>.</summary>
    public static string? Toggle(Character? who)
    {
        // A null character gets no reply line at all, so the caller sends nothing rather than a
        // status message.
        if (who == null) return null;
        // The flag is read once, before the change, so the reply names the new state: a player who
        // was off is told ON.
        bool wasOff = (who.Comm & CommFlags.NoNews) != 0;
        // Only the NoNews bit is flipped, so every other comm flag the character holds is kept as
        // it was.
        if (wasOff) who.Comm &= ~CommFlags.NoNews;
        else who.Comm |= CommFlags.NoNews;
        // The reply reports the state after the toggle; wasOff true means the channel has just
        // been switched on.
        return wasOff ? ChannelOn : ChannelOff;
    }
}
