/*
 * Provides the shared base for item tiles. It looks up the name label, icon and tween and fills
 * them from an `Item`. It turns first-finger touches on the body into a shrink on press and a
 * restore with sound on release. Subclasses react by overriding `BodyPressed` and `BodyRelease`.
 */
using Godot;

public class ItemRectBase : Control
{
    protected Tween tween;
    protected Label labelName;
    protected TextureRect itemIcon;
    private static readonly Texture QuestionMarkIcon = GD.Load<Texture>("res://UIs/TabPages/Textures/QuestionMarkIcon.png");

    public Item Item { get; protected set; }
    
    public override void _Ready()
    {
        tween = GetNode<Tween>("Tween");
        labelName = GetNode<Label>("Body/ContentMargin/Content/LabelName");
        itemIcon = GetNode<TextureRect>("Body/ContentMargin/Content/ImageFrame/ItemIcon");
    }

    /// <summary>
    /// Requires `_Ready` to have run, since the label and icon are looked up there. An item without
    /// an icon shows the shared question-mark texture.
    /// </summary>
    public void SetItem(Item item)
    {
        Item = item;
        labelName.Text = item.Name;
        itemIcon.Texture = item.Icon ?? QuestionMarkIcon;
    }

    protected virtual void BodyRelease() { }

    protected virtual void BodyPressed() { }

    /// <summary>
    /// Only touch index 0 counts, so other fingers neither animate the tile nor reach the hooks.
    /// The pop sound plays on release only. Subclass hooks run after the scale tween has been
    /// queued.
    /// </summary>
    protected void OnBody_GUI_Input(InputEvent @event)
    {
        if(@event is InputEventScreenTouch down && down.Pressed && down.Index == 0)
        {
            var scale = new Vector2(0.95f, 0.95f);
            TweenScale(in scale);
            BodyPressed();
        }
        else if(@event is InputEventScreenTouch up && !up.Pressed && up.Index == 0)
        {
            Audio.AudioManager.Play("ButtonPop");
            var scale = new Vector2(1f, 1f);
            TweenScale(in scale);
            BodyRelease();
        }
        @event.Dispose();
    }

    void TweenScale(in Vector2 scale)
    {
        tween.InterpolateProperty(
            this, 
            "rect_scale", 
            null, 
            scale, 
            0.1f, 
            Tween.TransitionType.Cubic, 
            Tween.EaseType.Out
        );
        tween.Start();
    }
}
