using System;

namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// Ban lengths as typed by an operator: a count followed by m, h, d or w,
    /// or "perm", "permanent" or "forever" for no expiry.
    /// </summary>
    public static class BanDuration
    {
        public static readonly TimeSpan Default = TimeSpan.FromHours(24);
        public static readonly TimeSpan Longest = TimeSpan.FromDays(365);

        /// <summary>True if the word is a duration.  A permanent duration
        /// comes back as null.  Lengths beyond Longest are capped.</summary>
        public static bool TryParse(string text, out TimeSpan? span)
        {
            span = null;
            if (String.IsNullOrWhiteSpace(text)) return false;
            // Lowercasing makes "3D" and "PERM" count the same as "3d" and "perm".
            text = text.Trim().ToLowerInvariant();

            if (text == "perm" || text == "permanent" || text == "forever")
                return true;

            // The last character is the unit, so "12" reads as count 1 with unit '2' and is
            // refused by the switch.
            char unit = text[text.Length - 1];
            string number = text.Substring(0, text.Length - 1);
            if (number.Length == 0) return false;

            int count;
            if (!Int32.TryParse(number, out count) || count <= 0) return false;

            switch (unit)
            {
                case 'm': span = TimeSpan.FromMinutes(count); break;
                case 'h': span = TimeSpan.FromHours(count); break;
                case 'd': span = TimeSpan.FromDays(count); break;
                // Capping comes after the switch: "60w" becomes Longest, 365 days, not 420.
                case 'w': span = TimeSpan.FromDays(count * 7); break;
                default: return false;
            }

            if (span.Value > Longest) span = Longest;
            return true;
        }

        public static string Describe(DateTime? expires)
        {
            if (expires == null) return "permanently";
            // The time is printed as it is given and labelled UTC, so callers have to pass UTC
            // times.
            return String.Format("until {0:yyyy-MM-dd HH:mm} UTC", expires.Value);
        }
    }
}
