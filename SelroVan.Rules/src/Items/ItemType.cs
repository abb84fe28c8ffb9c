namespace SelroVan.Rules.Items
{
    /// <summary>
    /// What an object is, which decides what its five values mean. Area files name the type by
    /// word (<c>ItemTypeTable</c>); the classic types keep their classic numbers, and the two this
    /// game adds follow them.
    /// </summary>
    public enum ItemType
    {
        None = 0,
        Light = 1,
        Scroll = 2,
        Wand = 3,
        Staff = 4,
        Weapon = 5,
        Treasure = 8,
        Armor = 9,
        Potion = 10,
        Clothing = 11,
        Furniture = 12,
        Trash = 13,
        Container = 15,
        /// <summary>Holds a liquid to drink ("drink" in an area file).</summary>
        DrinkContainer = 17,
        Key = 18,
        Food = 19,
        Money = 20,
        Boat = 22,
        /// <summary>A mobile's corpse ("npc_corpse").</summary>
        CorpseNpc = 23,
        /// <summary>A player's corpse ("pc_corpse").</summary>
        CorpsePc = 24,
        Fountain = 25,
        Pill = 26,
        Protect = 27,
        Map = 28,
        Portal = 29,
        WarpStone = 30,
        /// <summary>The key to a rented room.</summary>
        RoomKey = 31,
        Gem = 32,
        Jewelry = 33,
        Jukebox = 34,
        /// <summary>The opposite of a light: it darkens where it is.</summary>
        Dark = 35,
        /// <summary>A kingdom castle's own special object.</summary>
        CastleSpecial = 36,
    }
}
