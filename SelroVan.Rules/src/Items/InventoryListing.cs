using System.Collections.Generic;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Items;

/// <summary>
/// The ordering of the long <c>inventory</c> report: the carried items
/// and worn containers, sorted and hung into grouped sections.
/// </summary>
/// <remarks>
/// Ported from <c>act_info.c</c>'s <c>do_inventory</c>. The descent
/// mirrors <c>show_list_to_char</c>'s recursion through
/// <c>contains_list</c> — five levels deep, no deeper — so a bag in a
/// bag nests under itself.
/// </remarks>
public static class InventoryListing
{
    /// <summary>
    /// The depth cap on the nesting — the C
    /// <c>show_list_to_char</c>'s cut at depth five.
    /// </summary>
    public const int MaxDepth = 5;

    /// <summary>
    /// The band <paramref name="item"/> prints under — by what it is,
    /// not where it happens to be: a container is a container wherever
    /// it sits in the pack.
    /// </summary>
    public static InventoryGroup GroupOf(Item item)
    {
        // Items with no template cannot be classified and land in Other.
        if (item == null || item.Template == null)
            return InventoryGroup.Other;
        // Containers and corpses band as Containers before wear slots are checked, so a wearable
        // bag never lands in Armour.
        if (item.CanHoldThings)
            return InventoryGroup.Containers;

        bool anywhere = false;
        // Any wield or secondary slot wins Weapons at once; any other slot only marks it wearable.
        foreach (WearLocation slot in Equipment.SlotsFor(item.Template))
        {
            if (slot == WearLocation.Wield || slot == WearLocation.Secondary)
                return InventoryGroup.Weapons;
            anywhere = true;
        }
        return anywhere ? InventoryGroup.Armour : InventoryGroup.Other;
    }

    /// <summary>A band's heading.</summary>
    public static string NameOf(InventoryGroup group)
    {
        switch (group)
        {
            case InventoryGroup.Weapons:    return "Weapons";
            case InventoryGroup.Armour:     return "Armour";
            case InventoryGroup.Containers: return "Containers";
            default:                        return "Other";
        }
    }

    /// <summary>
    /// The report's lines, bands in printing order, each band's items
    /// sorted by the lines they print as and carrying their contents
    /// nested beneath them.
    /// </summary>
    /// <remarks>
    /// Carried items are the ones nothing wears; worn containers print
    /// in Containers beside the carried ones.
    /// </remarks>
    public static List<InventoryRow> Rows(Character character)
    {
        List<InventoryRow> rows = new List<InventoryRow>();
        if (character == null)
            return rows;

        // One list per band; the band enum's numeric value is the index, so the enum must stay
        // within 0 to 3.
        List<Item>[] bands = new List<Item>[4];
        for (int i = 0; i < bands.Length; i++)
            bands[i] = new List<Item>();

        // Worn items are left out here so a worn container is added only once, by the slot loop
        // below.
        foreach (Item item in character.Inventory)
            if (item != null && item.Template != null && !item.IsWorn)
                bands[(int) GroupOf(item)].Add(item);

        // Twenty slots match the length of the where-name table; worn items that are not
        // containers never appear in this report.
        for (int slot = 0; slot < Carrying.MaxWear; slot++)
        {
            Item worn = character.WornAt((WearLocation) slot);
            if (worn != null && worn.Template != null && worn.CanHoldThings)
                bands[(int) InventoryGroup.Containers].Add(worn);
        }

        // Bands print in enum order, each sorted before its items and their contents are emitted.
        for (int band = 0; band < bands.Length; band++)
        {
            Sort(bands[band]);
            foreach (Item item in bands[band])
            {
                rows.Add(Row(item, 0, (InventoryGroup) band));
                // Contents start at depth 1 under their top-level item and inherit its band, not
                // their own.
                AddContents(rows, item, 1, (InventoryGroup) band);
            }
        }
        return rows;
    }

    /// <summary>
    /// The carried or worn item whose
    /// <see cref="Item.InstanceId"/> is <paramref name="instanceId"/>,
    /// at any depth inside a container. Zero resolves to nothing.
    /// </summary>
    public static Item Find(Character character, int instanceId)
    {
        // Zero is never a real instance id, since ids start from the first increment at 1.
        if (character == null || instanceId == 0)
            return null;

        foreach (Item item in character.Inventory)
        {
            // Carried items are searched before worn ones; the first match found wins.
            Item held = FindIn(item, instanceId, 0);
            if (held != null)
                return held;
        }
        for (int slot = 0; slot < Carrying.MaxWear; slot++)
        {
            Item worn = FindIn(character.WornAt((WearLocation) slot), instanceId, 0);
            if (worn != null)
                return worn;
        }
        return null;
    }

    private static Item FindIn(Item item, int instanceId, int depth)
    {
        // The depth cap bounds the search, so a container nested in itself cannot recurse forever.
        if (item == null || depth > MaxDepth)
            return null;
        if (item.InstanceId == instanceId)
            return item;
        foreach (Item inner in item.Contents)
        {
            Item found = FindIn(inner, instanceId, depth + 1);
            if (found != null)
                return found;
        }
        return null;
    }

    private static void AddContents(List<InventoryRow> rows, Item container, int depth,
        InventoryGroup band)
    {
        // Depth runs from 1 to MaxDepth, so items deeper than five containers down are left off.
        if (depth > MaxDepth || !container.CanHoldThings)
            return;
        // A closed container leaks nothing — its contents stay off the
        // report until it opens.
        if (container.IsClosed)
            return;

        // Sorts a copy so the container's own Contents order is left unchanged.
        List<Item> inside = new List<Item>(container.Contents);
        inside.RemoveAll(entry => entry == null || entry.Template == null);
        Sort(inside);
        foreach (Item item in inside)
        {
            // Template-less entries are skipped along with their contents.
            if (item == null || item.Template == null)
                continue;
            rows.Add(Row(item, depth, band));
            AddContents(rows, item, depth + 1, band);
        }
    }

    private static InventoryRow Row(Item item, int depth, InventoryGroup band)
    {
        return new InventoryRow { Item = item, Depth = depth, Group = band, IsContainer = item.CanHoldThings };
    }

    /// <summary>
    /// Sorted by the line they print as, with the template vnum
    /// breaking ties.
    /// </summary>
    private static void Sort(List<Item> items)
    {
        items.Sort(static (Item a, Item b) =>
        {
            // Ordinal comparison keeps the order culture-independent; equal text falls back to
            // vnum so the order is deterministic.
            int byLine = string.Compare(a.ToString(), b.ToString(), System.StringComparison.Ordinal);
            return byLine != 0 ? byLine : a.Template.Vnum.CompareTo(b.Template.Vnum);
        });
    }
}
