// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
namespace Godot
{
    public class Viewport : Node
    {
        public enum MSAA { Disabled, Msaa2x, Msaa4x, Msaa8x, Msaa16x }

        internal static readonly Vector2 DefaultSize = new Vector2(720, 1280);

        private readonly ViewportTexture _texture = new ViewportTexture();

        public Vector2 Size { get; set; } = DefaultSize;

        public bool Disable3d { get; set; }

        public MSAA Msaa { get; set; }

        // Where the touch or the mouse is: set by the host part (a test or the start).
        public Vector2 MousePosition { get; set; }

        public Vector2 GetMousePosition() => MousePosition;

        public ViewportTexture GetTexture() => _texture;

        /// <summary>
        /// Returns the first Camera among this node and its descendants that reports this viewport,
        /// without checking which camera is current as Godot does.
        /// </summary>
        public Camera GetCamera()
        {
            foreach (var node in SelfAndDescendants())
                if (node is Camera camera && node.GetViewport() == this) return camera;
            return null;
        }
    }

    public static class Engine
    {
        public static int TargetFps { get; set; }
    }

    public static class OS
    {
        public static string GetName() => System.OperatingSystem.IsWindows() ? "Windows" : System.OperatingSystem.IsMacOS() ? "OSX" : "X11";

        /// <summary>
        /// Always the default 720 by 1280 rectangle at the origin, not the device's real safe area
        /// as in Godot.
        /// </summary>
        public static Rect2 GetWindowSafeArea() => new Rect2(Vector2.Zero, Viewport.DefaultSize);

        // Nothing is opened here: the address is printed.
        public static Error ShellOpen(string uri)
        {
            GD.Print("OS.ShellOpen: ", uri);
            return Error.Ok;
        }
    }

    public static class TranslationServer
    {
        /// <summary>
        /// Messages come back untranslated and the locale is fixed at "en"; Godot looks the key up
        /// in its loaded translations.
        /// </summary>
        public static string Translate(string message) => message;

        public static string GetLocale() => "en";
    }

    public enum ButtonList { Left = 1, Right = 2, Middle = 3, WheelUp = 4, WheelDown = 5 }

    // Input events are plain objects that a caller builds and hands in.
    public class InputEvent : Reference
    {
        public bool IsPressed() => this switch
        {
            InputEventScreenTouch t => t.Pressed,
            InputEventMouseButton m => m.Pressed,
            _ => false,
        };
    }

    public class InputEventScreenTouch : InputEvent
    {
        public int Index { get; set; }

        public Vector2 Position { get; set; }

        public bool Pressed { get; set; }
    }

    public class InputEventScreenDrag : InputEvent
    {
        public int Index { get; set; }

        public Vector2 Position { get; set; }

        public Vector2 Relative { get; set; }
    }

    public class InputEventMouseButton : InputEvent
    {
        public int ButtonIndex { get; set; }

        public bool Pressed { get; set; }
    }

    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property)]
    public class ExportAttribute : System.Attribute
    {
        public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class ToolAttribute : System.Attribute { }

    public enum PropertyHint { None, Range, Enum }
}
