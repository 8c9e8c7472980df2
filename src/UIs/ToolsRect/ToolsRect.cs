/*
 * A touchable tool tile that shows an exported name and icon; the Tool attribute makes this code
 * run in the editor too. A first-finger press plays a sound, raises Holding and shrinks the tile
 * to 95%. The matching release raises Released and restores full size. Drags scroll the tile's
 * grandparent ScrollContainer unless the farm tab reports a tool in use, so the strip scrolls only
 * while no tool is being dragged out.
 */
using System;
using Godot;
using Audio;

[Tool]
public class ToolsRect : NinePatchRect
{
    public delegate void TouchHandler(ToolsRect rect);
    public event TouchHandler Holding;
    public event TouchHandler Released;

    private string _toolName = "ToolName";
    /// <summary>
    /// The setters update the child nodes only once _Ready has fetched them; values set earlier are
    /// stored and applied by UpdateContent.
    /// </summary>
    [Export] public string ToolName { 
        get {
            return _toolName;
        }
        set {
            _toolName = value;
            if (lblName != null)
            {
                lblName.Text = _toolName;
            }
        }
    }
    private Texture _icon;
    [Export] public Texture Icon {
        get {
            return _icon;
        }
        set {
            _icon = value;
            if (iconRect != null)
            {
                iconRect.Texture = _icon;
            }
        }
    }

    // Node
    private Label lblName;
    private Tween tween;
    private TextureRect iconRect;
    private ScrollContainer scroll;
    private bool isPressed = false;

    public override void _Ready()
    {
        lblName = GetNode<Label>("VBox/Label");
        tween = GetNode<Tween>("Tween");
        iconRect = GetNode<TextureRect>("VBox/Frame/Icon");
        // Expects the tile to sit in a container that lies directly inside a ScrollContainer.
        scroll = GetParent().GetParent<ScrollContainer>();
        UpdateContent();
    }

    private void UpdateContent()
    {
        lblName.Text = _toolName;
        iconRect.Texture = _icon;
    }

    public Texture GetIcon()
    {
        return iconRect.Texture;
    }

    private void OnToolsRect_GUI_Input(InputEvent @event)
    {
        if (@event is InputEventScreenTouch touch)
        {
            if (touch.Pressed && touch.Index == 0)
            {
                AudioManager.Play("ButtonPop");
                Holding?.Invoke(this);
                Vector2 scale = new Vector2(0.95f, 0.95f);
                TweenScale(scale);
                isPressed = true;
            }
            else if(touch.Index == 0 && isPressed)
            {
                // A release counts only if this tile saw the press, because isPressed is set only
                // by a press on it.
                AudioManager.Play("ButtonPush");
                Released?.Invoke(this);
                Vector2 scale = new Vector2(1.0f, 1.0f);
                TweenScale(scale);
                isPressed = false;
            }
        }
        else if (@event is InputEventScreenDrag drag)
        {
            // Reads TabPageFarm.Current, so the farm tab must have become ready before any drag
            // reaches this tile.
            if (!TabPageFarm.Current.IsUsingTool)
            {
                // CeilToInt rounds up: a drag of 2.3 px to the right lowers the scroll by 3, and a
                // drag of 2.3 px to the left raises it by 2.
                scroll.ScrollHorizontal -= Mathf.CeilToInt(drag.Relative.x);
            }
        }
    }

    private void TweenScale(Vector2 toScale)
    {
        tween.InterpolateProperty(
            this, "rect_scale",
            null, toScale, 0.1f,
            Tween.TransitionType.Cubic, Tween.EaseType.Out
        );
        tween.Start();
    }
}
