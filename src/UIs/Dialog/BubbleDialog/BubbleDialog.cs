/*
 * Shows a text bubble: Popup writes the text into the Label child, moves the control to the given
 * position, shows or hides the Leg child, then shows the control; _Ready must have cached both
 * children first.
 */
using Godot;

public sealed class BubbleDialog : Control
{
    private Label label;
    private Control leg;

    public override void _Ready()
    {
        label = GetNode<Label>("Label");
        leg = GetNode<Control>("Leg");
    }

    public void SetText(string text)
    {
        label.Text = text;
    }

    public void Popup(string text, Vector2 position, bool legVisible)
    {
        SetText(text);
        RectPosition = position;
        leg.Visible = legVisible;
        Show();
    }
}
