using System;
using SelroVan.Rules.Movement;

namespace SelroVan.Game
{
    /// <summary>
    /// The step cycle of a walking sheet: frames run at <see cref="FrameRate"/> while the body
    /// moves, keep running for <see cref="CoastSeconds"/> after it stops (so a pause of a frame
    /// or two does not snap the legs together), and then rest on <see cref="IdleFrame"/>.
    /// </summary>
    public class WalkCycle
    {
        /// <summary>Frames a second while walking.</summary>
        public float FrameRate = 10f;

        /// <summary>Seconds the cycle keeps playing after the body stops.</summary>
        public float CoastSeconds = 0.15f;

        /// <summary>The frame shown while the cycle is not playing.</summary>
        public int IdleFrame;

        private readonly LoopingFrames frames = new LoopingFrames();
        private float stillFor;

        /// <summary>Whether the step is being played.</summary>
        public bool IsPlaying { get; private set; }

        /// <summary>The frame due now.</summary>
        public int Frame { get; private set; }

        /// <summary>
        /// Moves the cycle on by <paramref name="deltaSeconds"/> across a row of
        /// <paramref name="frameCount"/> frames and returns the <see cref="Frame"/> due.
        /// </summary>
        public int Advance(bool moving, float deltaSeconds, int frameCount)
        {
            stillFor = moving ? 0f : stillFor + Math.Max(0f, deltaSeconds);
            IsPlaying = moving || (IsPlaying && stillFor < CoastSeconds);

            if (!IsPlaying)
            {
                // A walk that starts again starts from its first frame.
                frames.Reset();
                Frame = IdleFrame;
                return Frame;
            }

            frames.FrameRate = FrameRate;
            Frame = frames.Advance(deltaSeconds, frameCount);
            return Frame;
        }
    }
}
