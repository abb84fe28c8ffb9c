namespace SelroVan.Rules
{
    /// <summary>
    /// Plausibility checks for account names and passwords. Account names are
    /// restricted to ASCII letters and digits.
    /// </summary>
    public static class AccountRules
    {
        /// <summary>
        /// Longest account name admitted.
        /// </summary>
        public const int MaxAccountNameLength = 24;

        /// <summary>
        /// Shortest password admitted.
        /// </summary>
        public const int MinPasswordLength = 6;

        /// <summary>
        /// Longest password admitted.
        /// </summary>
        public const int MaxPasswordLength = 128;

        /// <summary>
        /// Whether a name/password pair could be an account at all: both present,
        /// the name within its length and well formed, and the password within its
        /// length bounds.
        /// </summary>
        public static bool IsPlausible(string account, string password)
        {
            // A name of only spaces fails here, while a password of only spaces passes this gate
            // and is judged by its length alone.
            if (string.IsNullOrWhiteSpace(account))
            {
                return false;
            }

            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            // The length cap is checked before the character scan so an overlong name is rejected
            // without walking it.
            if (account.Length > MaxAccountNameLength)
            {
                return false;
            }

            if (password.Length < MinPasswordLength || password.Length > MaxPasswordLength)
            {
                return false;
            }

            return IsWellFormedAccountName(account);
        }

        /// <summary>
        /// Whether an account name holds ASCII letters and digits only.
        /// </summary>
        public static bool IsWellFormedAccountName(string account)
        {
            if (string.IsNullOrEmpty(account))
            {
                return false;
            }

            foreach (char c in account)
            {
                if (!IsAsciiLetterOrDigit(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// char.IsLetterOrDigit would also admit accented and non-Latin letters and other digit
        /// scripts; the explicit ranges keep names to plain ASCII.
        /// </summary>
        private static bool IsAsciiLetterOrDigit(char c)
        {
            return (c >= 'a' && c <= 'z')
                || (c >= 'A' && c <= 'Z')
                || (c >= '0' && c <= '9');
        }
    }
}
