using System;

namespace SelroVan.Rules.Reports
{
    /// <summary>
    /// bug, typo and idea, and the feedback window: each makes a <see cref="PlayerReport"/> from
    /// what the player wrote and where they stand. Keeping it is the server's business.
    /// </summary>
    public static class ReportVerbs
    {
        /// <summary>How much of a report's text the listing shows.</summary>
        public const int ListedLength = 48;

        /// <summary>
        /// Makes a report of the given kind. Nothing is filed for nobody, for empty text, or for
        /// text longer than <see cref="Feedback.MaxLength"/>.
        /// </summary>
        public static ReportResult File(Character actor, ReportKind kind, string text, string filed, string build)
        {
            string body = Feedback.Tidy(text);
            if (actor == null) return new ReportResult { Filed = false, Said = "" };
            if (body.Length == 0)
                return new ReportResult { Filed = false, Said = NameOf(kind) + " what? Say what you found after the word." };
            if (body.Length > Feedback.MaxLength)
                return new ReportResult
                {
                    Filed = false,
                    Said = "That is too long to file; keep it under " + Feedback.MaxLength + " characters."
                };

            var report = new PlayerReport
            {
                Kind = kind,
                Character = actor.Name ?? "",
                Account = actor.Account ?? "",
                Level = actor.Level,
                ClassName = actor.ClassName ?? "",
                RaceName = actor.RaceName ?? "",
                Kingdom = actor.Kingdom,
                X = actor.X,
                Y = actor.Y,
                Build = build ?? "",
                Body = body,
                Filed = filed ?? "",
            };
            return new ReportResult { Filed = true, Said = NameOf(kind) + " logged. Thank you!", Report = report };
        }

        /// <summary>The kind a word names, without case; null for no word or one that names none.</summary>
        public static ReportKind? KindOf(string argument)
        {
            string word = (argument ?? "").Trim();
            if (word.Length == 0) return null;

            foreach (ReportKind kind in (ReportKind[])Enum.GetValues(typeof(ReportKind)))
            {
                if (string.Equals(word, NameOf(kind), StringComparison.OrdinalIgnoreCase)) return kind;
            }
            return null;
        }

        /// <summary>A kind's name as the player reads it.</summary>
        public static string NameOf(ReportKind kind)
        {
            switch (kind)
            {
                case ReportKind.Bug: return "Bug";
                case ReportKind.Typo: return "Typo";
                case ReportKind.Idea: return "Idea";
                case ReportKind.Feedback: return "Feedback";
                default: return "Note";
            }
        }

        /// <summary>
        /// One report as a line under the listing's header: number, kind, who, where they stood,
        /// and the start of what they wrote.
        /// </summary>
        public static string Line(PlayerReport report)
        {
            if (report == null) return "";
            string what = report.Body ?? "";
            if (what.Length > ListedLength) what = what.Substring(0, ListedLength - 3) + "...";
            string where = ((int)Math.Round(report.X)).ToString() + "," + ((int)Math.Round(report.Y)).ToString();
            return string.Format("{0,4}  {1,-4} {2,-15} {3,-6} {4}",
                report.Id, NameOf(report.Kind), report.Character, where, what.Replace('\n', ' '));
        }
    }
}
