namespace SelroVan.Rules.Items;

using SelroVan.Rules;
using SelroVan.Rules.Flags;

/// <summary>
/// Furniture, fountains and castle specials stand where they were placed: unless its template
/// is declared takeable (<see cref="ItemTemplate.CanBeTaken"/>), such an item is a fixture, and
/// <see cref="Blocks(Item)"/> says so.
/// </summary>
public static class Fixtures
{
    /// <summary>Whether <c>item</c> is a fixture — see <see cref="Blocks(ItemTemplate)"/>.</summary>
    public static bool Blocks(Item? item)
        => item?.Template is { } template && Blocks(template);

    /// <summary>Whether an item built from <c>template</c> is a fixture — a template-only test:
    /// <see cref="ItemType.Furniture"/>, <see cref="ItemType.Fountain"/> and
    /// <see cref="ItemType.CastleSpecial"/> are, unless the template can be taken.</summary>
    public static bool Blocks(ItemTemplate? template)
    {
        // A null template is not a fixture, so items with no template can be moved.
        if (template == null) return false;
        // CanBeTaken is tested before type, so a template declared takeable overrides furniture,
        // fountain and castle-special types.
        if (template.CanBeTaken) return false;   // a takeable item is never a fixture
        return template.Type == ItemType.Furniture
            || template.Type == ItemType.Fountain
            || template.Type == ItemType.CastleSpecial;
    }
}
