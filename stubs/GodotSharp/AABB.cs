// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System;

namespace Godot
{
    public struct AABB : IEquatable<AABB>
    {
        private Vector3 _position;
        private Vector3 _size;

        public AABB(Vector3 position, Vector3 size)
        {
            _position = position;
            _size = size;
        }

        public Vector3 Position
        {
            get => _position;
            set => _position = value;
        }

        public Vector3 Size
        {
            get => _size;
            set => _size = value;
        }

        public Vector3 End
        {
            get => _position + _size;
            set => _size = value - _position;
        }

        public static bool operator ==(AABB left, AABB right) => left.Equals(right);

        public static bool operator !=(AABB left, AABB right) => !left.Equals(right);

        public override bool Equals(object obj) => obj is AABB other && Equals(other);

        public bool Equals(AABB other) => _position.Equals(other._position) && _size.Equals(other._size);

        public override int GetHashCode() => _position.GetHashCode() ^ _size.GetHashCode();

        public override string ToString() => string.Format("{0} - {1}", _position.ToString(), _size.ToString());
    }
}
