// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System;

namespace Godot
{
    public struct Vector3 : IEquatable<Vector3>
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 Zero => new Vector3(0f, 0f, 0f);
        public static Vector3 One => new Vector3(1f, 1f, 1f);

        public float Length() => Mathf.Sqrt(x * x + y * y + z * z);

        public float LengthSquared() => x * x + y * y + z * z;

        public Vector3 Normalized()
        {
            float lengthsq = LengthSquared();
            if (lengthsq == 0f)
            {
                return Zero;
            }
            float length = Mathf.Sqrt(lengthsq);
            return new Vector3(x / length, y / length, z / length);
        }

        public float DistanceTo(Vector3 to) => (to - this).Length();

        public Vector3 DirectionTo(Vector3 b) => (b - this).Normalized();

        public Vector3 LinearInterpolate(Vector3 to, float weight)
        {
            return new Vector3(Mathf.Lerp(x, to.x, weight), Mathf.Lerp(y, to.y, weight), Mathf.Lerp(z, to.z, weight));
        }

        public Vector3 Snapped(Vector3 step)
        {
            return new Vector3(Mathf.Stepify(x, step.x), Mathf.Stepify(y, step.y), Mathf.Stepify(z, step.z));
        }

        public static Vector3 operator +(Vector3 left, Vector3 right) => new Vector3(left.x + right.x, left.y + right.y, left.z + right.z);

        public static Vector3 operator -(Vector3 left, Vector3 right) => new Vector3(left.x - right.x, left.y - right.y, left.z - right.z);

        public static Vector3 operator *(Vector3 vec, float scale) => new Vector3(vec.x * scale, vec.y * scale, vec.z * scale);

        public static Vector3 operator *(float scale, Vector3 vec) => new Vector3(vec.x * scale, vec.y * scale, vec.z * scale);

        public static bool operator ==(Vector3 left, Vector3 right) => left.Equals(right);

        public static bool operator !=(Vector3 left, Vector3 right) => !left.Equals(right);

        public override bool Equals(object obj) => obj is Vector3 other && Equals(other);

        public bool Equals(Vector3 other) => x == other.x && y == other.y && z == other.z;

        public override int GetHashCode() => y.GetHashCode() ^ x.GetHashCode() ^ z.GetHashCode();

        public override string ToString() => string.Format("({0}, {1}, {2})", x.ToString(), y.ToString(), z.ToString());
    }
}
