namespace SelroVan.Rules.Commands;

/// <summary>
/// What a toolbar key does. Saved as a number, and a saved kind of 0 is an empty key, so
/// <see cref="Empty"/> must stay 0.
/// </summary>
public enum ToolbarActionKind
{
    Empty = 0,
    /// <summary>Uses the skill named by the action's Id.</summary>
    Skill = 1,
    /// <summary>Runs the built-in action named by the action's Id.</summary>
    Builtin = 2,
}
