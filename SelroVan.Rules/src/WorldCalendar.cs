using System;

namespace SelroVan.Rules;

/// <summary>
/// The world's calendar — a month is 35 days and a year is 12 months, so a
/// year is 420 game days.
/// </summary>
/// <remarks>
/// Wallclock-derived rather than counter-accumulated, on purpose: a day index
/// that is <i>read</i> off the wallclock can never drift apart from it.
/// </remarks>
public static class WorldCalendar
{
    /// <summary>The anchor every day count measures from.</summary>
    public static readonly DateTime Epoch = new(2026, 9, 5, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>Days a month turns over on.</summary>
    public const int DaysPerMonth = 35;

    /// <summary>Months a year turns over on.</summary>
    public const int MonthsPerYear = 12;

    /// <summary>Days a year turns over on (12 × 35).</summary>
    public const int DaysPerYear = DaysPerMonth * MonthsPerYear;

    /// <summary>Real seconds per game day.</summary>
    public const double SecondsPerDay = 14_400.0;

    /// <summary>
    /// Days since <see cref="Epoch"/>, measured on the wallclock — including
    /// whatever calendar jump a restored saved world carries (see <see cref="Offset"/>).
    /// </summary>
    public static long TotalDays { get; private set; }

    /// <summary>
    /// Days folded in so the calendar lands on a restored world's month.
    /// <c>0</c> on a fresh world.
    /// </summary>
    public static long Offset { get; private set; }

    /// <summary>Days since the last month turned over, <c>0 .. <see cref="DaysPerMonth"/> - 1</c>.</summary>
    public static int Day => (int)(TotalDays % DaysPerMonth);

    /// <summary>Months into the current year, <c>0 .. <see cref="MonthsPerYear"/> - 1</c>.</summary>
    public static int Month => (int)((TotalDays / DaysPerMonth) % MonthsPerYear);

    /// <summary>Years since <see cref="Epoch"/>.</summary>
    public static int Year => (int)(TotalDays / DaysPerYear);

    /// <summary>The current month's season.</summary>
    public static Season Season => SeasonOf(Month);

    /// <summary>The spoken name of the current month.</summary>
    public static string MonthName => MonthNames[Month];

    /// <summary>The twelve calendar months' own names, winter first.</summary>
    public static readonly string[] MonthNames =
    {
        "winter",
        "late winter",
        "early spring",
        "spring",
        "late spring",
        "early summer",
        "summer",
        "late summer",
        "early fall",
        "fall",
        "late fall",
        "early winter",
    };

    /// <summary>Which season a month falls in — three months each, month 0 being winter.</summary>
    public static Season SeasonOf(int month)
    {
        // Double modulo so a negative month still lands in 0 to 11.
        month = ((month % MonthsPerYear) + MonthsPerYear) % MonthsPerYear;

        // Months 11, 0 and 1 are winter, so winter wraps across the year's turn.
        if (month <= 1 || month == 11) return Season.Winter;
        if (month <= 4) return Season.Spring;
        if (month <= 7) return Season.Summer;
        return Season.Fall;
    }

    /// <summary>
    /// The day count for a wallclock — pure and pinnable, never below zero.
    /// </summary>
    public static long DaysSince(DateTime utcNow)
    {
        double seconds = (utcNow - Epoch).TotalSeconds;
        // Truncated to whole days: 14,399 seconds past the epoch is still day 0, and any time
        // before the epoch is held at 0.
        return Math.Max(0L, (long)(seconds / SecondsPerDay));
    }

    /// <summary>
    /// Bring the calendar up to the wallclock, adding the boot
    /// <see cref="Offset"/> so a restored world lands on its saved month.
    /// </summary>
    /// <returns>Whether the month changed this sync.</returns>
    public static bool Sync(DateTime utcNow)
    {
        int before = Month;
        // The offset from SteerToMonth is added every sync, so the restored month advances with
        // the wallclock.
        TotalDays = DaysSince(utcNow) + Offset;
        return Month != before;
    }

    /// <summary>Start the calendar from an exact day count — for tests, and for a boot hook with its own ideas.</summary>
    public static void SetTotalDays(long days)
    {
        TotalDays = Math.Max(0L, days);
    }

    /// <summary>
    /// Start at a month's own first day.
    /// </summary>
    public static void SetMonth(int month)
    {
        // Offset is left untouched here.
        TotalDays = ((month % MonthsPerYear) + MonthsPerYear) % MonthsPerYear * DaysPerMonth;
    }

    /// <summary>
    /// Set the calendar's <see cref="Offset"/> so it reads <paramref name="month"/>
    /// right now — how a runtime boots off a restored save: the wallclock's own
    /// days map to this calendar's month, and the jump to the saved one rides
    /// along as a constant from then on.
    /// </summary>
    /// <remarks>
    /// The jump is always <i>forward</i>, never back, so the calendar never
    /// moves a month backwards.
    /// </remarks>
    public static void SteerToMonth(int month, DateTime utcNow)
    {
        month = ((month % MonthsPerYear) + MonthsPerYear) % MonthsPerYear;

        long fromEpoch = DaysSince(utcNow);
        // Worked example: day 500 is year 1, month 2; asking for month 1 gives 455, behind 500, so
        // it moves a year on to 875 and the offset is 375.
        long wanted = fromEpoch / DaysPerYear * DaysPerYear + (long)month * DaysPerMonth;

        // Never steers backwards, so the offset is always between 0 and 419.
        if (wanted < fromEpoch)
            wanted += DaysPerYear;

        Offset = wanted - fromEpoch;
        TotalDays = wanted;
    }

    /// <summary>Epoch, and no offset — for tests, which expect the unrestored calendar.</summary>
    public static void Reset()
    {
        TotalDays = 0;
        Offset = 0;
    }
}
