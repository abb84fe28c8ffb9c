using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Movement;

/// <summary>
/// What each sector costs to cross and what it takes to enter. A room's cost is the classic
/// movement loss: 1 indoors, 2 in streets and fields, up to 10 in open air.
/// </summary>
public static class SectorTable
{
    /// <summary>What crossing a room of this sector costs, in moves.</summary>
    public static int Cost(SectorType sector)
    {
        switch (sector)
        {
            case SectorType.Inside: return 1;
            case SectorType.City: return 2;
            case SectorType.Field: return 2;
            case SectorType.Forest: return 3;
            case SectorType.Hills: return 4;
            case SectorType.Mountain: return 6;
            case SectorType.WaterSwim: return 4;
            case SectorType.WaterNoSwim: return 1;
            case SectorType.Unused: return 6;
            case SectorType.Air: return 10;
            case SectorType.Desert: return 6;
            case SectorType.Grass: return 2;
            case SectorType.Path: return 1;
            case SectorType.OldPath: return 2;
            case SectorType.Bridge: return 1;
            case SectorType.CampGround: return 2;
            case SectorType.Garden: return 2;
            case SectorType.Orchard: return 3;
            // A number no sector has costs as open field.
            default: return 2;
        }
    }

    /// <summary>What leaving one sector for another costs: the average of the two rooms' costs.</summary>
    public static int TransitionCost(SectorType from, SectorType to)
    {
        return (Cost(from) + Cost(to)) / 2;
    }

    /// <summary>
    /// A cost as the mover's affects change it: flying or haste halve it, slow doubles it.
    /// </summary>
    public static int ApplyAffectModifiers(int cost, AffFlags affects)
    {
        if ((affects & (AffFlags.Flying | AffFlags.Haste)) != 0) cost /= 2;
        if ((affects & AffFlags.Slow) != 0) cost *= 2;
        return cost;
    }

    /// <summary>Whether only the flying may enter: open air.</summary>
    public static bool RequiresFlight(SectorType sector) => sector == SectorType.Air;

    /// <summary>Whether the sector is water too deep to swim, which needs a boat or flight.</summary>
    public static bool RequiresBoat(SectorType sector) => sector == SectorType.WaterNoSwim;
}
