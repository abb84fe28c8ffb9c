// Stand-in for the Unity engine, written from this tree's callers: vectors, the identity
// rotation, rectangles and bounds.
using System;

namespace UnityEngine
{
    /// <summary>A point or direction in the plane.</summary>
    [Serializable]
    public struct Vector2 : IEquatable<Vector2>
    {
        /// <summary>The horizontal part.</summary>
        public float x;
        /// <summary>The vertical part.</summary>
        public float y;

        /// <summary>A vector of the two parts.</summary>
        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>(0, 0).</summary>
        public static Vector2 zero => new Vector2(0f, 0f);
        /// <summary>(1, 1).</summary>
        public static Vector2 one => new Vector2(1f, 1f);

        /// <summary>The squared length.</summary>
        public float sqrMagnitude => x * x + y * y;
        /// <summary>The length.</summary>
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);

        /// <summary>The vector scaled to length one, or zero for a very short vector.</summary>
        public Vector2 normalized
        {
            get
            {
                float length = magnitude;
                return length > 1e-5f ? this / length : zero;
            }
        }

        /// <summary>The distance between two points.</summary>
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;

        /// <summary>The vector shortened to at most the length.</summary>
        public static Vector2 ClampMagnitude(Vector2 vector, float maxLength)
            => vector.sqrMagnitude > maxLength * maxLength ? vector.normalized * maxLength : vector;

        /// <summary>The smaller of each part.</summary>
        public static Vector2 Min(Vector2 a, Vector2 b) => new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        /// <summary>The larger of each part.</summary>
        public static Vector2 Max(Vector2 a, Vector2 b) => new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        /// <summary>The parts multiplied one by one.</summary>
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        /// <summary>Sum.</summary>
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        /// <summary>Difference.</summary>
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        /// <summary>Negation.</summary>
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        /// <summary>Scaled.</summary>
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        /// <summary>Divided.</summary>
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        /// <summary>Equal to within a very small distance.</summary>
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
        /// <summary>Not equal.</summary>
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        /// <summary>Drops z.</summary>
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        /// <summary>Adds z = 0.</summary>
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

        /// <inheritdoc/>
        public bool Equals(Vector2 other) => x.Equals(other.x) && y.Equals(other.y);
        /// <inheritdoc/>
        public override bool Equals(object other) => other is Vector2 v && Equals(v);
        /// <inheritdoc/>
        public override int GetHashCode() => HashCode.Combine(x, y);
        /// <inheritdoc/>
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    /// <summary>A point or direction in space.</summary>
    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        /// <summary>The x part.</summary>
        public float x;
        /// <summary>The y part.</summary>
        public float y;
        /// <summary>The z part.</summary>
        public float z;

        /// <summary>A vector of the three parts.</summary>
        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>(0, 0, 0).</summary>
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        /// <summary>(1, 1, 1).</summary>
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        /// <summary>(0, 1, 0).</summary>
        public static Vector3 up => new Vector3(0f, 1f, 0f);

        /// <summary>The squared length.</summary>
        public float sqrMagnitude => x * x + y * y + z * z;
        /// <summary>The length.</summary>
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);

        /// <summary>The distance between two points.</summary>
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        /// <summary>The parts multiplied one by one.</summary>
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        /// <summary>The point the fraction t of the way from a to b, t clamped to [0, 1].</summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        /// <summary>Sum.</summary>
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        /// <summary>Difference.</summary>
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        /// <summary>Scaled.</summary>
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        /// <summary>Equal to within a very small distance.</summary>
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        /// <summary>Not equal.</summary>
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        /// <inheritdoc/>
        public bool Equals(Vector3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
        /// <inheritdoc/>
        public override bool Equals(object other) => other is Vector3 v && Equals(v);
        /// <inheritdoc/>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        /// <inheritdoc/>
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    /// <summary>A whole-number point on a grid.</summary>
    [Serializable]
    public struct Vector3Int : IEquatable<Vector3Int>
    {
        /// <summary>The x part.</summary>
        public int x;
        /// <summary>The y part.</summary>
        public int y;
        /// <summary>The z part.</summary>
        public int z;

        /// <summary>A point of the three parts.</summary>
        public Vector3Int(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>Same parts.</summary>
        public static bool operator ==(Vector3Int a, Vector3Int b) => a.x == b.x && a.y == b.y && a.z == b.z;
        /// <summary>Not the same parts.</summary>
        public static bool operator !=(Vector3Int a, Vector3Int b) => !(a == b);

        /// <inheritdoc/>
        public bool Equals(Vector3Int other) => this == other;
        /// <inheritdoc/>
        public override bool Equals(object other) => other is Vector3Int v && Equals(v);
        /// <inheritdoc/>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        /// <inheritdoc/>
        public override string ToString() => $"({x}, {y}, {z})";
    }

    /// <summary>A rotation; nothing in the tree turns objects, so only the identity is used.</summary>
    [Serializable]
    public struct Quaternion
    {
        /// <summary>The rotation's scalar part (1 for no rotation).</summary>
        public float w;

        /// <summary>No rotation.</summary>
        public static Quaternion identity => new Quaternion { w = 1f };
    }

    /// <summary>An axis-aligned rectangle.</summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        [SerializeField] private float xValue, yValue, widthValue, heightValue;

        /// <summary>A rectangle from its lower left corner and size.</summary>
        public Rect(float x, float y, float width, float height)
        {
            xValue = x;
            yValue = y;
            widthValue = width;
            heightValue = height;
        }

        /// <summary>A rectangle from its edges.</summary>
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

        /// <summary>The left edge.</summary>
        public float x { get => xValue; set => xValue = value; }
        /// <summary>The bottom edge.</summary>
        public float y { get => yValue; set => yValue = value; }
        /// <summary>The width.</summary>
        public float width { get => widthValue; set => widthValue = value; }
        /// <summary>The height.</summary>
        public float height { get => heightValue; set => heightValue = value; }
        /// <summary>The left edge.</summary>
        public float xMin => xValue;
        /// <summary>The bottom edge.</summary>
        public float yMin => yValue;
        /// <summary>The right edge.</summary>
        public float xMax => xValue + widthValue;
        /// <summary>The top edge.</summary>
        public float yMax => yValue + heightValue;
        /// <summary>The lower left corner.</summary>
        public Vector2 min => new Vector2(xMin, yMin);
        /// <summary>The size.</summary>
        public Vector2 size => new Vector2(widthValue, heightValue);
        /// <summary>The middle.</summary>
        public Vector2 center => new Vector2(xValue + widthValue / 2f, yValue + heightValue / 2f);

        /// <summary>Whether the point lies inside (the upper edges excluded).</summary>
        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

        /// <summary>Whether the rectangles share some area.</summary>
        public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;

        /// <summary>Same edges.</summary>
        public static bool operator ==(Rect a, Rect b) => a.Equals(b);
        /// <summary>Not the same edges.</summary>
        public static bool operator !=(Rect a, Rect b) => !a.Equals(b);

        /// <inheritdoc/>
        public bool Equals(Rect other) => xValue.Equals(other.xValue) && yValue.Equals(other.yValue)
            && widthValue.Equals(other.widthValue) && heightValue.Equals(other.heightValue);
        /// <inheritdoc/>
        public override bool Equals(object other) => other is Rect r && Equals(r);
        /// <inheritdoc/>
        public override int GetHashCode() => HashCode.Combine(xValue, yValue, widthValue, heightValue);
        /// <inheritdoc/>
        public override string ToString() => $"(x:{xValue:F2}, y:{yValue:F2}, width:{widthValue:F2}, height:{heightValue:F2})";
    }

    /// <summary>An axis-aligned box.</summary>
    public struct Bounds
    {
        /// <summary>A box around the centre with the size.</summary>
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        /// <summary>The middle.</summary>
        public Vector3 center { get; set; }
        /// <summary>Half the size.</summary>
        public Vector3 extents { get; set; }
        /// <summary>The size.</summary>
        public Vector3 size => extents * 2f;
        /// <summary>The lowest corner.</summary>
        public Vector3 min => center - extents;
        /// <summary>The highest corner.</summary>
        public Vector3 max => center + extents;

        /// <summary>Grows the box by the amount in each dimension (each edge moves out by half).</summary>
        public void Expand(Vector3 amount) => extents += amount * 0.5f;
    }
}
