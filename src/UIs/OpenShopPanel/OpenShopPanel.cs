/*
 * Slide-in panel holding the open-shop button. It comes on screen while the level is closed and
 * leaves when the level opens, and the button is enabled only while the layout validates. The
 * dialog callback saves the layout, bakes the navigation mesh and records the save with the task
 * tracker.
 */
using Godot;

public sealed class OpenShopPanel : PanelContainer
{
    /// <summary>
    /// Starts true so the first ShowPanel slides in; ShowPanel and HidePanel check it so repeated
    /// calls don't restart the tween.
    /// </summary>
    private bool isHidden = true;

    private Tween tween;
    private ToolboxButton openShopBtn;

    public override void _Ready()
    {
        tween = GetNode<Tween>("Tween");
        openShopBtn = GetNode<ToolboxButton>("VBox/OpenShopButton");

        LevelManager.Layout.Validated += OnLayout_Validated;
        LevelManager.Current.StateChanged += OnLevelManager_StateChanged;

        if (LevelManager.Current.State == LevelManager.Status.Closed)
        {
            ShowPanel();
        }
    }

    private void OnLevelManager_StateChanged(LevelManager.Status state)
    {
        switch (state)
        {
            case LevelManager.Status.Open:
                HidePanel();
                break;

            case LevelManager.Status.Closed:
                ShowPanel();
                break;
        }
    }

    private void OnLayout_Validated(bool valid)
    {
        openShopBtn.Disabled = !valid;
    }

    private void OnOpenShopButton_Pressed()
    {
        // Ignored while the panel is off screen or sliding away.
        if (isHidden) return;

        InGameUI.Dialog.ShowDialog("OPEN_SHOP_MSG", () =>
        {
            LevelManager.Layout.SaveLayout();
            LevelManager.Current.BakeNavigationMesh();
            Game.TaskTracker.LayoutSave();
        }, Dialog.Button.YesNo);
    }

    public void ShowPanel()
    {
        if (isHidden)
        {
            isHidden = false;
            tween.InterpolateProperty(this, "rect_position",
                GetHidePosition(), GetShowPosition(), 0.38f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
            tween.Start();
        }
    }

    public void HidePanel()
    {
        if (!isHidden)
        {
            isHidden = true;
            tween.InterpolateProperty(this, "rect_position",
                GetShowPosition(), GetHidePosition(), 0.38f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
            tween.Start();
        }
    }

    private Vector2 GetHidePosition()
    {
        // For a 1280-wide viewport the panel rests at x 1285 when hidden, just past the right
        // edge, and at x 1080 when shown; y stays 85.
        float xPos = GetViewportWidth() + 5f;
        return new Vector2(xPos, 85f);
    }

    private Vector2 GetShowPosition()
    {
        float xPos = GetViewportWidth() - 200f;
        return new Vector2(xPos, 85f);
    }

    private float GetViewportWidth()
    {
        return GetViewportRect().Size.x;
    }
}
