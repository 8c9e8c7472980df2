// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System.Linq;

namespace Godot
{
    public class MainLoop : Object
    {
        public const int NotificationWmQuitRequest = 1006;
        public const int NotificationWmGoBackRequest = 1007;
        public const int NotificationApplicationResumed = 1014;
        public const int NotificationApplicationPaused = 1015;
    }

    // The engine's main loop: a root viewport and a frame step that runs processing, timers, tweens, deferred calls and frees.
    public class SceneTree : MainLoop
    {
        public SceneTree()
        {
            Root = new Viewport { Name = "root" };
            Root.EnterAsRoot(this);
        }

        public Viewport Root { get; }

        public bool Quitting { get; private set; }

        internal float FrameDelta { get; private set; }

        /// <summary>
        /// The exit code is dropped here; Godot quits the process with it.
        /// </summary>
        public void Quit(int exitCode = -1) => Quitting = true;

        // One frame of `delta` seconds.
        public void Step(float delta)
        {
            FrameDelta = delta;
            foreach (var node in Root.SelfAndDescendants().ToArray())
            {
                if (!IsInstanceValid(node) || !node.IsInsideTree()) continue;
                Guard(() => node.InternalProcess(delta));
                if (node.IsProcessing()) Guard(() => node._Process(delta));
            }
            MessageQueue.Flush();
            MessageQueue.FlushFree();
            EmitSignal("idle_frame");
        }
    }
}
