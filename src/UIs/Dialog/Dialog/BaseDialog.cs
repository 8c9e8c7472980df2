/*
 * Base class for the game's animated panels. _Ready finds the shared child nodes, centres the
 * dialog container's pivot so its scaling and rotation happen around the middle, and raises its
 * z-index. ShowDialog and HideDialog play the "Show" and "Hide" animations. Subclasses fetch their
 * controls through ContentGetNode, with paths relative to the content container.
 */
using Godot;

public class BaseDialog : Panel
{
  [Export] bool DismissFocusExited = default;

  protected MarginContainer dialogContainer;
  protected MarginContainer contentContainer;
  protected AnimationPlayer animationPlayer;
  private bool _onHide = false;

  public override void _Ready()
  {
    animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer");
    dialogContainer = GetNode<MarginContainer>("DialogContainer");
    contentContainer = GetNode<MarginContainer>("DialogContainer/ContentContainer");
    var size = dialogContainer.RectSize;
    dialogContainer.RectPivotOffset = new Vector2(size.x / 2f, size.y / 2f);
    VisualServer.CanvasItemSetZIndex(GetCanvasItem(), 1);
  }

  public virtual void ShowDialog()
  {
    // A show request is dropped while any animation is playing.
    if (!animationPlayer.IsPlaying())
    {
      _onHide = false;
      animationPlayer.Play("Show");
    }
  }

  public virtual void HideDialog()
  {
    // _onHide stops a repeated hide from replaying the animation once hiding has begun.
    if (!animationPlayer.IsPlaying() && !_onHide)
    {
      _onHide = true;
      animationPlayer.Play("Hide");
    }
  }

  protected TNode ContentGetNode<TNode>(NodePath path) where TNode : class
  {
    return contentContainer.GetNode<TNode>(path);
  }

  private void OnBaseDialog_GUI_Input(InputEvent @event)
  {
    if (@event is InputEventScreenTouch screenTouchEvent && !screenTouchEvent.Pressed)
    {
      // Only a touch release dismisses the dialog, and only when this exported flag is set.
      if (DismissFocusExited)
      {
        HideDialog();
      }
    }
    @event.Dispose();
  }
}
