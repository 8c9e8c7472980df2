// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
// Nothing is drawn: these nodes keep the values that the scripts set and read.
namespace Godot
{
    public class CanvasItem : Node
    {
        public bool Visible { get; set; } = true;

        public Color Modulate { get; set; } = new Color(1, 1, 1);

        public Color SelfModulate { get; set; } = new Color(1, 1, 1);

        public Material Material { get; set; }

        public void Show() => Visible = true;

        public void Hide() => Visible = false;

        /// <summary>
        /// Does nothing in this stub; in Godot it queues a redraw that calls _Draw.
        /// </summary>
        public void Update() { }

        public RID GetCanvasItem() => new RID(this);

        public void SetAsToplevel(bool enable) => Toplevel = enable;

        internal bool Toplevel { get; private set; }

        public Vector2 GetGlobalMousePosition() => GetTree()?.Root.MousePosition ?? Vector2.Zero;

        public Rect2 GetViewportRect() => new Rect2(Vector2.Zero, GetViewport()?.Size ?? Viewport.DefaultSize);
    }

    public struct RID
    {
        internal RID(Object owner)
        {
            Owner = owner;
        }

        internal Object Owner { get; }
    }

    public static class VisualServer
    {
        /// <summary>
        /// Ignored here; Godot sets the item's z index for draw order.
        /// </summary>
        public static void CanvasItemSetZIndex(RID item, int zIndex) { }
    }

    public class Control : CanvasItem
    {
        public enum MouseFilterEnum { Stop, Pass, Ignore }

        [System.Flags]
        public enum SizeFlags { Fill = 1, Expand = 2, ExpandFill = 3, ShrinkCenter = 4, ShrinkEnd = 8 }

        private readonly System.Collections.Generic.Dictionary<string, int> _constants = new System.Collections.Generic.Dictionary<string, int>();

        public int SizeFlagsHorizontal { get; set; } = (int)SizeFlags.Fill;

        public int SizeFlagsVertical { get; set; } = (int)SizeFlags.Fill;

        public void AddConstantOverride(string name, int constant) => _constants[name] = constant;

        public Vector2 RectPosition { get; set; }

        public Vector2 RectSize { get; set; }

        public Vector2 RectMinSize { get; set; }

        public Vector2 RectScale { get; set; } = Vector2.One;

        public Vector2 RectPivotOffset { get; set; }

        public MouseFilterEnum MouseFilter { get; set; }

        /// <summary>
        /// Only adds RectPosition up the chain of Control parents; unlike Godot, scale, rotation
        /// and non-Control parents have no effect.
        /// </summary>
        public Vector2 RectGlobalPosition
        {
            get => ParentGlobalPosition() + RectPosition;
            set => RectPosition = value - ParentGlobalPosition();
        }

        public Rect2 GetGlobalRect() => new Rect2(RectGlobalPosition, RectSize);

        public void GrabFocus() { }

        private Vector2 ParentGlobalPosition()
            => !Toplevel && GetParent() is Control parent ? parent.RectGlobalPosition : Vector2.Zero;
    }

    /// <summary>
    /// These containers do not lay out their children, unlike Godot's, which size and place them.
    /// </summary>
    public class Container : Control { }

    public class MarginContainer : Container { }

    public class BoxContainer : Container { }

    public class VBoxContainer : BoxContainer { }

    public class HBoxContainer : BoxContainer { }

    public class GridContainer : Container
    {
        public int Columns { get; set; } = 1;
    }

    public class PanelContainer : Container { }

    public class ScrollContainer : Container
    {
        public int ScrollHorizontal { get; set; }

        public int ScrollVertical { get; set; }
    }

    public class ViewportContainer : Container { }

    public class Panel : Control { }

    public class ReferenceRect : Control { }

    public class Label : Control
    {
        public string Text { get; set; } = string.Empty;
    }

    public class TextureRect : Control
    {
        public enum StretchModeEnum { ScaleOnExpand, Scale, Tile, Keep, KeepCentered, KeepAspect, KeepAspectCentered, KeepAspectCovered }

        public Texture Texture { get; set; }

        public bool Expand { get; set; }

        public StretchModeEnum StretchMode { get; set; }
    }

    public class NinePatchRect : Control
    {
        public Texture Texture { get; set; }
    }

    public class LineEdit : Control
    {
        public string Text { get; set; } = string.Empty;
    }

    // "pressed" is emitted by whoever plays the press: EmitSignal("pressed").
    public class BaseButton : Control
    {
        public bool Disabled { get; set; }
    }

    public class Button : BaseButton { }

    public class ToolButton : Button { }

    public class TextureButton : BaseButton { }

    public class Range : Control
    {
        public double MaxValue { get; set; } = 100;

        /// <summary>
        /// Not clamped here; Godot's Range clamps Value between its minimum and MaxValue.
        /// </summary>
        public double Value { get; set; }
    }

    public class ProgressBar : Range { }

    public class TextureProgress : Range { }

    public class Slider : Range { }

    public class HSlider : Slider { }
}
