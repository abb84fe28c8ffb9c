/*
 * Applies a god's sky command to the shared weather, clock and calendar, and returns a report
 * line, or the usage text for anything it can't read. Sky tries the first word as snow, hour, a
 * sky name and then a season name, in that order. Each accepted change is followed by Report, so
 * the caller sees the new state.
 */
using System;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// Godly control over the sky. No sockets here: results are strings for
    /// the shell to send, and the behaviours are plain functions over
    /// Weather/WorldClock/WorldCalendar.
    /// </summary>
    public static class SkyVerb
    {
        // Pressure chosen per sky: cloudless is high, lightning is low.
        private static readonly int[] Pressures = { 1035, 1000, 985, 965 };

        public const string Usage =
            "Syntax: sky <cloudless|cloudy|raining|lightning|winter|spring|summer|fall> " +
            "or sky hour <0-23> or sky snow <0-100>";

        public static string Sky(string argument)
        {
            string[] parts = (argument ?? "").Trim().ToLowerInvariant()
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return Report();

            if (parts[0] == "snow")
            {
                // A cover that isn't a number or falls outside 0 to 100 gives the usage text and
                // changes nothing.
                if (parts.Length < 2 || !int.TryParse(parts[1], out int cover) || cover < 0 || cover > 100)
                    return Usage;
                Weather.SetSnowCover(cover);
                return Report();
            }

            if (parts[0] == "hour")
            {
                if (parts.Length < 2 || !int.TryParse(parts[1], out int hour) || hour < 0 || hour > 23)
                    return Usage;
                WorldClock.SetHour(hour);
                return Report();
            }

            // Enum.TryParse also accepts numeric strings, so IsDefined turns away values that
            // match no sky. The pressure is looked up by the sky's numeric value, and the change
            // is set to 0.
            if (Enum.TryParse(parts[0], true, out Sky sky) && Enum.IsDefined(typeof(Sky), sky))
            {
                Weather.Set(sky, Pressures[(int)sky], 0);
                return Report();
            }

            if (Enum.TryParse(parts[0], true, out Season season) && Enum.IsDefined(typeof(Season), season))
            {
                // A season is set by steering the calendar to its first month, for example summer
                // to month 5.
                WorldCalendar.SteerToMonth(FirstMonthOf(season), DateTime.UtcNow);
                return Report();
            }

            return Usage;
        }

        /// <summary>The first month of a season: 2, 5, 8, or 0 for winter.</summary>
        public static int FirstMonthOf(Season season)
        {
            switch (season)
            {
                case Season.Spring: return 2;
                case Season.Summer: return 5;
                case Season.Fall: return 8;
                default: return 0; // Winter
            }
        }

        /// <summary>
        /// The change is printed with an explicit sign, for example +3 or -2, and zero as plain 0.
        /// </summary>
        public static string Report() =>
            $"The sky is {Weather.Sky.ToString().ToLowerInvariant()} at {Weather.Pressure} mmHg, " +
            $"change {Weather.Change:+0;-0;0}; " +
            $"{Weather.Precipitation.ToString().ToLowerInvariant()} is falling, " +
            $"snow cover {Weather.SnowCover}. " +
            $"It is hour {WorldClock.Hour} of day {WorldCalendar.Day}, " +
            $"season of {WorldCalendar.MonthName} ({WorldCalendar.Season.ToString().ToLowerInvariant()}).";
    }
}
