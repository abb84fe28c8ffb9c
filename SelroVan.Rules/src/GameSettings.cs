namespace SelroVan.Rules
{
    using System;

    /// <summary>
    /// The game's switches, in the shape the C# code can act on.
    /// </summary>
    public static class GameSettings
    {
        /// <summary>
        /// Mutable static; tests that change it should call Reset afterwards.
        /// </summary>
        public static GameMode Mode = GameMode.Production;

        /// <summary>A new character's trust: 75 in test mode, 0 in production.</summary>
        public static int StartingTrust => Mode == GameMode.Test ? 75 : 0;

        /// <summary>
        /// The account the game recognises as its owner. Empty for none.
        /// </summary>
        public static string Implementor = "";

        /// <summary>True for the configured implementor account, compared without case.</summary>
        public static bool IsImplementor(string account)
            => !string.IsNullOrWhiteSpace(Implementor) && !string.IsNullOrWhiteSpace(account)
               && string.Equals(account.Trim(), Implementor.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>Back to defaults, for tests that change the mode.</summary>
        public static void Reset()
        {
            // Both switches go back together so one test's implementor cannot leak into the next.
            Mode = GameMode.Production;
            Implementor = "";
        }
    }
}
