namespace SelroVan.Rules.Items;

using System.Collections.Generic;

/// <summary>
/// The flat rows a shop's `list` answer is built from — each carried, unworn item of the
/// keeper, with identical items folded into one row (<see cref="Shopping.SameThing"/>) and
/// counted in <see cref="ShopRow.Count"/>. An empty list is the "nothing for sale" answer.
/// </summary>
public static class ShopListing
{
    /// <summary>The keeper's own catalogue as one entry per distinct item, in first-seen order;
    /// `Price` is the <see cref="Shopping.PriceToBuy"/> a `buy` of the row would pay right
    /// now.</summary>
    public static List<ShopRow> Rows(Character? keeper, Shop? shop)
    {
        // A null keeper has no rows, the same as the empty "nothing for sale" answer.
        var rows = new List<ShopRow>();
        if (keeper == null) return rows;

        // First-seen groups — the representative is the group's own first member.
        var representatives = new List<Item>();
        var counts = new List<int>();
        foreach (var item in keeper.Inventory)
        {
            // Worn items are never for sale and are left out of both grouping and counts.
            if (item == null || item.IsWorn) continue;
            int group = -1;
            // An item joins the first group whose first member is the same thing; later members
            // are never compared.
            for (int i = 0; i < representatives.Count; i++)
                if (Shopping.SameThing(representatives[i], item)) { group = i; break; }
            // The two lists run side by side, so the count at each index belongs to the
            // representative at the same index.
            if (group >= 0) counts[group]++;
            else { representatives.Add(item); counts.Add(1); }
        }

        // Only the representative's fields fill the row, so its price and details stand for the
        // whole group.
        for (int i = 0; i < representatives.Count; i++)
        {
            var item = representatives[i];
            rows.Add(new ShopRow
            {
                Handle = item.InstanceId,
                Display = item.ShortDescription,
                Detail = string.Join("\n", IdentifyListing.Describe(item)),
                Price = Shopping.PriceToBuy(shop, item),
                Count = counts[i],
                Endless = item.IsEndlessStock,
                Level = item.Level,
                Vnum = item.Template?.Vnum ?? 0,
                Type = item.Template != null ? (int)item.Type : 0,
            });
        }
        // Rows keep the order in which each group was first seen in the inventory.
        return rows;
    }

    /// <summary>The representative this handle's own <see cref="ShopRow.Handle"/> names — or null
    /// when no item <paramref name="keeper"/> carries right now carries that instance id.</summary>
    public static Item? Find(Character? keeper, int handle)
    {
        // Handle 0 is treated as naming nothing and is never looked up.
        if (keeper == null || handle == 0) return null;
        // The keeper's own loose, unworn frame — the same scope Rows walks.
        foreach (var item in keeper.Inventory)
            if (item != null && !item.IsWorn && item.InstanceId == handle) return item;
        // Only the exact item with that instance id is found; another item of the same group is
        // not found.
        return null;
    }
}
