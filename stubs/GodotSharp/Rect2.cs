// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
namespace Godot
{
    public struct Rect2
    {
        public Rect2(Vector2 position, Vector2 size)
        {
            Position = position;
            Size = size;
        }

        public Vector2 Position { get; set; }

        public Vector2 Size { get; set; }

        public override string ToString() => $"({Position}, {Size})";
    }
}
