using System;

namespace SelroVan.Rules.Movement
{
    /// <summary>
    /// Which way a character faces, and how its animation cycle advances.
    /// <para>
    /// There are eight facings ordered by angle, each a 45 degree sector centred on its
    /// direction. Turning out of a sector takes a little more than the boundary angle
    /// (<see cref="HysteresisDegrees"/>), which stops a wobbling heading from strobing
    /// between two facings at a corner.
    /// </para>
    /// </summary>
    public static class FacingRules
    {
        /// <summary>
        /// Below this speed on both axes a movement has no direction and the facing is kept.
        /// </summary>
        public const float MinimumSpeed = 0.1f;

        /// <summary>The number of facings.</summary>
        public const int Count = 8;

        /// <summary>360 degrees round eight directions.</summary>
        public const float SectorDegrees = 45f;

        /// <summary>
        /// Hysteresis in degrees for the facing: stay in the current sector while the heading is within
        /// 22.5 plus seven and a half either side of its centre. Without this a heading at a sector
        /// boundary flips on noise rather than intent.
        /// </summary>
        public const float HysteresisDegrees = 7.5f;

        /// <summary>Whether the value is one of the four diagonals rather than a cardinal.</summary>
        public static bool IsDiagonal(Facing facing)
        {
            // This relies on the diagonals' enum values all containing the SouthEast bits.
            return (facing & Facing.SouthEast) == Facing.SouthEast;
        }

        /// <summary>
        /// The angle a facing points at, in degrees counterclockwise from east, with east 0 and
        /// south -90 - the same convention as <see cref="Math.Atan2"/>.
        /// </summary>
        public static float DegreesOf(Facing facing)
        {
            // Index 0 points at -90, south; each index adds 45, so index 2 is 0, east, and index 4
            // is 90, north.
            return -90f + (int)facing * SectorDegrees;
        }

        /// <summary>
        /// The facing a velocity points at, or <paramref name="current"/> if that velocity is too
        /// small to have a direction or still lies within the current facing's hysteresis band.
        /// Vy is north positive.
        /// </summary>
        public static Facing FromDelta(float dx, float dy, Facing current)
        {
            float ax = dx < 0f ? -dx : dx;
            float ay = dy < 0f ? -dy : dy;
            // Both axes must be slow; a fast move along either one is enough for a direction.
            if (ax < MinimumSpeed && ay < MinimumSpeed)
            {
                return current;
            }

            // Atan2 gives -180 to 180 degrees, east 0, north 90 with dy north positive.
            float degrees = (float)Math.Atan2(dy, dx) * (float)(180.0 / Math.PI);
            // The current facing is kept within 30 degrees of its centre: half a sector, 22.5,
            // plus 7.5.
            if (AngleDifference(degrees, DegreesOf(current)) <= SectorDegrees / 2f + HysteresisDegrees)
            {
                return current;
            }

            // Round to the nearest sector centre, then wrap negative indices round to 0...7.
            return (Facing)(((int)Math.Round((degrees + 90f) / SectorDegrees) % Count + Count) % Count);
        }

        /// <summary>
        /// The absolute angle between two headings in degrees, carrying round 180 rather than
        /// jumping. Used by FromDelta for the already-facing hysteresis band.
        /// </summary>
        private static float AngleDifference(float a, float b)
        {
            // The C# remainder keeps the sign of a, so the result lies between -360 and 360 and is
            // folded into -180 to 180 below.
            float difference = (a - b) % 360f;
            if (difference < -180f)
            {
                difference += 360f;
            }
            else if (difference > 180f)
            {
                difference -= 360f;
            }
            return difference < 0f ? -difference : difference;
        }
    }

    /// <summary>
    /// A looping frame counter: given elapsed seconds and a frame count it tells which frame
    /// of an idle or step cycle to show.
    /// </summary>
    public class LoopingFrames
    {
        /// <summary>
        /// Frames a second; five by default. A rate of zero or less never advances.
        /// </summary>
        public float FrameRate = 5f;

        private float frameTimer;

        /// <summary>The frame currently due, which <see cref="Advance"/> moves.</summary>
        public int Frame { get; private set; }

        /// <summary>
        /// Accumulates <paramref name="deltaSeconds"/> into a frame count and returns the
        /// <see cref="Frame"/> due. The count wraps at <paramref name="frameCount"/>; a
        /// non-positive one holds frame 0.
        /// </summary>
        public int Advance(float deltaSeconds, int frameCount)
        {
            // A negative time step counts as none, so frames never run backwards.
            if (deltaSeconds < 0f)
            {
                deltaSeconds = 0f;
            }
            if (frameCount < 1)
            {
                Frame = 0;
                return Frame;
            }
            // A shorter cycle than before could leave Frame out of range; it restarts at 0.
            if (Frame >= frameCount)
            {
                Frame = 0;
            }

            frameTimer += deltaSeconds;
            // A non-positive rate makes the frame time so large the loop below never runs.
            float frameTime = FrameRate > 0f ? 1f / FrameRate : float.MaxValue;
            // A long step can advance several frames at once; the remainder is kept for the next
            // call.
            while (frameTimer >= frameTime)
            {
                frameTimer -= frameTime;
                Frame = (Frame + 1) % frameCount;
            }
            return Frame;
        }

        /// <summary>
        /// Sets the cycle back to its first frame. A character that stops starts its idle cycle
        /// afresh rather than resuming from mid-stride.
        /// </summary>
        public void Reset()
        {
            Frame = 0;
            frameTimer = 0f;
        }
    }
}
