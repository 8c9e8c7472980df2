// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Godot
{
    public class Node : Object
    {
        private static int _nameCounter;

        private readonly List<Node> _children = new List<Node>();
        private Node _parent;
        private string _name = string.Empty;
        private bool _ready;
        private bool? _processing;
        private SceneTree _tree;

        // A parent that no scene made and that GetNode created on its way: it may be asked later as a finer type.
        internal bool Placeholder { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                _parent?.MakeNameUnique(this);
            }
        }

        public Node Owner { get; set; }

        public virtual void _EnterTree() { }

        public virtual void _ExitTree() { }

        public virtual void _Ready() { }

        public virtual void _Process(float delta) { }

        public void AddChild(Node node, bool legibleUniqueName = false)
        {
            // Godot prints this error and returns without adding the node. This stub throws
            // instead. The legibleUniqueName argument is ignored here, so every generated name has
            // the "@Type@N" form, while Godot gives short readable names when that argument is
            // true.
            if (node._parent != null)
                throw new InvalidOperationException($"Can't add child '{node.Name}' to '{Name}', already has a parent '{node._parent.Name}'.");

            node._parent = this;
            _children.Add(node);
            MakeNameUnique(node);

            if (IsInsideTree()) node.EnterTree(_tree);
        }

        public void RemoveChild(Node node)
        {
            // Godot reports an error when the node is not a child of this node. This stub returns
            // without any message.
            if (node._parent != this) return;
            var exited = node.IsInsideTree() ? node.ExitTree() : Array.Empty<Node>();
            _children.Remove(node);
            node._parent = null;

            // Once out of its parent, the node and its children (these first) tell that they left the tree.
            foreach (var n in exited)
                n.EmitSignal("tree_exited");
        }

        public void MoveChild(Node childNode, int toPosition)
        {
            _children.Remove(childNode);
            // An index past the end puts the child last, where Godot reports an error and leaves
            // the order as it was.
            _children.Insert(Math.Min(toPosition, _children.Count), childNode);
        }

        public int GetChildCount() => _children.Count;

        public Node GetChild(int idx) => _children[idx];

        public T GetChild<T>(int idx) where T : class => (T)(object)GetChild(idx);

        public Collections.Array GetChildren() => new Collections.Array(_children);

        public int GetIndex() => _parent?._children.IndexOf(this) ?? -1;

        public Node GetParent() => _parent;

        public T GetParent<T>() where T : class => (T)(object)_parent;

        public T GetOwner<T>() where T : class => (T)(object)Owner;

        public Node GetNode(NodePath path) => GetNode<Node>(path);

        public T GetNode<T>(NodePath path) where T : class
        {
            string p = path?.ToString();
            if (string.IsNullOrEmpty(p))
                throw new NullReferenceException($"Node not found: \"\" (relative to \"{Name}\").");

            Node node = p.StartsWith("/") ? GetTree().Root : this;
            var parts = p.Trim('/').Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (p.StartsWith("/") && i == 0 && part == "root") continue;
                if (part == ".") continue;
                if (part == "..")
                {
                    node = node._parent ?? throw new NullReferenceException($"Node not found: \"{p}\".");
                    continue;
                }

                var child = node._children.FirstOrDefault(c => c.Name == part);
                bool last = i == parts.Length - 1;
                // A missing node is made here and added under its parent: a script class or T at
                // the end of the path, and a placeholder Node on the way. Godot creates nothing;
                // it reports "Node not found" and gives null.
                if (child == null)
                {
                    child = last ? NewNodeFor<T>(part) : new Node { Placeholder = true };
                    if (child == null) return null;
                    child.Name = part;
                    child.Owner = this;
                    node.AddChild(child);
                }
                else if (last && child.Placeholder && child is not T)
                {
                    child = child.ReplaceWith(NewNodeFor<T>(part));
                }
                node = child;
            }
            return (T)(object)node;
        }

        public Node GetNodeOrNull(NodePath path) => GetNodeOrNull<Node>(path);

        public T GetNodeOrNull<T>(NodePath path) where T : class
        {
            string p = path?.ToString();
            if (string.IsNullOrEmpty(p)) return null;
            Node node = this;
            // Only relative paths resolve here. A path starting with "/" splits into an empty
            // first part that matches no child, so it gives null, while Godot resolves it from the
            // root.
            foreach (var part in p.Split('/'))
            {
                node = part == ".." ? node?._parent : part == "." ? node : node?._children.FirstOrDefault(c => c.Name == part);
                if (node == null) return null;
            }
            return node as T;
        }

        public void QueueFree()
        {
            if (MessageQueue.IsQueuedForDeletion(this)) return;
            MessageQueue.PushFree(this);
        }

        public bool IsInsideTree() => _tree != null;

        public SceneTree GetTree() => _tree;

        public Viewport GetViewport()
        {
            for (Node n = this; n != null; n = n._parent)
                if (n is Viewport viewport) return viewport;
            return null;
        }

        public void SetProcess(bool enable) => _processing = enable;

        public bool IsProcessing() => _processing ?? OverridesProcess();

        internal virtual void InternalProcess(float delta) { }

        internal void EnterAsRoot(SceneTree tree) => EnterTree(tree);

        internal List<Node> SelfAndDescendants()
        {
            var nodes = new List<Node>();
            var stack = new Stack<Node>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                nodes.Add(node);
                for (int i = node._children.Count - 1; i >= 0; i--)
                    stack.Push(node._children[i]);
            }
            return nodes;
        }

        internal void FreeNode()
        {
            if (Freed) return;
            _parent?.RemoveChild(this);
            foreach (var n in SelfAndDescendants().ToArray())
                n.Freed = true;
        }

        private static readonly Dictionary<Type, bool> ProcessOverrides = new Dictionary<Type, bool>();

        private bool OverridesProcess()
        {
            var type = GetType();
            lock (ProcessOverrides)
            {
                if (!ProcessOverrides.TryGetValue(type, out bool overrides))
                    ProcessOverrides[type] = overrides = type.GetMethod(nameof(_Process), new[] { typeof(float) }).DeclaringType != typeof(Node);
                return overrides;
            }
        }

        private void EnterTree(SceneTree tree)
        {
            var nodes = SelfAndDescendants().ToArray();
            foreach (var node in nodes)
            {
                node._tree = tree;
                Guard(node._EnterTree);
                // Godot also emits "tree_entered" for each node after _EnterTree. This stub emits
                // only the tree's "node_added".
                tree.EmitSignal("node_added", node);
            }
            foreach (var node in Enumerable.Reverse(nodes))
            {
                if (node._ready || !node.IsInsideTree()) continue;
                node._ready = true;
                Guard(node._Ready);
                node.EmitSignal("ready");
            }
        }

        // The node and its children (these first) leave the tree; returns them in that order.
        private Node[] ExitTree()
        {
            var nodes = Enumerable.Reverse(SelfAndDescendants()).ToArray();
            foreach (var node in nodes)
            {
                // Godot emits "tree_exiting" before _ExitTree. This stub has no such signal and
                // emits only "tree_exited" after removal.
                Guard(node._ExitTree);
                node._tree = null;
            }
            return nodes;
        }

        private void MakeNameUnique(Node node)
        {
            if (string.IsNullOrEmpty(node._name))
                node._name = $"@{node.GetType().Name}@{++_nameCounter}";
            while (_children.Any(c => c != node && c._name == node._name))
                node._name = $"@{node._name.Trim('@')}@{++_nameCounter}";
        }

        // The placeholder's place, name, owner and children go to the finer node.
        private Node ReplaceWith(Node node)
        {
            var parent = _parent;
            int index = GetIndex();
            node._name = _name;
            node.Owner = Owner;
            foreach (var child in _children.ToArray())
            {
                _children.Remove(child);
                child._parent = node;
                node._children.Add(child);
            }
            parent.RemoveChild(this);
            Freed = true;
            parent.AddChild(node);
            parent.MoveChild(node, index);
            return node;
        }

        // The script class named like the node where it exists and fits T, else T itself.
        private static Node NewNodeFor<T>(string name) where T : class
        {
            var type = ScriptClasses.Find(name, typeof(T));
            if (type == null && typeof(Node).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract)
                type = typeof(T);
            return type == null ? null : (Node)Activator.CreateInstance(type);
        }
    }

    internal static class ScriptClasses
    {
        private static Dictionary<string, List<Type>> _byName;
        private static int _assemblyCount;

        public static Type Find(string name, Type fits)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (_byName == null || assemblies.Length != _assemblyCount)
            {
                _assemblyCount = assemblies.Length;
                _byName = assemblies
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                    .Where(t => typeof(Node).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                    .GroupBy(t => t.Name)
                    .ToDictionary(g => g.Key, g => g.OrderBy(t => t.Namespace == null ? 0 : t.Namespace == "Godot" ? 2 : 1).ToList());
            }
            return _byName.TryGetValue(name, out var types) ? types.FirstOrDefault(fits.IsAssignableFrom) : null;
        }
    }
}
