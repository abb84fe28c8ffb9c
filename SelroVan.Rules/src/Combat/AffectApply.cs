using System;

namespace SelroVan.Rules.Combat;

/// <summary>
/// A change a spell makes to a character's modifier table: the place it
/// adjusts, and how the figure of that adjustment is derived.
/// </summary>
public struct AffectApply
{
    public ApplyLocation Location;
    /// <summary>
    /// Maps an input figure to the amount applied at Location; called each time the modifier is
    /// derived.
    /// </summary>
    public Func<int, int> Modifier;

    public AffectApply(ApplyLocation location, Func<int, int> modifier)
    {
        Location = location;
        Modifier = modifier;
    }

    /// <summary>A frame that changes nothing.</summary>
    public static AffectApply None => new AffectApply(ApplyLocation.None, _ => 0);
}
