namespace SelroVan.Rules.Items
{
    /// <summary>
    /// One line of the grouped inventory: the item, how deep inside containers it sits (0 for
    /// carried or worn), the band it is listed under, and whether it holds things itself.
    /// </summary>
    public class InventoryRow
    {
        public Item Item;
        public int Depth;
        public InventoryGroup Group;
        public bool IsContainer;
    }
}
