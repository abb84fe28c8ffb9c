namespace SelroVan.Rules.Commands;

/// <summary>
/// How the interpreter resolved a typed command; only <see cref="Matched"/> runs, and every other
/// outcome but <see cref="Empty"/> carries a refusal.
/// </summary>
public enum CommandOutcome
{
    /// <summary>Nothing was typed.</summary>
    Empty = 0,
    /// <summary>The actor is frozen and may run nothing.</summary>
    Frozen = 1,
    /// <summary>No command goes by that word.</summary>
    NotFound = 2,
    /// <summary>The command needs the actor in another position (awake, standing...).</summary>
    WrongPosition = 3,
    Matched = 4,
}
