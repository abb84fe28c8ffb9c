using System.Collections.Generic;

namespace SelroVan.Game
{
    /// <summary>
    /// Whether a text field owns the keyboard this frame.
    ///
    /// Gameplay that binds to keys reads the keyboard itself and does not know an
    /// input field is selected, so typing into one would trigger gameplay actions
    /// as well.
    ///
    /// This is a set and not a bool, because two fields can claim it in the same
    /// frame. Whoever released last would say "not typing" while the other one
    /// still was. A claimant per owner keeps that a union: the answer is "does
    /// anyone still claim", not "did I say no last".
    /// </summary>
    public static class KeyboardFocus
    {
        /// <summary>
        /// Keyed by reference: each owner object holds at most one claim, so claiming twice needs
        /// only one release.
        /// </summary>
        private static readonly HashSet<object> claimants = new HashSet<object>();

        /// <summary>
        /// True while at least one owner claims the keyboard: keyboard consumers
        /// should not read the keys this frame.
        /// </summary>
        public static bool IsTyping => claimants.Count > 0;

        /// <summary>
        /// This owner's field is type-selected. Each owner claims for itself when its
        /// field is selected and releases when it is not, so a second field cannot
        /// release the first one's claim.
        /// </summary>
        public static void Claim(object owner) => Set(owner, true);

        public static void Release(object owner) => Set(owner, false);

        /// <summary>
        /// Claim when typing, release when not: the per-frame shape, where the
        /// caller asks its own field directly.
        /// </summary>
        public static void Set(object owner, bool typing)
        {
            // A null owner is ignored, since it could never be released by anyone.
            if (owner == null) return;
            // Add and Remove are idempotent, so calling Set every frame with the same value
            // changes nothing.
            if (typing) claimants.Add(owner);
            else claimants.Remove(owner);
        }

        /// <summary>
        /// Drops every claim at once, e.g. when leaving the world.
        /// </summary>
        public static void ReleaseAll() => claimants.Clear();
    }
}
