using System;
using SelroVan.Rules;

namespace SelroVan.Game
{
    /// <summary>
    /// The world can tell a character what it is carrying now.
    ///
    /// Which recipients hear is the network layer's business: the rules do not know
    /// who is connected. Empty until a backend registers Push.
    /// </summary>
    public static class InventoryChanged
    {
        /// <summary>
        /// A single delegate field: assigning replaces any earlier handler, += adds one.
        /// </summary>
        public static Action<Character> Push;

        public static void Notify(Character character)
        {
            // A null character is dropped here, so handlers never see null.
            if (character == null)
            {
                return;
            }
            Push?.Invoke(character);
        }
    }
}
