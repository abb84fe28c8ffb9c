// Stand-in for the Unity engine, written from this tree's callers: Mathf and Random.
using System;

namespace UnityEngine
{
    /// <summary>Float arithmetic.</summary>
    public static class Mathf
    {
        /// <summary>The ratio of a circle's circumference to its diameter.</summary>
        public const float PI = (float)Math.PI;
        /// <summary>Degrees to radians.</summary>
        public const float Deg2Rad = PI / 180f;
        /// <summary>Radians to degrees.</summary>
        public const float Rad2Deg = 180f / PI;

        /// <summary>Absolute value.</summary>
        public static float Abs(float f) => Math.Abs(f);
        /// <summary>Absolute value.</summary>
        public static int Abs(int value) => Math.Abs(value);
        /// <summary>Whether two floats are equal within float precision.</summary>
        public static bool Approximately(float a, float b)
            => Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
        /// <summary>The angle of (x, y) in radians.</summary>
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        /// <summary>Rounded up.</summary>
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        /// <summary>Rounded up to an int.</summary>
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        /// <summary>Limited to [min, max].</summary>
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        /// <summary>Limited to [min, max].</summary>
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        /// <summary>Limited to [0, 1].</summary>
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        /// <summary>Cosine.</summary>
        public static float Cos(float f) => (float)Math.Cos(f);
        /// <summary>Sine.</summary>
        public static float Sin(float f) => (float)Math.Sin(f);
        /// <summary>e to the power.</summary>
        public static float Exp(float power) => (float)Math.Exp(power);
        /// <summary>Square root.</summary>
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        /// <summary>Rounded down to an int.</summary>
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        /// <summary>Rounded to the nearest whole number, halves to even.</summary>
        public static float Round(float f) => (float)Math.Round(f);
        /// <summary>Rounded to the nearest int, halves to even.</summary>
        public static int RoundToInt(float f) => (int)Math.Round(f);
        /// <summary>The point the fraction t of the way from a to b, t clamped to [0, 1].</summary>
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        /// <summary>The smaller.</summary>
        public static float Min(float a, float b) => a < b ? a : b;
        /// <summary>The smaller.</summary>
        public static int Min(int a, int b) => a < b ? a : b;
        /// <summary>The larger.</summary>
        public static float Max(float a, float b) => a > b ? a : b;
        /// <summary>The larger.</summary>
        public static int Max(int a, int b) => a > b ? a : b;
        /// <summary>Current moved towards target by at most maxDelta.</summary>
        public static float MoveTowards(float current, float target, float maxDelta)
            => Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    /// <summary>Random numbers from one seeded generator, so a run repeats.</summary>
    public static class Random
    {
        private static readonly System.Random generator = new System.Random(20240601);

        /// <summary>A float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive)
            => minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);

        /// <summary>An int in [minInclusive, maxExclusive); minInclusive when the range is empty.</summary>
        public static int Range(int minInclusive, int maxExclusive)
            => maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive);

        /// <summary>A float in [0, 1].</summary>
        public static float value => (float)generator.NextDouble();

        /// <summary>A point inside the circle of radius one.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = generator.NextDouble() * Math.PI * 2.0;
                double radius = Math.Sqrt(generator.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }
    }
}
