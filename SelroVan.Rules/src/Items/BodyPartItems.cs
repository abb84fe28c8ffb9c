namespace SelroVan.Rules.Items;

using SelroVan.Rules;
using SelroVan.Rules.Flags;

/// <summary>
/// Catalogue templates for the body parts a corpse can leave behind: head, heart, arm, leg,
/// guts and brains. These are ordinary, reusable templates — the head is trash, the rest are
/// food — registered once before use:
/// <code>
/// BodyPartItems.RegisterAll();
/// </code>
/// </summary>
public static class BodyPartItems
{
    /// <summary>The severed head.</summary>
    public const int SeveredHeadVnum = 12;

    /// <summary>The torn-out heart.</summary>
    public const int TornHeartVnum = 13;

    /// <summary>The sliced-off arm.</summary>
    public const int SlicedArmVnum = 14;

    /// <summary>The sliced-off leg.</summary>
    public const int SlicedLegVnum = 15;

    /// <summary>The guts — the one poisoned part.</summary>
    public const int GutsVnum = 16;

    /// <summary>The brains.</summary>
    public const int BrainsVnum = 17;

    /// <summary>Registers every row of <see cref="All"/> with <see cref="ItemCatalog"/> whose
    /// vnum the catalogue does not already hold.</summary>
    public static void RegisterAll()
    {
        // Templates are rebuilt on every call, but only vnums the catalogue does not already hold
        // are registered.
        foreach (var row in All())
        {
            // An entry already in the catalogue under one of these vnums is kept and never
            // replaced, so calling this twice does nothing the second time.
            if (!ItemCatalog.TryGet(row.Vnum, out _)) ItemCatalog.Register(row);
        }
    }

    /// <summary>Every part a corpse can carry out, in order: head, heart,
    /// arm, leg, guts, brains.</summary>
    public static readonly int[] Vnums = { SeveredHeadVnum, TornHeartVnum, SlicedArmVnum,
                                           SlicedLegVnum, GutsVnum, BrainsVnum };

    /// <summary>
    /// Each call builds new template objects; nothing is cached here.
    /// </summary>
    private static ItemTemplate[] All() => new[]
    {
        Part(SeveredHeadVnum, "head", "the head of %s",
            ItemType.Trash, 50, nourishHours: 0),
        Part(TornHeartVnum, "heart", "the heart of %s",
            ItemType.Food, 20, fullHours: GutsVnum, nourishHours: GutsVnum),
        Part(SlicedArmVnum, "arm", "the arm of %s",
            ItemType.Food, 50, fullHours: 20, nourishHours: 20),
        Part(SlicedLegVnum, "leg", "the leg of %s",
            ItemType.Food, 50, fullHours: 20, nourishHours: 20),
        Part(GutsVnum, "guts entrails", "the guts of %s",
            ItemType.Food, 20, fullHours: 5, nourishHours: 5, poisoned: true),
        Part(BrainsVnum, "brains brain", "the brains of %s",
            ItemType.Food, 20, fullHours: 10, nourishHours: 10),
    };

    /// <summary>
    /// Every part has the Take wear bit, no extra flags, level 0, cost 0 and condition 25; only
    /// name, type, weight, hours and poison vary.
    /// </summary>
    private static ItemTemplate Part(int vnum, string name, string shortDescription,
                                      ItemType type, int weight, int fullHours = 0,
                                      int nourishHours = 0, bool poisoned = false)
        => new()
        {
            Vnum = vnum,
            Name = name,
            ShortDescription = shortDescription,
            Type = type,
            ExtraFlags = ItemExtraFlags.None,   // not Unique
            WearFlags = WearFlags.Take,
            Level = 0,
            Weight = weight,
            Cost = 0,
            Condition = 25,
            FullHours = fullHours,
            NourishHours = nourishHours,
            Poisoned = poisoned,
        };
}
