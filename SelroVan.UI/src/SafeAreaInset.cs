using UnityEngine;
using SelroVan.Game;

namespace SelroVan.UI
{
    // Keeps the attached rect inside the device's safe area in phone mode: the
    // notch, the rounded corners, and the home-indicator strip get no content.
    // Outside phone mode the rect fills the whole canvas, so the same scene
    // works everywhere.
    [RequireComponent(typeof(RectTransform))]
    public sealed class SafeAreaInset : MonoBehaviour
    {
        RectTransform rect;
        Rect lastSafe;
        int lastWidth;
        int lastHeight;
        bool lastPhone;
        bool applied;

        // The fractional anchors for a safe rectangle given in screen pixels.
        // Pure arithmetic, no component state.
        public static (Vector2 min, Vector2 max) Anchors(
            Rect safe, int screenWidth, int screenHeight, bool phone)
        {
            // A zero screen size would divide by zero, so that case and phone mode off both fill
            // the whole canvas.
            if (!phone || screenWidth <= 0 || screenHeight <= 0)
                return (Vector2.zero, Vector2.one);
            var min = new Vector2(
                Mathf.Clamp01(safe.xMin / screenWidth),
                Mathf.Clamp01(safe.yMin / screenHeight));
            var max = new Vector2(
                Mathf.Clamp01(safe.xMax / screenWidth),
                Mathf.Clamp01(safe.yMax / screenHeight));
            // An empty or inverted safe area falls back to the full canvas rather than collapsing
            // the rect to nothing.
            if (max.x <= min.x || max.y <= min.y)
                return (Vector2.zero, Vector2.one);
            return (min, max);
        }

        void Awake()
        {
            rect = (RectTransform)transform;
        }

        void Update()
        {
            bool phone = PhoneMode.Enabled;
            Rect safe = Screen.safeArea;
            // Anchors are rewritten only when the screen size, the safe area or phone mode
            // changes; rotation changes all three, so it is caught here.
            if (applied && Screen.width == lastWidth && Screen.height == lastHeight
                && phone == lastPhone && safe == lastSafe)
                return;
            lastWidth = Screen.width;
            lastHeight = Screen.height;
            lastPhone = phone;
            lastSafe = safe;
            applied = true;

            // Awake may not have run yet when the component is enabled late, so the rect is
            // fetched again.
            if (rect == null)
                rect = (RectTransform)transform;
            var (min, max) = Anchors(safe, lastWidth, lastHeight, phone);
            rect.anchorMin = min;
            rect.anchorMax = max;
            // Zero offsets make the rect's edges sit exactly on the anchors.
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }
    }
}
