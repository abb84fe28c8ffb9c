using System.Collections.Generic;
using System.Text;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Items;

/// <summary>
/// The text of the two equipment-inspection commands: <c>inventory</c>,
/// which lists what the character is carrying, and <c>equipment</c>,
/// which lists what the character is using.
/// </summary>
/// <remarks>
/// Ported from <c>src/act_info.c</c> (<c>do_inventory</c>,
/// <c>do_eq</c>) and the item-description path both commands share
/// (<c>format_obj_to_char</c>, <c>show_list_to_char</c>,
/// <c>show_equip_to_char</c>).
///
/// Rendering only: the returned lines are header line first, one line
/// per item, "Nothing." when empty. Line wrapping is the caller's job,
/// as in the C.
/// </remarks>
public static class ItemListing
{
    /// <summary>
    /// The <c>where_name</c> table (C: <c>src/const.c</c>) — the text
    /// prefaced to each equipped-item line of the equipment list.
    /// </summary>
    private static readonly string[] WhereNames =
    {
        "<used as light>     ",
        "<worn on finger>    ",
        "<worn on finger>    ",
        "<worn around neck>  ",
        "<worn around neck>  ",
        "<worn on torso>     ",
        "<worn on head>      ",
        "<worn on legs>      ",
        "<worn on feet>      ",
        "<worn on hands>     ",
        "<worn on arms>      ",
        "<worn as shield>    ",
        "<worn about body>   ",
        "<worn about waist>  ",
        "<worn around wrist> ",
        "<worn around wrist> ",
        "<wielded>           ",
        "<held>              ",
        "<floating nearby>   ",
        "<secondary weapon>  ",
    };

    /// <summary>The <c>where_name</c> prefix for a wear location.</summary>
    public static string WhereName(WearLocation location) =>
        location != WearLocation.None && (int)location >= 0 && (int)location < WhereNames.Length
            ? WhereNames[(int)location]
            : "";

    /// <summary>
    /// The carried-item listing (C: <c>do_inventory</c>) — what the
    /// character holds, listed bare without locations.
    /// </summary>
    public static List<string> Inventory(Character character)
    {
        // The header is always first; "Nothing." follows for a null character or an empty
        // inventory.
        List<string> lines = new List<string> { "You are carrying:" };
        if (character == null)
        {
            lines.Add("Nothing.");
            return lines;
        }

        // Empty slots are skipped.
        int count = 0;
        foreach (Item item in character.Inventory)
        {
            // Null entries neither print nor count toward the empty check.
            if (item == null) continue;
            lines.Add(Describe(character, item));
            ++count;
        }
        if (count == 0) lines.Add("Nothing.");
        return lines;
    }

    /// <summary>
    /// The equipped-item listing (C: <c>do_eq</c>) — what the character
    /// has readied, each line prefaced with its location name.
    /// </summary>
    public static List<string> Equipment(Character character)
    {
        List<string> lines = new List<string> { "You are using:" };
        if (character == null)
        {
            lines.Add("Nothing.");
            return lines;
        }

        int count = 0;
        // Slots 0 to 19 line up with the where-name table, so every printed slot gets its prefix.
        for (int slot = 0; slot < Carrying.MaxWear; ++slot)
        {
            WearLocation location = (WearLocation)slot;
            Item item = character.WornAt(location);
            if (item == null) continue;

            lines.Add(WhereName(location) + Describe(character, item));
            ++count;
        }
        if (count == 0) lines.Add("Nothing.");
        return lines;
    }

    /// <summary>
    /// The bracketed status tags plus short description for one item.
    /// The aura and magic tags read the viewer's own detection
    /// affects; <paramref name="viewer"/> may be null, which leaves
    /// those two tags off.
    /// </summary>
    public static string Describe(Character viewer, Item item)
    {
        // Returns an empty string rather than null for items that cannot be described.
        if (item == null) return "";
        ItemTemplate template = item.Template;
        if (template == null) return "";

        // Invis tagged outright, bless tagged on detect good, magic
        // tagged on detect magic, then the glow, dark and hum tags.
        StringBuilder text = new StringBuilder();
        if ((template.ExtraFlags & ItemExtraFlags.Invis) != 0)
            text.Append("(Invis) ");
        // Aura and magic tags need a viewer with the matching detection; a null viewer leaves them
        // off.
        if (viewer != null && viewer.IsAffectedBy(AffFlags.DetectGood)
            && (template.ExtraFlags & ItemExtraFlags.Bless) != 0)
            text.Append("(Blue Aura) ");
        if (viewer != null && viewer.IsAffectedBy(AffFlags.DetectMagic)
            && (template.ExtraFlags & ItemExtraFlags.Magic) != 0)
            text.Append("(Magical) ");
        if ((template.ExtraFlags & ItemExtraFlags.Glow) != 0) text.Append("(Glowing) ");
        if ((template.ExtraFlags & ItemExtraFlags.Unglow) != 0) text.Append("(Black) ");
        if ((template.ExtraFlags & ItemExtraFlags.Hum) != 0) text.Append("(Humming) ");

        // An empty description falls back to the keyword.
        text.Append(!string.IsNullOrEmpty(item.ShortDescription)
            ? item.ShortDescription
            : template.Name);
        return text.ToString();
    }
}
