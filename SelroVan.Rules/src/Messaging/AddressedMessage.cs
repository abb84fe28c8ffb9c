namespace SelroVan.Rules.Messaging;

/// <summary>
/// A message together with the character it is for: what the rules hand back when one action
/// speaks to several people, and the game delivers one by one.
/// </summary>
public readonly struct AddressedMessage
{
    /// <summary>Who reads it.</summary>
    public readonly Character To;

    /// <summary>What they read.</summary>
    public readonly GameMessage Message;

    /// <summary>A message for one character.</summary>
    public AddressedMessage(Character to, GameMessage message)
    {
        To = to;
        Message = message;
    }
}
