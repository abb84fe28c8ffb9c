// Stand-in for the Unity engine, written from this tree's callers: the 2D renderer's
// pixel-perfect camera from UnityEngine.Rendering.Universal. Nothing is drawn.
namespace UnityEngine.Rendering.Universal
{
    /// <summary>Keeps a 2D camera on whole pixels of a reference resolution.</summary>
    public sealed class PixelPerfectCamera : Behaviour
    {
        [SerializeField] private int refResolutionXValue = 320;
        [SerializeField] private int refResolutionYValue = 180;

        /// <summary>The reference width in pixels.</summary>
        public int refResolutionX { get => refResolutionXValue; set => refResolutionXValue = value; }

        /// <summary>The reference height in pixels.</summary>
        public int refResolutionY { get => refResolutionYValue; set => refResolutionYValue = value; }
    }
}
