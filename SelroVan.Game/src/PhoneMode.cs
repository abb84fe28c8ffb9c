using UnityEngine;
using UnityEngine.InputSystem;

namespace SelroVan.Game
{
    /// <summary>
    /// Whether the phone layout is in use: forced, or on a mobile platform
    /// with a touchscreen.
    /// </summary>
    public static class PhoneMode
    {
        /// <summary>Forced on regardless of what device is under it.</summary>
        public static bool Forced { get; set; }

        /// <summary>True when forced, or on a mobile platform with a
        /// touchscreen.</summary>
        public static bool Enabled
            => Forced || (Application.isMobilePlatform && Touchscreen.current != null);

        /// <summary>
        /// A test's answer in place of Screen.dpi: the headless batch
        /// renderer has no display and no DPI.
        /// </summary>
        public static float DpiOverride { get; set; }

        /// <summary>
        /// The display's dots per inch, or the override when one is set.
        /// </summary>
        public static float Dpi(float screenDpi)
            => DpiOverride > 0f ? DpiOverride : screenDpi;
    }
}
