using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace SelroVan.Game
{
    /// <summary>
    /// The world camera's reference resolution.  On the desktop it is
    /// 960 × 540; on a phone it follows the screen's own size divided by
    /// PixelScale's integer scale, so the screen's aspect is kept.
    /// </summary>
    [RequireComponent(typeof(PixelPerfectCamera))]
    public sealed class PhoneWorldFrame : MonoBehaviour
    {
        private PixelPerfectCamera pixelPerfect;
        private int lastWidth;
        private int lastHeight;
        private bool lastPhone;
        private bool applied;

        /// <summary>
        /// The world-pixel reference for a screen.  Pure, so a test can ask
        /// about any screen size.
        /// </summary>
        public static (int Width, int Height) Reference(int screenWidth,
                                                        int screenHeight,
                                                        bool phone)
        {
            // The desktop reference is also the fallback when the screen size is unknown or zero,
            // so the division below never sees a zero screen.
            if (!phone || screenWidth <= 0 || screenHeight <= 0)
            {
                return (PixelScale.ReferenceWidth, PixelScale.ReferenceHeight);
            }

            int scale = PixelScale.For(screenWidth, screenHeight);
            // Both sides are divided by the same integer, so the aspect is kept up to truncation;
            // for example, 2400 × 1080 at scale 4 gives 600 × 270.
            return (screenWidth / scale, screenHeight / scale);
        }

        private void Awake()
        {
            pixelPerfect = GetComponent<PixelPerfectCamera>();
        }

        private void Update()
        {
            bool phone = PhoneMode.Enabled;
            // Work is redone only when the screen size or the phone mode changes, or on the first
            // frame.
            if (applied && Screen.width == lastWidth && Screen.height == lastHeight
                && phone == lastPhone)
            {
                return;
            }
            lastWidth = Screen.width;
            lastHeight = Screen.height;
            lastPhone = phone;
            applied = true;

            // The component is looked up again in case Awake ran before it existed. If it is still
            // absent, the state above is already recorded, so no further attempt is made until the
            // size or mode changes.
            if (pixelPerfect == null)
            {
                pixelPerfect = GetComponent<PixelPerfectCamera>();
            }
            if (pixelPerfect == null)
            {
                return;
            }

            (int width, int height) = Reference(Screen.width, Screen.height, phone);
            // Fields are written only when they differ, so an unchanged frame leaves the camera
            // untouched.
            if (pixelPerfect.refResolutionX != width)
            {
                pixelPerfect.refResolutionX = width;
            }
            if (pixelPerfect.refResolutionY != height)
            {
                pixelPerfect.refResolutionY = height;
            }
        }
    }
}
