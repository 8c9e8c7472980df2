// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System;

namespace Godot
{
    public struct Rect2 : IEquatable<Rect2>
    {
        private Vector2 _position;
        private Vector2 _size;

        public Rect2(Vector2 position, Vector2 size)
        {
            _position = position;
            _size = size;
        }

        public Rect2(float x, float y, float width, float height)
        {
            _position = new Vector2(x, y);
            _size = new Vector2(width, height);
        }

        public Vector2 Position
        {
            get => _position;
            set => _position = value;
        }

        public Vector2 Size
        {
            get => _size;
            set => _size = value;
        }

        public Vector2 End
        {
            get => _position + _size;
            set => _size = value - _position;
        }

        public bool HasPoint(Vector2 point)
        {
            if (point.x < _position.x)
                return false;
            if (point.y < _position.y)
                return false;
            if (point.x >= _position.x + _size.x)
                return false;
            if (point.y >= _position.y + _size.y)
                return false;
            return true;
        }

        public static bool operator ==(Rect2 left, Rect2 right) => left.Equals(right);

        public static bool operator !=(Rect2 left, Rect2 right) => !left.Equals(right);

        public override bool Equals(object obj) => obj is Rect2 other && Equals(other);

        public bool Equals(Rect2 other) => _position.Equals(other._position) && _size.Equals(other._size);

        public override int GetHashCode() => _position.GetHashCode() ^ _size.GetHashCode();

        public override string ToString() => string.Format("({0}, {1})", _position.ToString(), _size.ToString());
    }
}
