/*
 * Turns an item type token into an ItemType through a case-insensitive dictionary. TryGet serves
 * callers that must know about a miss, and Get serves callers that accept ItemType.None as the
 * fallback.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Items;

namespace SelroVan.Rules.Tables;

public static class ItemTypeTable
{
    /// <summary>
    /// The collection initializer calls Add for each entry, so two tokens that collide ignoring
    /// case would throw during type initialization.
    /// </summary>
    private static readonly Dictionary<string, ItemType> byName = new Dictionary<string, ItemType>(StringComparer.OrdinalIgnoreCase)
    {
        { "light", ItemType.Light },
        { "dark", ItemType.Dark },
        { "scroll", ItemType.Scroll },
        { "wand", ItemType.Wand },
        { "staff", ItemType.Staff },
        { "weapon", ItemType.Weapon },
        { "treasure", ItemType.Treasure },
        { "armor", ItemType.Armor },
        { "potion", ItemType.Potion },
        { "clothing", ItemType.Clothing },
        { "furniture", ItemType.Furniture },
        { "trash", ItemType.Trash },
        { "container", ItemType.Container },
        { "drink", ItemType.DrinkContainer },
        { "key", ItemType.Key },
        { "food", ItemType.Food },
        { "money", ItemType.Money },
        { "boat", ItemType.Boat },
        { "npc_corpse", ItemType.CorpseNpc },
        { "pc_corpse", ItemType.CorpsePc },
        { "fountain", ItemType.Fountain },
        { "pill", ItemType.Pill },
        { "protect", ItemType.Protect },
        { "map", ItemType.Map },
        { "portal", ItemType.Portal },
        { "warp_stone", ItemType.WarpStone },
        { "room_key", ItemType.RoomKey },
        { "gem", ItemType.Gem },
        { "jewelry", ItemType.Jewelry },
        { "jukebox", ItemType.Jukebox },
        { "castle_special", ItemType.CastleSpecial },
        { "none", ItemType.None },
    };

    /// <summary>
    /// A null name is swapped for an empty string because the dictionary throws on a null key. No
    /// token here is empty, so null simply misses.
    /// </summary>
    public static bool TryGet(string name, out ItemType type) => byName.TryGetValue(name ?? "", out type);

    /// <summary>
    /// A miss and the real "none" token both give ItemType.None, so use TryGet where the two must
    /// be told apart.
    /// </summary>
    public static ItemType Get(string name) => TryGet(name, out ItemType t) ? t : ItemType.None;

    /// <summary>
    /// This counts tokens, 32 here, and not ItemType members.
    /// </summary>
    public static int Count => byName.Count;
}
