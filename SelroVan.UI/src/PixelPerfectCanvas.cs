using SelroVan.Game;
using UnityEngine;

namespace SelroVan.UI
{
    /// <summary>
    /// Scales a canvas by the same whole number the world's art is enlarged by, so one canvas unit
    /// is one art pixel and text and frames over the world stay crisp.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class PixelPerfectCanvas : MonoBehaviour
    {
        private Canvas canvas;

        /// <summary>Screen pixels per canvas unit; 1 until the first frame has measured the screen.</summary>
        public float Scale { get; private set; } = 1f;

        private void Awake()
        {
            canvas = GetComponent<Canvas>();
        }

        private void LateUpdate()
        {
            // Follows the screen every frame, so a resized window rescales at once.
            Scale = PixelScale.For(Screen.width, Screen.height);
            if (canvas != null) canvas.scaleFactor = Scale;
        }
    }
}
