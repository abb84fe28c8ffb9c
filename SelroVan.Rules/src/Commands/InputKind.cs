namespace SelroVan.Rules.Commands;

/// <summary>What a line the player typed is (<see cref="CommandInput.Classify"/>).</summary>
public enum InputKind
{
    /// <summary>Nothing but spaces, or the command prefix and nothing after it.</summary>
    Empty = 0,
    /// <summary>Words to say: the line does not start with the command prefix.</summary>
    Chat = 1,
    /// <summary>A command: the text after the prefix.</summary>
    Command = 2,
}
