// Stand-in for the Unity engine, written from this tree's callers: Time, advanced by one fixed
// step each frame by the engine loop.
namespace UnityEngine
{
    /// <summary>Game time; every frame lasts one fixed step.</summary>
    public static class Time
    {
        /// <summary>The length of a frame and of a physics step, in seconds.</summary>
        internal const float Step = 0.02f;

        /// <summary>Seconds since the start, at the beginning of this frame.</summary>
        public static float time { get; internal set; }

        /// <summary>Seconds the last frame took.</summary>
        public static float deltaTime => Step;

        /// <summary>Seconds between physics steps.</summary>
        public static float fixedDeltaTime => Step;

        /// <summary>Seconds since the start, whatever the time scale.</summary>
        public static float unscaledTime => time;

        /// <summary>Seconds the last frame took, whatever the time scale.</summary>
        public static float unscaledDeltaTime => Step;

        /// <summary>Frames run so far.</summary>
        public static int frameCount { get; internal set; }
    }
}
