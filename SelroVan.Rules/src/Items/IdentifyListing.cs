using System.Collections.Generic;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Items;

/// <summary>
/// The <c>identify</c> readout: the detailed, term-flagged reading of an
/// item.
///
/// It carries the weapon's class and damage dice and its special flags,
/// the armour values, a container's capacity and weight limit, a drink's
/// liquid, the item's weight, cost and level, and the affects it grants.
/// Each fact goes on its own line.
/// </summary>
/// <remarks>
/// Ported from <c>identify_obj</c> (<c>src/act_info.c</c>). Term-safe:
/// plain lines, no pagination, no colour.
/// </remarks>
public static class IdentifyListing
{
    /// <summary>
    /// What a flag list reads as when it carries no flags, and the word
    /// for an item type the readout has no name for.
    /// </summary>
    public const string NoFlags = "none";

    /// <summary>
    /// The lines of an identify readout for <paramref name="item"/>,
    /// one fact per line. Empty for an item with no template.
    /// </summary>
    public static List<string> Describe(Item item)
    {
        // Null item and template-less item both yield an empty list, never a null one, so callers
        // can iterate without checking.
        List<string> lines = new List<string>();
        if (item == null)
            return lines;

        ItemTemplate template = item.Template;
        if (template == null)
            return lines;

        // First line is always name, type word and extra flags; an item with no extra flags reads
        // "extra flags none."
        lines.Add("Object '" + item.Name + "' is type " + TypeName(template.Type)
            + ", extra flags " + ExtraFlagNames(template.ExtraFlags) + ".");
        // Weight is stored in tenths of a pound and integer-divided here, so 127 prints as 12 and
        // anything under 10 prints as 0.
        lines.Add("Weight is " + string.Format("{0}", item.Weight / 10)
            + string.Format(", value is {0}, level is {1}.", item.Cost, item.Level));

        // Type-specific lines come before the affect lines, so a reader always sees the item's own
        // numbers first.
        Specifics(item, template, lines);
        Affects(template, lines);
        return lines;
    }

    private static void Specifics(Item item, ItemTemplate template, List<string> lines)
    {
        // Types without a case here add nothing beyond the two common lines and the affects.
        switch (template.Type)
        {
            case ItemType.Weapon:
                lines.Add("Weapon type is " + WeaponClassName(template.WeaponClass) + ".");
                // The average is (1 + size) * number / 2 in integer maths: 2d5 gives 6, 3d4 gives
                // 7 (15 / 2 truncated).
                lines.Add(string.Format("Damage is {0}d{1} ", template.DiceNumber, template.DiceSize)
                    + string.Format("(average {0}).", (1 + template.DiceSize) * template.DiceNumber / 2));
                // The flags line only appears when at least one flag is set, so "none" never shows
                // for weapons.
                if (template.WeaponFlags != WeaponType.None)
                    lines.Add("Weapons flags: " + WeaponFlagNames(template.WeaponFlags));
                break;
            case ItemType.Armor:
                // Reads the template's fixed four-slot array, so indexes 0 to 3 are always in
                // range.
                int[] armour = template.ArmourValues;
                lines.Add(string.Format("Armor class is {0} pierce, {1} bash, {2} slash, ",
                        armour[0], armour[1], armour[2])
                    + string.Format("and {0} vs. magic.", armour[3]));
                break;
            case ItemType.Container:
                // Capacity and weight limit come from the instance, not the template, since each
                // instance seeds its own copy and may differ.
                lines.Add(string.Format("Capacity: {0}#  Maximum weight: {1}#  ",
                        item.Capacity, item.MaxItemWeight)
                    + "flags: " + ContainerFlagNames(item.Container));
                // The default 100 percent is left off; only a changed multiplier earns a line,
                // e.g. 50 prints "Weight multiplier: 50%".
                if (template.WeightMultiplier != 100)
                    lines.Add(string.Format("Weight multiplier: {0}%", template.WeightMultiplier));
                break;
            case ItemType.DrinkContainer:
                // The liquid is looked up by the template's name on every call; the line uses its
                // colour and name as returned.
                Liquid liquid = Liquids.Find(template.LiquidName);
                lines.Add("It holds " + liquid.Colour + "-colored " + liquid.Name + ".");
                break;
        }
    }

    private static void Affects(ItemTemplate template, List<string> lines)
    {
        // Entries with no location or a zero modifier are skipped, so a template can hold
        // placeholder pairs without printing them.
        foreach (ItemModifier modifier in template.Modifiers)
            if (modifier.Location != ApplyLocation.None && modifier.Modifier != 0)
                lines.Add("Affects " + ApplyLocationTable.Describe(modifier.Location)
                    + string.Format(" by {0}.", modifier.Modifier));
    }

    /// <summary>
    /// An item type's word on an identify readout — the C
    /// <c>flag_string(type_flags, ...)</c> of the item's type.
    /// </summary>
    public static string TypeName(ItemType type)
    {
        // Any type without a word here falls back to "none", the same text an empty flag list
        // uses.
        switch (type)
        {
            case ItemType.Light:        return "light";
            case ItemType.Dark:         return "dark";
            case ItemType.Scroll:       return "scroll";
            case ItemType.Wand:         return "wand";
            case ItemType.Staff:        return "staff";
            case ItemType.Weapon:       return "weapon";
            case ItemType.Treasure:     return "treasure";
            case ItemType.Armor:        return "armor";
            case ItemType.Potion:       return "potion";
            case ItemType.Clothing:     return "clothing";
            case ItemType.Furniture:    return "furniture";
            case ItemType.Trash:        return "trash";
            case ItemType.Container:    return "container";
            case ItemType.DrinkContainer: return "drink";
            case ItemType.Key:          return "key";
            case ItemType.Food:         return "food";
            case ItemType.Money:        return "money";
            case ItemType.Boat:         return "boat";
            case ItemType.CorpseNpc:    return "npc_corpse";
            case ItemType.CorpsePc:     return "pc_corpse";
            case ItemType.Fountain:     return "fountain";
            case ItemType.Pill:         return "pill";
            case ItemType.Protect:      return "protect";
            case ItemType.Map:          return "map";
            case ItemType.Portal:       return "portal";
            case ItemType.WarpStone:    return "warp_stone";
            case ItemType.RoomKey:      return "room_key";
            case ItemType.Gem:          return "gem";
            case ItemType.Jewelry:      return "jewelry";
            case ItemType.Jukebox:      return "jukebox";
            case ItemType.CastleSpecial: return "castle_special";
            default:                    return NoFlags;
        }
    }

    /// <summary>
    /// The item-extra flag names an identify readout carries, space
    /// separated — the C <c>flag_string</c> over its <c>extra_flags</c>
    /// table.
    /// </summary>
    public static string ExtraFlagNames(ItemExtraFlags flags)
    {
        // Names are appended in this fixed order regardless of bit order, so the readout is stable
        // for a given flag set.
        List<string> names = new List<string>();
        if ((flags & ItemExtraFlags.Glow) != 0) names.Add("glow");
        if ((flags & ItemExtraFlags.Hum) != 0) names.Add("hum");
        // The Unglow flag prints as "dark", and NoBank prints as "relic"; the printed words differ
        // from the member names.
        if ((flags & ItemExtraFlags.Unglow) != 0) names.Add("dark");
        if ((flags & ItemExtraFlags.Lock) != 0) names.Add("lock");
        if ((flags & ItemExtraFlags.Evil) != 0) names.Add("evil");
        if ((flags & ItemExtraFlags.Invis) != 0) names.Add("invis");
        if ((flags & ItemExtraFlags.Magic) != 0) names.Add("magic");
        if ((flags & ItemExtraFlags.NoDrop) != 0) names.Add("nodrop");
        if ((flags & ItemExtraFlags.Bless) != 0) names.Add("bless");
        if ((flags & ItemExtraFlags.AntiGood) != 0) names.Add("anti-good");
        if ((flags & ItemExtraFlags.AntiEvil) != 0) names.Add("anti-evil");
        if ((flags & ItemExtraFlags.AntiNeutral) != 0) names.Add("anti-neutral");
        if ((flags & ItemExtraFlags.NoRemove) != 0) names.Add("noremove");
        if ((flags & ItemExtraFlags.Inventory) != 0) names.Add("inventory");
        if ((flags & ItemExtraFlags.NoPurge) != 0) names.Add("nopurge");
        if ((flags & ItemExtraFlags.VisDeath) != 0) names.Add("vis_death");
        if ((flags & ItemExtraFlags.RotDeath) != 0) names.Add("rot_death");
        if ((flags & ItemExtraFlags.NoLocate) != 0) names.Add("no_locate");
        if ((flags & ItemExtraFlags.SellExtract) != 0) names.Add("sell_extract");
        if ((flags & ItemExtraFlags.BurnProof) != 0) names.Add("burn_proof");
        if ((flags & ItemExtraFlags.NoUncurse) != 0) names.Add("no_uncurse");
        if ((flags & ItemExtraFlags.NoBank) != 0) names.Add("relic");
        // An empty set reads "none" rather than an empty string.
        return names.Count == 0 ? NoFlags : string.Join(" ", names);
    }

    /// <summary>
    /// The weapon special-flag names an identify readout carries, space
    /// separated — the C <c>flag_string</c> over its
    /// <c>weapon_types</c> table.
    /// </summary>
    public static string WeaponFlagNames(WeaponType flags)
    {
        List<string> names = new List<string>();
        if ((flags & WeaponType.Flaming) != 0) names.Add("flaming");
        if ((flags & WeaponType.Frost) != 0) names.Add("frost");
        if ((flags & WeaponType.Vampiric) != 0) names.Add("vampiric");
        if ((flags & WeaponType.Sharp) != 0) names.Add("sharp");
        if ((flags & WeaponType.Vorpal) != 0) names.Add("vorpal");
        if ((flags & WeaponType.TwoHands) != 0) names.Add("two-handed");
        if ((flags & WeaponType.Shocking) != 0) names.Add("shocking");
        if ((flags & WeaponType.Poison) != 0) names.Add("poison");
        return names.Count == 0 ? NoFlags : string.Join(" ", names);
    }

    /// <summary>
    /// The container state-flag names an identify readout carries,
    /// space separated — the C <c>flag_string</c> over its
    /// <c>ofitem_flags</c> table.
    /// </summary>
    public static string ContainerFlagNames(ContainerFlags flags)
    {
        List<string> names = new List<string>();
        // The flag is spelled "closable" on the readout.
        if ((flags & ContainerFlags.Closeable) != 0) names.Add("closable");
        if ((flags & ContainerFlags.Pickproof) != 0) names.Add("pickproof");
        if ((flags & ContainerFlags.Closed) != 0) names.Add("closed");
        if ((flags & ContainerFlags.Locked) != 0) names.Add("locked");
        return names.Count == 0 ? NoFlags : string.Join(" ", names);
    }

    /// <summary>
    /// A weapon class's word on an identify readout — the C
    /// <c>flag_string(weapon_class, ...)</c> of the item's class.
    /// </summary>
    public static string WeaponClassName(WeaponClass weaponClass)
    {
        switch (weaponClass)
        {
            case WeaponClass.Exotic:  return "exotic";
            case WeaponClass.Sword:   return "sword";
            case WeaponClass.Dagger:  return "dagger";
            case WeaponClass.Spear:   return "spear/staff";
            case WeaponClass.Mace:    return "mace/club";
            case WeaponClass.Axe:     return "axe";
            case WeaponClass.Flail:   return "flail";
            case WeaponClass.Whip:    return "whip";
            case WeaponClass.Polearm: return "polearm";
            case WeaponClass.Bow:     return "bow";
            // Unlisted classes print "unknown", unlike item types, which fall back to "none".
            default:                  return "unknown";
        }
    }
}
