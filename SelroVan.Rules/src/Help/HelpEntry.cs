namespace SelroVan.Rules.Help
{
    /// <summary>
    /// One entry out of help.are: its level, keywords and text.
    /// </summary>
    public sealed class HelpEntry
    {
        /// <summary>
        /// The keywords the help lookup matches against: a leading two-character
        /// colour code is taken off.
        /// </summary>
        public string MatchKeyword
        {
            get
            {
                // The check looks at one character but always drops two, so a keyword of just "{x"
                // matches as empty.
                if (Keyword.Length >= 2 && Keyword[0] == '{')
                {
                    return Keyword.Substring(2);
                }

                return Keyword;
            }
        }

        /// <summary>The level the reader must hold; a negative level -n means n - 1.</summary>
        public int ReadableAt
        {
            get
            {
                // Level -1 is readable at 0 and -5 at 4; the negative sign itself also hides the
                // keyword header in HelpVerb.
                return Level < 0 ? -Level - 1 : Level;
            }
        }

        public int Level;
        public string Keyword = "";

        /// <summary>The entry's text, tilde taken off, leading formatting dot not.</summary>
        public string Text = "";
    }
}
