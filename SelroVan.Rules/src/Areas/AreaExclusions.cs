using System.Collections.Generic;
using System.Globalization;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// Rooms that are not loaded, by vnum.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Nothing is excluded by default: every entry here is a line somebody
    /// put there.
    /// </para>
    /// <para>
    /// Read from <c>exclude.lst</c>.
    /// </para>
    /// </remarks>
    public static class AreaExclusions
    {
        /// <summary>
        /// The file, beside the <c>.are</c> files.
        /// </summary>
        public const string FileName = "exclude.lst";

        /// <summary>
        /// How many entries, single vnums and ranges, are held.
        /// </summary>
        public static int Count => single.Count + ranges.Count;

        /// <summary>
        /// Drops every exclusion.
        /// </summary>
        public static void Clear()
        {
            // Read only adds entries, so call this first to reload from scratch instead of piling
            // a second read on top.
            single.Clear();
            ranges.Clear();
        }

        /// <summary>
        /// Whether a vnum is excluded.
        /// </summary>
        public static bool Excludes(int vnum)
        {
            // Single vnums are checked by set lookup first; ranges are then scanned one by one,
            // and they may overlap.
            if (single.Contains(vnum)) return true;
            foreach ((int from, int to) in ranges)
            {
                if (vnum >= from && vnum <= to) return true;
            }

            return false;
        }

        /// <summary>
        /// Reads exclusions from text: one vnum or an inclusive
        /// <c>low-high</c> range per line, and a <c>#</c> begins a comment.
        /// </summary>
        /// <param name="problems">Any line that could not be read is named here.</param>
        public static void Read(string? text, List<string>? problems = null)
        {
            if (text == null) return;

            // Both CRLF and LF line endings are handled; line numbers in problems count from 1.
            string[] lines = text.Replace("\r\n", "\n").Split('\n');

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                // Anything after a '#' is dropped before parsing, so "3001 # gate" reads as 3001.
                int hash = line.IndexOf('#');
                if (hash >= 0) line = line.Substring(0, hash);
                line = line.Trim();
                if (line.Length == 0) continue;

                int dash = line.IndexOf('-');
                // A dash at position 0 is a minus sign, not a range, so "-5" is read as a single
                // negative vnum.
                if (dash <= 0)
                {
                    // A repeated single vnum is stored once. Repeated ranges are each kept, and
                    // each adds to Count.
                    if (Number(line, out int vnum)) single.Add(vnum);
                    else problems?.Add($"{FileName} line {i + 1}: '{line}' is not a vnum or a range.");
                    continue;
                }

                string lowText = line.Substring(0, dash).Trim();
                // Everything after the first dash is the high end, so "5--3" reads as 5 to -3 and
                // is then rejected as backwards.
                string highText = line.Substring(dash + 1).Trim();
                if (!Number(lowText, out int low) || !Number(highText, out int high))
                {
                    problems?.Add($"{FileName} line {i + 1}: '{line}' is not a vnum or a range.");
                    continue;
                }

                if (high < low)
                {
                    problems?.Add($"{FileName} line {i + 1}: range '{line}' runs backwards. Skipped " +
                                  "rather than swapped, in case it is a typo for something else.");
                    continue;
                }

                // Both ends are inclusive: "100-102" excludes 100, 101 and 102.
                ranges.Add((low, high));
            }
        }

        private static bool Number(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Removes the excluded rooms from an area.  Returns how many it took.
        /// </summary>
        public static int Apply(AreaFile? area)
        {
            // When nothing is excluded, the area is left untouched without scanning its rooms.
            if (area?.Rooms == null || Count == 0) return 0;

            int before = area.Rooms.Count;
            // Null room entries are kept; only rooms with an excluded vnum are removed.
            area.Rooms.RemoveAll(room => room != null && Excludes(room.Vnum));
            return before - area.Rooms.Count;
        }

        private static readonly HashSet<int> single = new HashSet<int>();
        private static readonly List<(int From, int To)> ranges = new List<(int, int)>();
    }
}
