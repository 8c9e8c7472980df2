// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
namespace Godot
{
    public sealed class NodePath
    {
        private readonly string _path;

        public NodePath(string path = "")
        {
            _path = path ?? string.Empty;
        }

        public override string ToString() => _path;

        public static implicit operator NodePath(string path) => new NodePath(path);

        public static implicit operator string(NodePath path) => path?._path;
    }
}
