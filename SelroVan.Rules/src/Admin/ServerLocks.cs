namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// The wizlock and newlock switches and the decisions the logon path
    /// makes with them.  Both are runtime state only.
    /// </summary>
    public static class ServerLocks
    {
        /// <summary>
        /// The lowest trust a wizlock lets through.
        /// </summary>
        public const int StaffTrust = 71;

        public const string Wizlocked_On  = "Game wizlocked.";
        public const string Wizlocked_Off = "Game un-wizlocked.";
        public const string Newlocked_On  = "New characters have been locked out.";
        public const string Newlocked_Off = "Newlock removed.";

        public const string WizlockedNotice = "The game is wizlocked.";
        public const string NewlockedNotice = "The game is newlocked.";

        public static bool Wizlocked { get; private set; }

        public static bool Newlocked { get; private set; }

        /// <summary>Toggles the lock and returns the message to show.</summary>
        public static string ToggleWizlock()
        {
            Wizlocked = !Wizlocked;
            return Wizlocked ? Wizlocked_On : Wizlocked_Off;
        }

        public static string ToggleNewlock()
        {
            Newlocked = !Newlocked;
            return Newlocked ? Newlocked_On : Newlocked_Off;
        }

        /// <summary>
        /// While wizlocked, only staff may log in.
        /// </summary>
        public static bool MayLogIn(int trust)
        {
            // Trust at or above StaffTrust, 71, gets through a wizlock.
            return !Wizlocked || trust >= StaffTrust;
        }

        /// <summary>
        /// While newlocked, no new characters may be created.
        /// </summary>
        public static bool MayCreate()
        {
            return !Newlocked;
        }

        public static void Clear()
        {
            Wizlocked = false;
            Newlocked = false;
        }
    }
}
