/*
 * A strip of remove and rotate buttons that slides in and out with a shared Tween and raises
 * events when a button is pressed. Init must run before ShowButtons, because it supplies the
 * tween, the toolbar and the level manager that ShowButtons reads. _buttonVisible keeps repeated
 * show or hide calls from restarting the animation. Presses are ignored once it is false.
 */
using Godot;
using System;

public sealed class FloatButtons : Control
{
    public event Action RemoveButtonPressed;

    public event Action RotateLeftButtonPressed;

    public event Action RotateRightButtonPressed;

    private bool _buttonVisible;

    private Tween tween;

    private LevelManager levelManager;

    private Toolbar toolbar;

    public void Init(Toolbar toolbar, Tween tween)
    {
        this.tween = tween;
        this.toolbar = toolbar;
        levelManager = LevelManager.Current;
    }

    public void ShowButtons()
    {
        // Shows the buttons only when the level manager reports Closed, the toolbar is at half
        // height and the buttons are not already shown.
        if (levelManager.State == LevelManager.Status.Closed && toolbar.State == Toolbar.States.Half && !_buttonVisible)
        {
            _buttonVisible = true;
            tween.InterpolateProperty(this, "rect_position", null, new Vector2(0, 5), 0.15f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
            tween.Start();
            Show();
        }
    }

    public void HideButtons()
    {
        if (_buttonVisible)
        {
            _buttonVisible = false;
            // Slides down to y = 60 and then calls the node's hide method after the same 0.15 s,
            // so it disappears once the slide ends.
            tween.InterpolateProperty(this, "rect_position", null, new Vector2(0, 60), 0.15f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
            tween.InterpolateCallback(this, 0.15f, "hide");
            tween.Start();
        }
    }

    private void OnRotateLeftButton_Pressed()
    {
        // The flag is cleared as soon as hiding starts, so presses during the slide-out are
        // dropped.
        if (!_buttonVisible) return;
        RotateLeftButtonPressed.Invoke();
    }

    private void OnRotateRightButton_Pressed()
    {
        if (!_buttonVisible) return;
        RotateRightButtonPressed.Invoke();
    }

    private void OnRemoveButton_Pressed()
    {
        if (!_buttonVisible) return;
        RemoveButtonPressed.Invoke();
    }

    private void OnFloatButton_Down()
    {
        Audio.AudioManager.Play("ButtonPush");
    }

    private void OnFloatButton_Up()
    {
        Audio.AudioManager.Play("ButtonPop");
    }
}
