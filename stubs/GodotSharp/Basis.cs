// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
namespace Godot
{
    // Nothing is rendered: a transform's basis is only handed on.
    public struct Basis
    {
    }
}
