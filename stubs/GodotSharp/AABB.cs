// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
namespace Godot
{
    public struct AABB
    {
        public Vector3 Size { get; set; }
    }
}
