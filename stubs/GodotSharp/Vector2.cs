// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System;

namespace Godot
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 Zero => new Vector2(0f, 0f);
        public static Vector2 One => new Vector2(1f, 1f);

        public float Length() => Mathf.Sqrt(x * x + y * y);

        public float LengthSquared() => x * x + y * y;

        public float DistanceSquaredTo(Vector2 to) => (to - this).LengthSquared();

        // Angle in radians of the vector against the positive x axis.
        public float Angle() => Mathf.Atan2(y, x);

        public static Vector2 operator +(Vector2 left, Vector2 right) => new Vector2(left.x + right.x, left.y + right.y);

        public static Vector2 operator -(Vector2 left, Vector2 right) => new Vector2(left.x - right.x, left.y - right.y);

        public static Vector2 operator *(Vector2 vec, float scale) => new Vector2(vec.x * scale, vec.y * scale);

        public static Vector2 operator /(Vector2 vec, float divisor) => new Vector2(vec.x / divisor, vec.y / divisor);

        public override bool Equals(object obj) => obj is Vector2 other && Equals(other);

        public bool Equals(Vector2 other) => x == other.x && y == other.y;

        public override int GetHashCode() => y.GetHashCode() ^ x.GetHashCode();

        public override string ToString() => string.Format("({0}, {1})", x.ToString(), y.ToString());
    }
}
