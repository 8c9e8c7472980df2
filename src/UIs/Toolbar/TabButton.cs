/*
 * A toolbar tab drawn as a nine-patch. It swaps between normal and active textures, raises its
 * draw order while active and can show an indicator dot. A touch by the first finger shrinks the
 * icon and starts a press. The next touch event while pressing raises Pressed with this tab and
 * grows the icon back. Icon can be set in the editor and reaches the TabIcon child once _Ready has
 * found it.
 */
using Godot;

[Tool]
public class TabButton : NinePatchRect
{
    public delegate void TabPressedHandler(TabButton tabButton);

    public event TabPressedHandler Pressed;

    private static readonly Texture textureNormal = GD.Load<Texture>("res://UIs/Toolbar/Textures/ToolbarTab_Normal.png");
    private static readonly Texture textureActive = GD.Load<Texture>("res://UIs/Toolbar/Textures/ToolbarTab_Active.png");

    [Export]
    private Toolbar.Tabs tab;

    private Texture icon;
    private bool isPressing;
    private Tween tween;
    private Panel indicator;
    private TextureRect tabIcon;

    [Export]
    public Texture Icon
    {
        get => icon;
        set
        {
            icon = value;
            if (tabIcon != null)
            {
                tabIcon.Texture = icon;
            }
        }
    }

    public Toolbar.Tabs Tab => tab;

    public TextureRect IconRect => tabIcon;

    public override void _Ready()
    {
        tween = GetNode<Tween>("Tween");
        tabIcon = GetNode<TextureRect>("TabIcon");
        indicator = GetNode<Panel>("TabIcon/Indicator");
        tabIcon.Texture = icon;
    }

    public void ShowIndicator()
    {
        indicator.Show();
    }

    /// <summary>
    /// Activating also clears the indicator, and a z-index of 1 draws this tab above its
    /// neighbours. Deactive puts the z-index back to 0.
    /// </summary>
    public void Active()
    {
        indicator.Hide();
        Texture = textureActive;
        VisualServer.CanvasItemSetZIndex(this.GetCanvasItem(), 1);
    }

    public void Deactive()
    {
        Texture = textureNormal;
        VisualServer.CanvasItemSetZIndex(this.GetCanvasItem(), 0);
    }

    private void OnTabButton_GUI_Input(InputEvent @event)
    {
        // Only a press by touch index 0 starts a press.
        if (@event is InputEventScreenTouch touch && touch.Pressed && touch.Index == 0)
        {
            isPressing = true;
            PlayScaleDownAnim();
        }
        else if (@event is InputEventScreenTouch && isPressing)
        {
            isPressing = false;
            Pressed?.Invoke(this);
            PlayScaleUpAnim();
        }
        // The event is disposed once handled.
        @event.Dispose();
    }

    private void PlayScaleDownAnim()
    {
        Audio.AudioManager.Play("ButtonPush");
        tween.InterpolateProperty(tabIcon, "rect_scale", null, new Vector2(0.9f, 0.9f), 0.1f, Tween.TransitionType.Quad, Tween.EaseType.InOut);
        tween.Start();
    }

    private void PlayScaleUpAnim()
    {
        Audio.AudioManager.Play("ButtonPop");
        tween.InterpolateProperty(tabIcon, "rect_scale", null, Vector2.One, 0.1f, Tween.TransitionType.Quad, Tween.EaseType.InOut);
        tween.Start();
    }
}
