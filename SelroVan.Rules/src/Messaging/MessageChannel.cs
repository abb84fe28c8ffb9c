namespace SelroVan.Rules.Messaging;

/// <summary>
/// Which stream a <see cref="GameMessage"/> belongs to. The number is what goes over the wire,
/// so the order is fixed.
/// </summary>
public enum MessageChannel
{
    /// <summary>What the game tells one player: refusals, results, notices.</summary>
    System = 0,

    /// <summary>The blow-by-blow of a fight and the spells cast in one.</summary>
    Combat = 1,

    /// <summary>What players say to each other: kingdom channels, says, tells.</summary>
    Communication = 2,
}
