namespace SelroVan.Rules.Reports
{
    /// <summary>
    /// The feedback window's rules: the kinds it offers, what each asks, how long a text may be,
    /// and what is said once it is filed.
    /// </summary>
    public static class Feedback
    {
        /// <summary>The longest text that can be sent.</summary>
        public const int MaxLength = 2000;

        /// <summary>The tabs, in order; the window opens on the first.</summary>
        public static readonly ReportKind[] Kinds =
        {
            ReportKind.Feedback, ReportKind.Bug, ReportKind.Typo, ReportKind.Idea,
        };

        /// <summary>The empty field's prompt for a kind.</summary>
        public static string PromptFor(ReportKind kind)
        {
            switch (kind)
            {
                case ReportKind.Bug: return "What went wrong, and what were you doing when it did?";
                case ReportKind.Typo: return "Which text is wrong, and where did you see it?";
                case ReportKind.Idea: return "What would you like to see in the game?";
                default: return "Tell us anything about the game.";
            }
        }

        /// <summary>The text as it is sent: trimmed, with Windows line ends made plain.</summary>
        public static string Tidy(string text)
        {
            return (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Trim();
        }

        /// <summary>Whether the text says something and is not too long.</summary>
        public static bool CanSend(string text)
        {
            int length = Tidy(text).Length;
            return length > 0 && length <= MaxLength;
        }

        /// <summary>How much of the allowance is used, e.g. "12 / 2000".</summary>
        public static string Counter(string text)
        {
            return Tidy(text).Length + " / " + MaxLength;
        }

        /// <summary>What the window says when the server answers: the number it was filed under, or that it was not.</summary>
        public static string Confirmation(ReportKind kind, long id)
        {
            if (id <= 0) return "The server could not keep that. Your text is still here -- try again.";
            return ReportVerbs.NameOf(kind) + " #" + id + " filed. Thank you!";
        }
    }
}
