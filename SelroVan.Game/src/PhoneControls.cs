using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// The phone's on-screen controls: the pad's direction, combined with
    /// the keyboard's, which stays usable at the same time.
    /// </summary>
    public static class PhoneControls
    {
        /// <summary>The pad's current movement direction.</summary>
        public static Vector2 Direction { get; set; } = Vector2.zero;

        /// <summary>What the player asked for: the pad's direction, or the
        /// keyboard's when the pad asks for nothing.</summary>
        public static Vector2 Combine(Vector2 keyboard, Vector2 pad)
            => pad.x != 0f || pad.y != 0f ? pad : keyboard;
    }
}
