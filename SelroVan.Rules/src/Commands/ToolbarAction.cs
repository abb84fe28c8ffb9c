/*
 * One toolbar key, holding an id, a kind and a short label, built by the skill and built-in
 * factories.
 */
namespace SelroVan.Rules.Commands;

/// <summary>What one toolbar key does when pressed.</summary>
public struct ToolbarAction
{
    public string Id;
    public ToolbarActionKind Kind;
    public string ShortLabel;

    /// <summary>
    /// A null or empty id makes a key empty whatever its kind, so a default key reads as empty.
    /// </summary>
    public bool IsEmpty => Kind == ToolbarActionKind.Empty || string.IsNullOrEmpty(Id);

    public static ToolbarAction Skill(string name, string shortLabel)
        => new ToolbarAction { Id = name, Kind = ToolbarActionKind.Skill, ShortLabel = shortLabel };

    public static ToolbarAction Builtin(string id, string shortLabel)
        => new ToolbarAction { Id = id, Kind = ToolbarActionKind.Builtin, ShortLabel = shortLabel };
}
