/*
 * Pairs an item with its optional carrier and its X, Y position.
 */
using SelroVan.Rules.Items;

namespace SelroVan.Rules.World;

public struct LocatedItem
{
    public Item Item;

    public Character? Carrier;

    public float X;

    public float Y;
}
