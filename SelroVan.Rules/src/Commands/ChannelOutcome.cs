namespace SelroVan.Rules.Commands;

/// <summary>What a kingdom channel command came to (<see cref="ChannelResult"/>).</summary>
public enum ChannelOutcome
{
    /// <summary>Nothing is said; the actor's line says why.</summary>
    Refused = 0,
    /// <summary>The channel was switched on or off.</summary>
    Toggle = 1,
    /// <summary>The line goes out on the channel.</summary>
    Speak = 2,
}
