using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Items;

/// <summary>
/// A single modifier an item applies while worn or held — one of the
/// repeating <c>location</c> / <c>modifier</c> pairs at the end of each
/// <c>#O</c> block in the area file.
/// </summary>
/// <remarks>
/// Ported from the trailing <c>X N</c> lines of a <c>#O</c> block, whose
/// location codes line up with <see cref="ApplyLocation"/>. A separate
/// port type (maps to the C <c>AFFECT_DATA</c> applied through an object)
/// rather than part of <see cref="ItemTemplate"/>. An item can carry any
/// number of these, one per line of the block.
/// </remarks>
public struct ItemModifier
{
    /// <summary>Attribute or score this modifier touches.</summary>
    public ApplyLocation Location;

    /// <summary>Signed adjustment applied while the item is in effect.</summary>
    public int Modifier;

    /// <summary>
    /// Stores the pair as given; zero or None pairs are kept here and only filtered out when shown.
    /// </summary>
    public ItemModifier(ApplyLocation location, int modifier)
    {
        Location = location;
        Modifier = modifier;
    }
}
