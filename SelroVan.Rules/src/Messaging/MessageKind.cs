namespace SelroVan.Rules.Messaging;

/// <summary>What kind of line a <see cref="GameMessage"/> is within its channel.</summary>
public enum MessageKind
{
    /// <summary>Something the game tells the player: a result, a refusal, a notice.</summary>
    Notice = 0,
    /// <summary>Words another player said on a channel.</summary>
    Chat = 1,
    /// <summary>What the world says to the one it happens to, such as stepping off a stair.</summary>
    Said = 2,
}
