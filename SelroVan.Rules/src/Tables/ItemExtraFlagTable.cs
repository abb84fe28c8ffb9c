/*
 * Maps item extra flag tokens to ItemExtraFlags values, with a settable marker that is true on all
 * 25 rows. The token is what appears as text and the flag is what code tests, and the two do not
 * always share a name.
 */
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Tables;

public struct ItemExtraFlagInfo
{
    /// <summary>
    /// This is the token as written in text, so match by this field and not by the enum member's
    /// name.
    /// </summary>
    public string name;
    public ItemExtraFlags flag;
    public bool settable;

    public ItemExtraFlagInfo(string name, ItemExtraFlags flag, bool settable)
    {
        this.name = name;
        this.flag = flag;
        this.settable = settable;
    }
}

public static class ItemExtraFlagTable
{
    /// <summary>
    /// Two tokens differ from their flags: "dark" maps to ItemExtraFlags.Unglow and "relic" to
    /// ItemExtraFlags.NoBank. Renaming either side therefore needs the other checked here. The
    /// "magic" token here is unrelated to the "magic" row in the damage flag table.
    /// </summary>
    public static readonly ItemExtraFlagInfo[] All = new ItemExtraFlagInfo[]
    {
        new ItemExtraFlagInfo("glow", ItemExtraFlags.Glow, true),
        new ItemExtraFlagInfo("hum", ItemExtraFlags.Hum, true),
        new ItemExtraFlagInfo("dark", ItemExtraFlags.Unglow, true),
        new ItemExtraFlagInfo("lock", ItemExtraFlags.Lock, true),
        new ItemExtraFlagInfo("evil", ItemExtraFlags.Evil, true),
        new ItemExtraFlagInfo("invis", ItemExtraFlags.Invis, true),
        new ItemExtraFlagInfo("magic", ItemExtraFlags.Magic, true),
        new ItemExtraFlagInfo("nodrop", ItemExtraFlags.NoDrop, true),
        new ItemExtraFlagInfo("bless", ItemExtraFlags.Bless, true),
        new ItemExtraFlagInfo("antigood", ItemExtraFlags.AntiGood, true),
        new ItemExtraFlagInfo("antievil", ItemExtraFlags.AntiEvil, true),
        new ItemExtraFlagInfo("antineutral", ItemExtraFlags.AntiNeutral, true),
        new ItemExtraFlagInfo("noremove", ItemExtraFlags.NoRemove, true),
        new ItemExtraFlagInfo("inventory", ItemExtraFlags.Inventory, true),
        new ItemExtraFlagInfo("nopurge", ItemExtraFlags.NoPurge, true),
        new ItemExtraFlagInfo("rotdeath", ItemExtraFlags.RotDeath, true),
        new ItemExtraFlagInfo("visdeath", ItemExtraFlags.VisDeath, true),
        new ItemExtraFlagInfo("relic", ItemExtraFlags.NoBank, true),
        new ItemExtraFlagInfo("nonmetal", ItemExtraFlags.NonMetal, true),
        new ItemExtraFlagInfo("nolocate", ItemExtraFlags.NoLocate, true),
        new ItemExtraFlagInfo("meltdrop", ItemExtraFlags.MeltDrop, true),
        new ItemExtraFlagInfo("hadtimer", ItemExtraFlags.HadTimer, true),
        new ItemExtraFlagInfo("sellextract", ItemExtraFlags.SellExtract, true),
        new ItemExtraFlagInfo("burnproof", ItemExtraFlags.BurnProof, true),
        new ItemExtraFlagInfo("nouncurse", ItemExtraFlags.NoUncurse, true)
    };
}
