/*
 * Builds an HTML page of the filed reports and picks a file name for it that does not replace
 * earlier pages. NextFileName finds the highest number among existing "reports-NNN.html" names and
 * returns the next one. Render writes a header, one table row for each non-null report and a
 * closing count. The two share only the prefix and extension constants.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace SelroVan.Rules.Reports
{
    /// <summary>
    /// The filed reports as one HTML page, written at shutdown, each run into a new numbered file
    /// so earlier pages stay.
    /// </summary>
    public static class ReportPage
    {
        public const string Prefix = "reports-";
        public const string Extension = ".html";

        /// <summary>
        /// The name after the highest-numbered page among <paramref name="existing"/> (paths or
        /// names); "reports-001.html" when there is none.
        /// </summary>
        public static string NextFileName(IEnumerable<string> existing)
        {
            // Stays 0 when no name matches, so the first page is numbered 1.
            int highest = 0;
            foreach (string path in existing ?? Array.Empty<string>())
            {
                if (string.IsNullOrEmpty(path)) continue;
                // GetFileName drops any directory, so full paths and bare names compare alike.
                string name = Path.GetFileName(path);
                if (!name.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase)) continue;
                if (!name.EndsWith(Extension, StringComparison.OrdinalIgnoreCase)) continue;

                // The part between prefix and extension: "reports-007.html" yields "007".
                // "reports-.html" yields "", which fails the parse below and is skipped.
                string number = name.Substring(Prefix.Length, name.Length - Prefix.Length - Extension.Length);
                // NumberStyles.None rejects signs, spaces and separators, so names like
                // "reports--1.html" are ignored rather than lowering or confusing the count.
                if (int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out int n) && n > highest)
                    highest = n;
            }
            // "000" pads to at least three digits: a highest of 7 gives "reports-008.html". Past
            // 999 the number simply grows to four digits, which still parses on the next run.
            return Prefix + (highest + 1).ToString("000", CultureInfo.InvariantCulture) + Extension;
        }

        /// <summary>The reports as a page, every value escaped.</summary>
        public static string Render(IEnumerable<PlayerReport> reports, string written, string build)
        {
            var page = new StringBuilder();
            page.AppendLine("<!DOCTYPE html>");
            page.AppendLine("<html><head><meta charset=\"utf-8\"><title>Player reports</title></head><body>");
            page.Append("<h1>Player reports</h1><p>Written ").Append(Escape(written))
                .Append(" by build ").Append(Escape(build)).AppendLine(".</p>");
            page.AppendLine("<table border=\"1\" cellpadding=\"4\">");
            page.AppendLine("<tr><th>#</th><th>Kind</th><th>Who</th><th>Account</th><th>Level</th><th>Class</th><th>Race</th><th>Kingdom</th><th>Where</th><th>Build</th><th>Filed</th><th>What</th></tr>");

            // Only non-null reports are counted, so the footer matches the rows actually written.
            int count = 0;
            foreach (PlayerReport report in reports ?? Array.Empty<PlayerReport>())
            {
                if (report == null) continue;
                count++;
                // Numbers use the invariant culture so the page reads the same on any server
                // locale. The body is escaped first and only then has its line ends turned into
                // <br>, so those are the only raw tags in a cell.
                page.Append("<tr><td>").Append(report.Id.ToString(CultureInfo.InvariantCulture))
                    .Append("</td><td>").Append(Escape(ReportVerbs.NameOf(report.Kind)))
                    .Append("</td><td>").Append(Escape(report.Character))
                    .Append("</td><td>").Append(Escape(report.Account))
                    .Append("</td><td>").Append(report.Level.ToString(CultureInfo.InvariantCulture))
                    .Append("</td><td>").Append(Escape(report.ClassName))
                    .Append("</td><td>").Append(Escape(report.RaceName))
                    .Append("</td><td>").Append(Escape(report.Kingdom.ToString()))
                    .Append("</td><td>").Append(report.X.ToString("0.#", CultureInfo.InvariantCulture))
                    .Append(',').Append(report.Y.ToString("0.#", CultureInfo.InvariantCulture))
                    .Append("</td><td>").Append(Escape(report.Build))
                    .Append("</td><td>").Append(Escape(report.Filed))
                    .Append("</td><td>").Append(Escape(report.Body).Replace("\n", "<br>"))
                    .AppendLine("</td></tr>");
            }

            page.AppendLine("</table>");
            page.Append("<p>").Append(count.ToString(CultureInfo.InvariantCulture)).AppendLine(" report(s).</p>");
            page.AppendLine("</body></html>");
            return page.ToString();
        }

        /// <summary>
        /// A null field becomes an empty cell instead of failing the encode.
        /// </summary>
        private static string Escape(string text) => WebUtility.HtmlEncode(text ?? "");
    }
}
