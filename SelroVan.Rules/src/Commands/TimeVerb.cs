namespace SelroVan.Rules.Commands;
public static class TimeVerb
{
    /// <summary>
    /// Any value other than Rise, Light or Set reads as dark, so a new Sunlight member falls to "it
    /// is dark" until it gets its own case.
    /// </summary>
    public static string SkyOf(Sunlight sun)
    {
        switch (sun)
        {
            case Sunlight.Rise: return "the sun is rising";
            case Sunlight.Light: return "the sun is up";
            case Sunlight.Set: return "the sun is setting";
            default: return "it is dark";
        }
    }

    /// <summary>The twelve-hour reading of the hour, with midnight and noon as 12.</summary>
    public static int TwelveHour(int hour)
    {
        // Hour 0 and hour 12 both leave 0 and read as 12; hour 13 reads as 1, hour 23 as 11.
        var reading = hour % 12;
        return reading == 0 ? 12 : reading;
    }

    /// <summary>True for the hours read as in the afternoon.</summary>
    public static bool IsAfternoon(int hour) => hour >= 12;

    /// <summary>The name of the hour, as the TIME command reports it.</summary>
    public static string Time()
    {
        var hour = WorldClock.Hour;
        // Noon, hour 12, counts as pm and midnight, hour 0, as am.
        var period = IsAfternoon(hour) ? "pm" : "am";
        return $"It is {TwelveHour(hour)} o'clock {period}, " +
               $"and {SkyOf(WorldClock.Sun)}.";
    }
}
