namespace SelroVan.Rules.Movement;

/// <summary>
/// What a step costs in stamina: the sector transition's cost, adjusted for the walker's affects and the weather, counted in
/// sevenths of a move.
/// </summary>
public static class MovementCost
{
    /// <summary>
    /// Moves are counted in sevenths: a raw room cost of 7 is one whole move.
    /// </summary>
    public const int PerTileDivisor = 7;

    /// <summary>A step never costs less than this.</summary>
    public const int Minimum = 1;

    /// <summary>What leaving from into to costs, in whole moves, never less than <see cref="Minimum"/>.</summary>
    public static int PerTile(SectorType from, SectorType to, Flags.AffFlags affects,
            Precipitation weather = Precipitation.None)
    {
        // Multiplied before dividing, so a raw cost of 5 with a weather multiplier of 2 gives 10 /
        // 7 = 1 rather than 5 / 7 × 2 = 0.
        var tiles = SectorTable.ApplyAffectModifiers(SectorTable.TransitionCost(from, to), affects)
                * WeatherEffects.TravelMultiplier(weather, affects) / PerTileDivisor;
        // Even a cost that divides down to zero still takes one move.
        return tiles >= Minimum ? tiles : Minimum;
    }

    /// <summary>
    /// The raw cost of leaving from into to, before the divisor and without a floor.
    /// </summary>
    public static int PerRoom(SectorType from, SectorType to, Flags.AffFlags affects,
            Precipitation weather = Precipitation.None)
    {
        return SectorTable.ApplyAffectModifiers(SectorTable.TransitionCost(from, to), affects)
            * WeatherEffects.TravelMultiplier(weather, affects);
    }

    /// <summary>
    /// One step's charge: what is owed so far plus the room's raw cost, split into whole moves to deduct now and a remainder
    /// carried to the next step.
    /// </summary>
    /// <returns>The whole moves to deduct now; <paramref name="stillOwed"/> is what is left over, under 7.</returns>
    public static int Charge(SectorType from, SectorType to, Flags.AffFlags affects, int owed, out int stillOwed,
            Precipitation weather = Precipitation.None)
    {
        // A negative carry is dropped rather than refunded.
        if (owed < 0) owed = 0;
        var total = owed + PerRoom(from, to, affects, weather);
        if (total < 0) total = 0;

        // For example, owed 3 plus a raw cost of 12 totals 15, charging 2 moves now and carrying 1
        // to the next step.
        stillOwed = total % PerTileDivisor;
        return total / PerTileDivisor;
    }

    /// <summary>
    /// Where a walker's moves come from: the character checked, the one charged, and the affects that price the step.
    /// </summary>
    public readonly struct Payer
    {
        public readonly Character CheckedAgainst;
        public readonly Character Charged;
        public readonly Flags.AffFlags Affects;

        public Payer(Character checkedAgainst, Character charged, Flags.AffFlags affects)
        {
            CheckedAgainst = checkedAgainst;
            Charged = charged;
            Affects = affects;
        }

        /// <summary>The stamina there is to spend, or -1 when there is no one to check against.</summary>
        public int Budget => CheckedAgainst is null ? -1 : CheckedAgainst.Stamina;
    }

    /// <summary>
    /// The payer for whoever is on the move: the beast a walker is riding, checked with no one charged and with the beast's
    /// affects, or else the walker himself.
    /// </summary>
    public static Payer PayerFor(Character walker)
    {
        if (walker is null) return default;

        var beast = Mounts.Beast(walker);
        // A rider's beast is checked with no one charged, so nothing is deducted from the rider on
        // a step made while riding.
        return beast is not null
            ? new Payer(beast, null, beast.AffectedBy)
            : new Payer(walker, walker, walker.AffectedBy);
    }
}
