/*
 * Shared enums for idle handling, room lighting, mounting errors, ride rolls, weather and seasons.
 * Each value is numbered explicitly from 0.
 */
namespace SelroVan.Rules
{
    public enum IdleStep
    {
        None = 0,
        Void = 1,
        Quit = 2,
    }

    public enum Lighting
    {
        Lit = 0,
        Torchlit = 1,
        Dark = 2,
    }

    public enum MountError
    {
        None = 0,
        MountWhat = 1,
        CannotRide = 2,
        NotRideable = 3,
        MustBeStanding = 4,
        AlreadyRidden = 5,
        AlreadyRiding = 6,
        FailedTheRoll = 7,
        NotMounted = 8,
    }

    public enum Precipitation
    {
        None = 0,
        Rain = 1,
        HeavyRain = 2,
        Snow = 3,
        Blizzard = 4,
    }

    public enum RideRoll
    {
        StayedOn = 0,
        Slipped = 1,
        ThrownOff = 2,
        Attacked = 3,
    }

    /// <summary>
    /// The seasons are numbered 0 to 3 in calendar order, from Winter to Fall.
    /// </summary>
    public enum Season
    {
        Winter = 0,
        Spring = 1,
        Summer = 2,
        Fall = 3,
    }
}
