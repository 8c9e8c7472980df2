// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System;

namespace Godot
{
    // A 3x3 matrix kept by rows; x, y and z are its columns (the local axes).
    public struct Basis : IEquatable<Basis>
    {
        public Vector3 Row0;
        public Vector3 Row1;
        public Vector3 Row2;

        public Basis(Vector3 column0, Vector3 column1, Vector3 column2)
        {
            Row0 = new Vector3(column0.x, column1.x, column2.x);
            Row1 = new Vector3(column0.y, column1.y, column2.y);
            Row2 = new Vector3(column0.z, column1.z, column2.z);
        }

        // Rotation from Euler angles in radians, in Godot's YXZ order.
        public Basis(Vector3 euler)
        {
            float c = Mathf.Cos(euler.x);
            float s = Mathf.Sin(euler.x);
            Basis xmat = FromRows(new Vector3(1f, 0f, 0f), new Vector3(0f, c, -s), new Vector3(0f, s, c));

            c = Mathf.Cos(euler.y);
            s = Mathf.Sin(euler.y);
            Basis ymat = FromRows(new Vector3(c, 0f, s), new Vector3(0f, 1f, 0f), new Vector3(-s, 0f, c));

            c = Mathf.Cos(euler.z);
            s = Mathf.Sin(euler.z);
            Basis zmat = FromRows(new Vector3(c, -s, 0f), new Vector3(s, c, 0f), new Vector3(0f, 0f, 1f));

            this = ymat * xmat * zmat;
        }

        private static Basis FromRows(Vector3 row0, Vector3 row1, Vector3 row2)
        {
            Basis b = default;
            b.Row0 = row0;
            b.Row1 = row1;
            b.Row2 = row2;
            return b;
        }

        public static Basis Identity => FromRows(new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f), new Vector3(0f, 0f, 1f));

        public Vector3 x
        {
            get => new Vector3(Row0.x, Row1.x, Row2.x);
            set
            {
                Row0.x = value.x;
                Row1.x = value.y;
                Row2.x = value.z;
            }
        }

        public Vector3 y
        {
            get => new Vector3(Row0.y, Row1.y, Row2.y);
            set
            {
                Row0.y = value.x;
                Row1.y = value.y;
                Row2.y = value.z;
            }
        }

        public Vector3 z
        {
            get => new Vector3(Row0.z, Row1.z, Row2.z);
            set
            {
                Row0.z = value.x;
                Row1.z = value.y;
                Row2.z = value.z;
            }
        }

        // Euler angles in radians (YXZ order) of the rotation, any scale removed.
        public Vector3 GetEuler()
        {
            Basis m = new Basis(x.Normalized(), y.Normalized(), z.Normalized());
            Vector3 euler = Vector3.Zero;

            float mzy = m.Row1.z;
            if (mzy < 1.0f)
            {
                if (mzy > -1.0f)
                {
                    euler.x = Mathf.Asin(-mzy);
                    euler.y = Mathf.Atan2(m.Row0.z, m.Row2.z);
                    euler.z = Mathf.Atan2(m.Row1.x, m.Row1.y);
                }
                else
                {
                    euler.x = Mathf.Pi * 0.5f;
                    euler.y = -Mathf.Atan2(-m.Row0.y, m.Row0.x);
                }
            }
            else
            {
                euler.x = -Mathf.Pi * 0.5f;
                euler.y = -Mathf.Atan2(-m.Row0.y, m.Row0.x);
            }
            return euler;
        }

        public Vector3 Xform(Vector3 v) => new Vector3(Row0.Dot(v), Row1.Dot(v), Row2.Dot(v));

        public static Basis operator *(Basis left, Basis right)
        {
            Vector3 c0 = right.x;
            Vector3 c1 = right.y;
            Vector3 c2 = right.z;
            return FromRows(
                new Vector3(left.Row0.Dot(c0), left.Row0.Dot(c1), left.Row0.Dot(c2)),
                new Vector3(left.Row1.Dot(c0), left.Row1.Dot(c1), left.Row1.Dot(c2)),
                new Vector3(left.Row2.Dot(c0), left.Row2.Dot(c1), left.Row2.Dot(c2)));
        }

        public static bool operator ==(Basis left, Basis right) => left.Equals(right);

        public static bool operator !=(Basis left, Basis right) => !left.Equals(right);

        public override bool Equals(object obj) => obj is Basis other && Equals(other);

        public bool Equals(Basis other) => Row0.Equals(other.Row0) && Row1.Equals(other.Row1) && Row2.Equals(other.Row2);

        public override int GetHashCode() => Row0.GetHashCode() ^ Row1.GetHashCode() ^ Row2.GetHashCode();

        public override string ToString() => string.Format("({0}, {1}, {2})", x.ToString(), y.ToString(), z.ToString());
    }
}
