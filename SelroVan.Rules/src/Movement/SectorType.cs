namespace SelroVan.Rules.Movement;

/// <summary>
/// The ground underfoot. An area file gives each room a sector by number, and the rules cast that
/// number to this, so the classic sectors keep their numbers, 0 to 10. The walk grid names finer
/// land kinds as well: <see cref="Field"/> and <see cref="Forest"/> are the classic ones, its
/// shallow and deep water are the swimmable and the boat-only water, and its other kinds follow
/// the classic numbers.
/// </summary>
public enum SectorType
{
    /// <summary>Indoors: the night does not darken it.</summary>
    Inside = 0,
    /// <summary>Streets: the night does not darken them.</summary>
    City = 1,
    Field = 2,
    Forest = 3,
    Hills = 4,
    Mountain = 5,
    /// <summary>Water that can be swum.</summary>
    WaterSwim = 6,
    /// <summary>Water that needs a boat.</summary>
    WaterNoSwim = 7,
    /// <summary>The classic number 8, which no sector uses.</summary>
    Unused = 8,
    /// <summary>Open air: only the flying may enter.</summary>
    Air = 9,
    Desert = 10,

    /// <summary>The walk grid's shallow water: the same ground as <see cref="WaterSwim"/>.</summary>
    WaterShallow = WaterSwim,
    /// <summary>The walk grid's deep water: the same ground as <see cref="WaterNoSwim"/>.</summary>
    WaterDeep = WaterNoSwim,
    /// <summary>Open grassland, the walk grid's default ground.</summary>
    Grass = 11,
    Path = 12,
    /// <summary>A path fallen out of use.</summary>
    OldPath = 13,
    Bridge = 14,
    CampGround = 15,
    Garden = 16,
    Orchard = 17,
}
