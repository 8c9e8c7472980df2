/*
 * A tool panel that slides sideways: in to x = 528 when shown, out to x = 610 and then hidden.
 * toolVisible makes repeated show or hide calls do nothing.
 */
using Godot;

public class FloatTools : Control
{
    private bool toolVisible;

    private Tween tween;

    public override void _Ready()
    {
        tween = GetNode<Tween>("Tween");
    }

    public void ShowTools()
    {
        if(!toolVisible)
        {
            toolVisible = true;
            tween.InterpolateProperty(this, "rect_position", null, new Vector2(528, 0), 0.15f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
            tween.Start();
            Show();
        }
    }

    public void HideTools()
    {
        if (toolVisible)
        {
            toolVisible = false;
            tween.InterpolateProperty(this, "rect_position", null, new Vector2(610, 0), 0.15f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
            // The hide callback fires at 0.15 s, when the slide-out ends.
            tween.InterpolateCallback(this, 0.15f, "hide");
            tween.Start();
        }
    }
}
