namespace SelroVan.Rules.Items
{
    /// <summary>
    /// The bands the inventory report prints under, in printing order. The values 0 to 3 index
    /// <c>InventoryListing</c>'s band array, so they must stay so.
    /// </summary>
    public enum InventoryGroup
    {
        Weapons = 0,
        Armour = 1,
        Containers = 2,
        Other = 3,
    }
}
