namespace SelroVan.Rules.Items;

using System.Collections.Generic;

/// <summary>
/// Folds a frame of carried items into stacks of identical ones, and names the count prefix a
/// stack renders with, <c>(N) </c>. The first item to carry each distinct identity is kept as
/// the group's display representative, and every later identical item only increments the
/// count; identity is exactly <see cref="Stacks"/>' field list.
/// </summary>
public static class ItemStacking
{
    /// <summary>Whether two carried items are identical enough to be the same stack: both
    /// reference the one <see cref="ItemTemplate"/> instance, neither holds things, and every
    /// field compared below matches value-exactly.</summary>
    public static bool Stacks(Item? a, Item? b)
    {
        // Null never stacks, not even with another null.
        if (a == null || b == null) return false;
        // The same instance always stacks with itself, before any field is compared.
        if (ReferenceEquals(a, b)) return true;
        // Templates are compared by reference, so two equal but separate template objects never
        // stack.
        if (!ReferenceEquals(a.Template, b.Template)) return false;
        // An item that can hold things never stacks, even when it is empty.
        if (a.CanHoldThings || b.CanHoldThings) return false;   // containers never stack
        if (a.Contents.Count != 0 || b.Contents.Count != 0) return false;
        // Any single field that differs, including wear location or owner, keeps the items in
        // separate stacks.
        return a.WornAt == b.WornAt
            && a.ShortDescriptionOverride == b.ShortDescriptionOverride
            && a.Enchanted == b.Enchanted
            && a.EffectiveExtraFlags == b.EffectiveExtraFlags
            && SameModifiers(a.EffectiveModifiers, b.EffectiveModifiers)
            && a.Condition == b.Condition
            && a.Cost == b.Cost
            && a.Level == b.Level
            && a.Weight == b.Weight
            && a.FullHours == b.FullHours
            && a.NourishHours == b.NourishHours
            && a.LiquidAmount == b.LiquidAmount
            && a.LiquidNameOverride == b.LiquidNameOverride
            && a.Poisoned == b.Poisoned
            && a.AcidPitting == b.AcidPitting
            && a.PoisonTicks == b.PoisonTicks
            && a.ChargesLeft == b.ChargesLeft
            && a.MaxCharges == b.MaxCharges
            && a.SpellLevel == b.SpellLevel
            && a.SpellName == b.SpellName
            && a.Silver == b.Silver
            && a.Gold == b.Gold
            && a.Container == b.Container
            && a.Capacity == b.Capacity
            && a.MaxItemWeight == b.MaxItemWeight
            && a.Timer == b.Timer
            && a.PortalTo == b.PortalTo
            && a.Owner == b.Owner
            && a.ShopStock == b.ShopStock;
    }

    /// <summary>Folds a carried-item frame into <see cref="ItemStack"/>s, in first-carry order.
    /// Null <paramref name="items"/> folds to an empty list, and null entries are
    /// skipped.</summary>
    public static List<ItemStack> Fold(System.Collections.Generic.IEnumerable<Item?>? items)
    {
        var stacks = new List<ItemStack>();
        if (items == null) return stacks;
        foreach (var item in items)
        {
            if (item == null) continue;
            // Each item is compared only against each stack's first item, not against every
            // member.
            int match = -1;
            for (int i = 0; i < stacks.Count && match < 0; i++)
                if (Stacks(stacks[i].Item, item)) match = i;
            if (match < 0)
            {
                stacks.Add(new ItemStack { Item = item, Count = 1 });
            }
            else
            {
                // ItemStack is copied out, changed and written back, which only works this way if
                // it is a value type; changing it in place would not stick.
                var s = stacks[match]; s.Count++; stacks[match] = s;
            }
        }
        return stacks;
    }

    /// <summary>The count prefix a stacked entry renders with — <c>(N) </c> for a count greater
    /// than 1, the empty string otherwise.</summary>
    public static string Prefix(int count) => count > 1 ? "(" + count + ") " : "";

    private static bool SameModifiers(IReadOnlyList<ItemModifier> a, IReadOnlyList<ItemModifier> b)
    {
        // Modifiers must match in the same order; equal sets in a different order do not stack.
        if (a.Count != b.Count) return false;
        for (int i = 0; i < a.Count; i++)
            if (a[i].Location != b[i].Location || a[i].Modifier != b[i].Modifier) return false;
        return true;
    }
}
