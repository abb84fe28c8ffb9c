using SelroVan.Rules.Movement;

namespace SelroVan.Rules
{
    /// <summary>
    /// The game's clock: a twenty-four-hour day whose hour decides the sunlight.
    /// An hour lasts 35 seconds, so a day is 840. The clock starts at hour 7.
    /// </summary>
    public static class WorldClock
    {
        /// <summary>How long an hour lasts, in seconds.</summary>
        public const float SecondsPerHour = 35f;

        public const int HoursPerDay = 24;
        /// <summary>
        /// 35 * 24 = 840 seconds.
        /// </summary>
        public const float SecondsPerDay = SecondsPerHour * HoursPerDay;

        public const int SunriseHour = 6;
        public const int DaylightHour = SunriseHour + 1;
        public const int SunsetHour = 17;
        public const int NightfallHour = SunsetHour + 1;

        /// <summary>
        /// Always kept within 0 to 23 by Advance and SetHour.
        /// </summary>
        public static int Hour { get; private set; } = DaylightHour;
        public static Sunlight Sun => SunAt(Hour);

        /// <summary>Night is the direction: no sun.</summary>
        public static bool IsNight => Sun == Sunlight.Dark;

        /// <summary>
        /// Moves the clock on one hour, wrapping at midnight. True when the sunlight changed.
        /// </summary>
        public static bool Advance()
        {
            Sunlight before = Sun;
            // Wraps 23 to 0.
            Hour = (Hour + 1) % HoursPerDay;
            // Compared against the light before the step, so it is true only on hours 6, 7, 17 and
            // 18.
            return Sun != before;
        }

        /// <summary>
        /// Exactly one of the four states is current for an hour of the day:
        /// sunrise at 6, daylight from 7, sunset at 17, and dark otherwise.
        /// </summary>
        public static Sunlight SunAt(int hour)
        {
            // Double modulo keeps negatives in range: -1 becomes 23.
            hour = ((hour % HoursPerDay) + HoursPerDay) % HoursPerDay;
            if (hour == SunriseHour) return Sunlight.Rise;
            if (hour == SunsetHour) return Sunlight.Set;
            // Hours 7 to 16 are daylight; 18 to 5 are dark.
            if (hour >= DaylightHour && hour < SunsetHour) return Sunlight.Light;
            // Only Dark counts as night, so sunrise and sunset are neither night nor daylight.
            return Sunlight.Dark;
        }

        /// <summary>Sets the hour, wrapped into the day: for the immortal command and for tests.</summary>
        public static void SetHour(int hour)
            => Hour = ((hour % HoursPerDay) + HoursPerDay) % HoursPerDay;

        /// <summary>
        /// The line announced when the sunlight changes to <paramref name="sun"/>.
        /// </summary>
        public static string AnnouncementFor(Sunlight sun) => sun switch
        {
            Sunlight.Rise => "The night gives way as the sun peaks over the mountains.",
            Sunlight.Light => "The day has begun.",
            Sunlight.Set => "The sun slowly disappears in the west.",
            _ => "The night has begun.",
        };

        /// <summary>For tests: the start of the game.</summary>
        public static void Reset() => Hour = DaylightHour;
    }
}
