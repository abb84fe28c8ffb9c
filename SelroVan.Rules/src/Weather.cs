using System;

namespace SelroVan.Rules;

/// <summary>
/// The sky's phase, which drives travel and effects.
/// </summary>
public enum Sky
{
    /// <summary>No cloud, no weather working.</summary>
    Cloudless,

    /// <summary>Cloud cover without precipitation.</summary>
    Cloudy,

    /// <summary>Cloud cover that has begun to fall — rain, or snow in winter.</summary>
    Raining,

    /// <summary>The next step past raining: lightning and the heavy precipitation.</summary>
    Lightning,
}

/// <summary>
/// The world's weather — a pressure walked one tick at a time, a sky read off
/// it, and a snow cover that builds and melts with the seasons.
/// </summary>
public static class Weather
{
    /// <summary>The lowest pressure the walk reaches.</summary>
    public const int MinPressure = 960;

    /// <summary>The highest pressure the walk reaches.</summary>
    public const int MaxPressure = 1040;

    /// <summary>
    /// The largest change one tick may carry, either way.
    /// </summary>
    public const int MaxChange = 12;

    /// <summary>
    /// Snow cover added per tick while snowing.
    /// </summary>
    public const int SnowPerHour = 5;

    /// <summary>Snow cover added per tick in a blizzard.</summary>
    public const int BlizzardPerHour = 10;

    /// <summary>Snow cover melted per winter tick with nothing falling.</summary>
    public const int WinterMeltPerHour = 1;

    /// <summary>Snow cover melted per tick with nothing falling outside winter.</summary>
    public const int ThawPerHour = 6;

    /// <summary>The current pressure in millibars.</summary>
    public static int Pressure { get; private set; } = 1020;

    /// <summary>The current phase.</summary>
    public static Sky Sky { get; private set; } = Sky.Cloudless;

    /// <summary>The last tick's change, carried into the next.</summary>
    public static int Change { get; private set; }

    /// <summary>The snow cover, a percentage.</summary>
    public static int SnowCover { get; private set; }

    /// <summary>
    /// Whether anything is falling at all: the two precipitating phases, in every season.
    /// </summary>
    public static bool IsRaining => Sky >= Sky.Raining;

    /// <summary>
    /// What is falling over an outdoor sector in the current season.
    /// </summary>
    public static Precipitation Precipitation => PrecipitationOf(Sky, WorldCalendar.Season);

    /// <summary>What sky and season together fall.</summary>
    public static Precipitation PrecipitationOf(Sky sky, Season season)
    {
        // Only winter turns falling weather into snow; the other three seasons give rain.
        bool winter = season == Season.Winter;

        switch (sky)
        {
            case Sky.Raining: return winter ? Precipitation.Snow : Precipitation.Rain;
            case Sky.Lightning: return winter ? Precipitation.Blizzard : Precipitation.HeavyRain;
            default: return Precipitation.None;
        }
    }

    /// <summary>
    /// Bring the weather up for a month.
    /// </summary>
    /// <remarks>
    /// The pressure is <see cref="MinPressure"/> plus a range by month, and then
    /// the sky is read off it: lightning at or below 980, raining at or below 1000,
    /// cloudy at or below 1020, clear otherwise. No tick runs, and no message fires.
    /// </remarks>
    public static void Boot(int month, IRandomSource random)
    {
        Change = 0;
        // MaxChange, 12, doubles as the top of the month range, so months 7 to 12 roll 961–1009
        // and the rest 961–1039.
        Pressure = MinPressure + (month >= 7 && month <= MaxChange
            ? random.Range(1, 50)
            : random.Range(1, 80));

        // Thresholds are read top down, so 980 exactly is lightning, not rain.
        if (Pressure <= 980) { Sky = Sky.Lightning; return; }
        if (Pressure <= 1000) { Sky = Sky.Raining; return; }
        if (Pressure <= 1020) { Sky = Sky.Cloudy; return; }
        Sky = Sky.Cloudless;
    }

    /// <summary>
    /// One tick of the walk and of the two reads it drives.
    /// </summary>
    /// <param name="month">The current calendar month, which picks the walk's sense and the message bucket.</param>
    /// <param name="random">The flip and the rolls.</param>
    /// <returns>The line for the transition the tick made, or <c>null</c>.</returns>
    public static string? Update(int month, IRandomSource random)
    {
        // Months 9 to 12 pull the pressure towards 985; every other month pulls it towards 1015.
        bool lateYear = month >= 9 && month <= 12;

        int diff = lateYear
            ? (Pressure > 985 ? -2 : 2)
            : (Pressure > 1015 ? -2 : 2);

        // Change accumulates across ticks rather than being rolled fresh: a pull of ±2 to ±8, plus
        // two 2d6 rolls cancelling to within ±10.
        Change += diff * random.Dice(1, 4) + random.Dice(2, 6) - random.Dice(2, 6);
        // The change is clamped before it is added, so one tick moves pressure by at most 12 in
        // either direction.
        Change = Math.Max(Change, -MaxChange);
        Change = Math.Min(Change, MaxChange);
        Pressure += Change;
        Pressure = Math.Max(Pressure, MinPressure);
        Pressure = Math.Min(Pressure, MaxPressure);

        // Snow builds from the sky as it was before this tick's transition.
        Accumulate(WorldCalendar.SeasonOf(month));

        // Message buckets are not the same as seasons: month 11 is winter by SeasonOf but bucket
        // 4.
        int bucket = BucketOf(month);

        switch (Sky)
        {
            case Sky.Cloudless:
                // Below 990 clouds always form; from 990 to 1009 they form one tick in four.
                if (Pressure < 990 || (Pressure < 1010 && random.Bits(2) == 0))
                {
                    Sky = Sky.Cloudy;
                    return CloudsForm[bucket];
                }

                return null;

            case Sky.Cloudy:
                if (Pressure < 970 || (Pressure < 990 && random.Bits(2) == 0))
                {
                    Sky = Sky.Raining;
                    return RainBegins[bucket];
                }

                // Cloud turning to rain is checked first, so a tick only moves one step.
                if (Pressure > 1030 && random.Bits(2) == 0)
                {
                    Sky = Sky.Cloudless;
                    return CloudsClear[bucket];
                }

                return null;

            case Sky.Raining:
                if (Pressure < 970 && random.Bits(2) == 0)
                {
                    Sky = Sky.Lightning;
                    return StormBegins[bucket];
                }

                if (Pressure > 1030 || (Pressure > 1010 && random.Bits(2) == 0))
                {
                    Sky = Sky.Cloudy;
                    return RainStops[bucket];
                }

                return null;

            // Lightning steps down only to raining, never straight to clear.
            default:
                if (Pressure > 1010 || (Pressure > 990 && random.Bits(2) == 0))
                {
                    Sky = Sky.Raining;
                    return StormPasses[bucket];
                }

                return null;
        }
    }

    /// <summary>
    /// One tick's natural accumulation of snow cover: what is falling adds,
    /// a winter tick with nothing falling melts a little, the other three seasons
    /// thaw a lot — clamped at 0 and 100.
    /// </summary>
    private static void Accumulate(Season season)
    {
        Precipitation falling = PrecipitationOf(Sky, season);

        // Any falling rain, like nothing falling, melts rather than adds: 1 a winter tick, 6 in
        // the other seasons.
        int step = falling switch
        {
            Precipitation.Blizzard => BlizzardPerHour,
            Precipitation.Snow => SnowPerHour,
            _ => season == Season.Winter ? -WinterMeltPerHour : -ThawPerHour,
        };

        // A blizzard at 95 gives 100, not 105.
        SnowCover = Math.Max(0, Math.Min(100, SnowCover + step));
    }

    /// <summary>Pin the snow cover, clamped at 0 and 100.</summary>
    public static void SetSnowCover(int cover)
    {
        SnowCover = Math.Max(0, Math.Min(100, cover));
    }

    /// <summary>
    /// A nudge on the walk's change.
    /// </summary>
    public static void Influence(int delta)
    {
        // Unclamped here; the next Update clamps it before it touches pressure.
        Change += delta;
    }

    /// <summary>
    /// One sentence for the sky in the current season.
    /// </summary>
    public static string Describe()
    {
        return Describe(WorldCalendar.Season, Sky, Change);
    }

    /// <summary>What the sky says about itself — <see cref="Describe()"/>'s pure core.</summary>
    public static string Describe(Season season, Sky sky, int change)
    {
        // Four skies per season; this relies on Season's values running 0 to 3 in the order Looks
        // is laid out.
        string[] look = Looks[(int)season * 4 + (int)sky];
        // A change of zero reads as rising.
        return look[0] + " " + (change >= 0 ? look[1] : look[2]);
    }

    /// <summary>
    /// Set the live values outright, with the pressure clamped — what a store
    /// restoring a saved world does, and what a test sets its case up with.
    /// </summary>
    public static void Set(Sky sky, int pressure = 1000, int change = 0)
    {
        Sky = sky;
        // Only pressure is clamped; the change is stored as given.
        Pressure = Math.Max(MinPressure, Math.Min(MaxPressure, pressure));
        Change = change;
    }

    /// <summary>Back to the game's own starting conditions — direct, no transition narrated.</summary>
    public static void Reset()
    {
        Set(Sky.Cloudless, 1020, 0);
        SnowCover = 0;
    }

    /// <summary>
    /// Which of the five message buckets a month falls in.
    /// </summary>
    private static int BucketOf(int month)
    {
        // Negative months wrap as well: −1 gives 11, which is bucket 4.
        month = ((month % 12) + 12) % 12;

        if (month <= 1) return 0;   // winter
        if (month <= 4) return 1;   // spring
        if (month <= 7) return 2;   // summer
        if (month <= 10) return 3;  // fall
        return 4;                   // the year's end into winter
    }

    /// <summary>The line when clouds form, by bucket.</summary>
    private static readonly string[] CloudsForm =
    {
        "Clouds begin to form in the winter sky.",
        "Billowing clouds have started to take shape.",
        "Dark clouds roll in from the east.",
        "Leaves fall from the trees as clouds move overhead.",
        "Clouds begin to form in the winter sky.",
    };

    /// <summary>The line when precipitation begins, by bucket.</summary>
    private static readonly string[] RainBegins =
    {
        "Snow begins to silently fall from the sky.",
        "A light spring rain begins.",
        "A cool summer rain starts to pour from the sky.",
        "A cold rain begins to fall.",
        "Snow begins to silently fall from the sky.",
    };

    /// <summary>The line when the clouds clear, by bucket.</summary>
    private static readonly string[] CloudsClear =
    {
        "The clouds head eastward in the winter sky.",
        "The clouds roll away to the north in the sky.",
        "Strange shaped clouds float away high above.",
        "A cool fall wind blows the clouds to the west.",
        "The sky clears up.",
    };

    /// <summary>The line when a storm begins, by bucket.</summary>
    private static readonly string[] StormBegins =
    {
        "The temperature drops as it starts to snow heavily, a blizzard is forming.",
        "Lightning can be seen in the sky as it starts to hail.",
        "Lightning appears on the horizon as the summer rain pounds the earth.",
        "It starts to rain hard as lightning strikes at the lands.",
        "The temperature drops as it starts to snow heavily, a blizzard is forming.",
    };

    /// <summary>The line when precipitation stops, by bucket.</summary>
    private static readonly string[] RainStops =
    {
        "Light breaks in the sky as it stops snowing.",
        "A light spring rain stops.",
        "The cool summer rain stops.",
        "The icy raining subsides.",
        "It stops snowing.",
    };

    /// <summary>The line when a storm passes, by bucket.</summary>
    private static readonly string[] StormPasses =
    {
        "The blizzard passes as the snow continues to fall.",
        "The hail turns into softer rain.",
        "The lightning dissappears from the sky.",
        "The lightning has stopped but the rain continues to pour.",
        "The blizzard passes as the snow continues to fall.",
    };

    /// <summary>
    /// The sky's look, indexed by <c>season * 4 + sky</c>. Each three is the
    /// current line, then the line for a rising change and for a falling one.
    /// </summary>
    private static readonly string[][] Looks =
    {
        new[] { "The sky is crystal clear.", "The winter wind is calm and serene.", "A bitter winter wind blows in from the north." },
        new[] { "The clouds form strange shapes in the sky.", "The clouds move slowly northward.", "The temperature is dropping." },
        new[] { "Snow falls softly over the lands.", "The wind blows drifts of snow across the way.", "There seems to be no end to the snow." },
        new[] { "Heavy snow falls and has formed a blizzard!", "Slivers of light barely penetrate the heavy downpour.", "The howling wind blows snow into walls of ice." },
        new[] { "Not a cloud in the sky.", "More snow melts as summer approaches.", "The lands beg for moisture." },
        new[] { "Clouds have formed high above.", "The clouds seem to be clearing.", "The snow melts into atmospheric moisture." },
        new[] { "It is raining lightly.", "The ground soaks up the water.", "The lands are in need of the spring rains." },
        new[] { "It is hailing, lightning can be seen in the sky.", "The hail bounces lightly on the ground.", "Nothing stirs during the downpour." },
        new[] { "The summer sky is clear.", "Warm winds blow softly through the kingdom.", "Clouds are forming on the horizon." },
        new[] { "Clouds have taken residence above you.", "The wind moves them into strange shapes.", "They are scarred by heavy moisture." },
        new[] { "Rain blankets the lands.", "Water droplets form puddles on the ground.", "The clouds have not finished there downpour yet." },
        new[] { "The summer sky is lit up by flashes of lightning.", "Thunder booms overhead.", "A crack of thunder rumbles above your head." },
        new[] { "The fall sky is clear.", "Leaves fall softly from the trees.", "A gust of wind picks up pace." },
        new[] { "Large clouds drift high above.", "The lands are preparing for winter.", "A cold wind bites at your neck." },
        new[] { "A fall rain is pouring from the sky.", "The temperature seems stable.", "The rain begins to feel colder. The sky is getting darker." },
        new[] { "Lightning lights up the sky as hail pounds the ground.", "Bits of ice bite at your equipment.", "The temperature seems to be dropping." },
    };
}
