// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System;

namespace Godot
{
    public struct Transform : IEquatable<Transform>
    {
        public Basis basis;
        public Vector3 origin;

        public Transform(Basis basis, Vector3 origin)
        {
            this.basis = basis;
            this.origin = origin;
        }

        public static Transform Identity => new Transform(Basis.Identity, Vector3.Zero);

        public Vector3 Xform(Vector3 v) => basis.Xform(v) + origin;

        public static Transform operator *(Transform left, Transform right)
        {
            return new Transform(left.basis * right.basis, left.Xform(right.origin));
        }

        public static bool operator ==(Transform left, Transform right) => left.Equals(right);

        public static bool operator !=(Transform left, Transform right) => !left.Equals(right);

        public override bool Equals(object obj) => obj is Transform other && Equals(other);

        public bool Equals(Transform other) => basis.Equals(other.basis) && origin.Equals(other.origin);

        public override int GetHashCode() => basis.GetHashCode() ^ origin.GetHashCode();

        public override string ToString() => string.Format("{0} - {1}", basis.ToString(), origin.ToString());
    }
}
