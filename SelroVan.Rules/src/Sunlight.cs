namespace SelroVan.Rules
{
    /// <summary>
    /// Where the sun stands: <see cref="WorldClock.SunAt"/> gives one of these for each hour.
    /// </summary>
    public enum Sunlight
    {
        /// <summary>Night.</summary>
        Dark = 0,
        /// <summary>The hour of sunrise.</summary>
        Rise = 1,
        /// <summary>Daylight.</summary>
        Light = 2,
        /// <summary>The hour of sunset.</summary>
        Set = 3,
    }
}
