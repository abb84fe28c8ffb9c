namespace SelroVan.Rules.Messaging;

/// <summary>
/// One line of text for one player, with the channel it arrives on and what kind of line it is,
/// so the client can file and colour it.
/// </summary>
public readonly struct GameMessage
{
    /// <summary>The stream the line belongs to.</summary>
    public readonly MessageChannel Channel;

    /// <summary>What kind of line it is within that stream.</summary>
    public readonly MessageKind Kind;

    /// <summary>The text itself; never null.</summary>
    public readonly string Text;

    /// <summary>A line on a channel, of a kind; a null text is kept as empty.</summary>
    public GameMessage(MessageChannel channel, MessageKind kind, string text)
    {
        Channel = channel;
        Kind = kind;
        Text = text ?? "";
    }

    /// <summary>A notice from the game to the player.</summary>
    public static GameMessage System(string text)
    {
        return new GameMessage(MessageChannel.System, MessageKind.Notice, text);
    }

    /// <summary>A line of the fight, of the given kind.</summary>
    public static GameMessage Combat(MessageKind kind, string text)
    {
        return new GameMessage(MessageChannel.Combat, kind, text);
    }

    /// <summary>The text, for logs and debugging.</summary>
    public override string ToString() => Text;
}
