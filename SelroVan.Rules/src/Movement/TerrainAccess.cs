namespace SelroVan.Rules.Movement;

using Flags;
using Items;
using Tables;

/// <summary>
/// What a character brings to terrain that needs flight or a boat: his own flying, a boat carried, staff standing, and
/// whether he is mounted on a beast that can fly.
/// </summary>
public readonly struct TerrainAccess
{
    /// <summary>He is flying.</summary>
    public readonly bool CanFly;

    /// <summary>A boat is in his inventory.</summary>
    public readonly bool HasBoat;

    /// <summary>He is staff.</summary>
    public readonly bool IsStaff;

    /// <summary>He is riding a beast.</summary>
    public readonly bool Mounted;

    /// <summary>The beast he rides is flying.</summary>
    public readonly bool MountCanFly;

    public TerrainAccess(bool canFly, bool hasBoat, bool isStaff, bool mounted, bool mountCanFly)
    {
        CanFly = canFly;
        HasBoat = hasBoat;
        IsStaff = isStaff;
        Mounted = mounted;
        MountCanFly = mountCanFly;
    }

    /// <summary>
    /// The access who has, with the beast under him if he is riding one.
    /// </summary>
    public static TerrainAccess For(Character who)
    {
        // A null character gets default access: no flying, no boat, no staff, not mounted.
        if (who is null) return default;

        var beast = Mounts.Beast(who);
        return new TerrainAccess(
                who.IsAffectedBy(AffFlags.Flying),
                CarriesABoat(who),
                WhoList.IsStaff(who),
                beast is not null,
                beast is not null && beast.IsAffectedBy(AffFlags.Flying));
    }

    private static bool CarriesABoat(Character who)
    {
        if (who.Inventory is null) return false;

        foreach (var item in who.Inventory)
        {
            // Items with no template are skipped even when their type reads Boat.
            if (item?.Template is not null && item.Type == ItemType.Boat) return true;
        }
        return false;
    }
}
