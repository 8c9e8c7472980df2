// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
namespace Godot
{
    public static class Colors
    {
        public static Color White => new Color(1f, 1f, 1f, 1f);
        public static Color Transparent => new Color(1f, 1f, 1f, 0f);
    }
}
