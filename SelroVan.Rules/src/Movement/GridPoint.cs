/*
 * An immutable cell address with value equality: two points with the same X and Y are equal and
 * hash alike, so they work as set or dictionary keys.
 */
using System;

namespace SelroVan.Rules.Movement
{
    /// <summary>A cell of the <see cref="WalkGrid"/>, by column and row.</summary>
    public readonly struct GridPoint : IEquatable<GridPoint>
    {
        public readonly int X;
        public readonly int Y;

        public GridPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public bool Equals(GridPoint other) => X == other.X && Y == other.Y;

        public override bool Equals(object obj) => obj is GridPoint other && Equals(other);

        /// <summary>
        /// unchecked lets X * 397 wrap whatever the project's overflow checking, and the multiplier
        /// keeps (1,2) and (2,1) on different hashes.
        /// </summary>
        public override int GetHashCode() => unchecked(X * 397 ^ Y);

        public static bool operator ==(GridPoint a, GridPoint b) => a.Equals(b);

        public static bool operator !=(GridPoint a, GridPoint b) => !a.Equals(b);

        public override string ToString() => "(" + X + "," + Y + ")";
    }
}
