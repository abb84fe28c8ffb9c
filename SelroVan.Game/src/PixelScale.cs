using System;

namespace SelroVan.Game
{
    /// <summary>
    /// How many screen pixels make one art pixel, chosen so the scene is drawn
    /// at 960x540 and then enlarged by a whole number.
    ///
    /// A whole number is the point. It keeps every tile the same apparent size
    /// and keeps straight lines straight; whatever is left of the window is black
    /// rather than a stretched pixel pretending to be two and a half of them.
    /// </summary>
    public static class PixelScale
    {
        /// <summary>
        /// The canvas the art is authored against.
        /// </summary>
        public const int ReferenceWidth = 960;
        public const int ReferenceHeight = 540;

        /// <summary>Largest whole scale that fits the whole scene on a screen.</summary>
        public static int For(int screenWidth, int screenHeight)
        {
            return For(screenWidth, screenHeight, ReferenceWidth, ReferenceHeight);
        }

        /// <summary>
        /// Both axes are checked, because fitting the width alone can put the
        /// bottom of the scene off a shorter screen. Never below 1: a window
        /// smaller than the scene crops rather than letting the art go sub-pixel.
        /// </summary>
        public static int For(int screenWidth, int screenHeight,
                              int referenceWidth, int referenceHeight)
        {
            // A zero or negative reference would divide by zero, so it gives scale 1.
            if (referenceWidth <= 0 || referenceHeight <= 0)
            {
                return 1;
            }

            // Integer division rounds down: 2560x1440 gives 2 by width and 2 by height, so scale
            // 2.
            int byWidth = screenWidth / referenceWidth;
            int byHeight = screenHeight / referenceHeight;
            // The smaller axis wins: 1920x1200 gives 2 by width and 2 by height, and 1920x900
            // gives 2 and 1, so 1. A window under 960 wide still gets 1.
            return Math.Max(1, Math.Min(byWidth, byHeight));
        }
    }
}
