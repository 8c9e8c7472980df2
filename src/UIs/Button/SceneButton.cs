/*
 * Drives a toolbar button that switches between the farm land and the shop scene and swaps its
 * icon to match. It hides while a level is closing or closed. On press it toggles the level
 * manager's farm land flag and collapses the toolbar to half height. Button down and up play
 * sounds and shrink or restore the scale.
 */
using Godot;

public class SceneButton : TextureButton
{
    /// <summary>
    /// Both textures are loaded for each instance when it is constructed, not once per class.
    /// </summary>
    readonly Texture ShopIcon = GD.Load<Texture>("res://UIs/Toolbar/Textures/ShopIcon.png");
    readonly Texture FarmLandIcon = GD.Load<Texture>("res://UIs/Toolbar/Textures/FarmLand.png");
    Tween tween;
    TextureRect icon;

    public override void _Ready()
    {
        tween = GetNode<Tween>("Tween");
        icon = GetNode<TextureRect>("Icon");

        // Matches the current level state at start-up; the subscription on the next line only
        // covers changes after this point.
        if(LevelManager.Current.State == LevelManager.Status.Closed)
            Hide();
        LevelManager.Current.StateChanged += OnLevelManager_StateChanged;
    }

    void OnLevelManager_StateChanged(LevelManager.Status status)
    {
        switch(status)
        {
            case LevelManager.Status.Open:
                Show();
                break;
            case LevelManager.Status.Closing: case LevelManager.Status.Closed:
                Hide();
                break;
        }
    }
    
    void OnSceneButton_Pressed()
    {
        // The icon is chosen from the state after the toggle: `ShopIcon` while `InFarmLand` is now
        // true, `FarmLandIcon` otherwise.
        LevelManager.Current.ToggleFarmLand();
        if(LevelManager.Current.InFarmLand)
            icon.Texture = ShopIcon;
        else
            icon.Texture = FarmLandIcon;

        Toolbar.Current.ShowHalf();
    }

    void OnSceneButton_Up()
    {
        Audio.AudioManager.Play("ButtonPop");
        tween.InterpolateProperty(
            this, 
            "rect_scale", 
            null, 
            new Vector2(1f, 1f), 
            0.1f, 
            Tween.TransitionType.Cubic, 
            Tween.EaseType.Out
            );
        tween.Start();
    }

    void OnSceneButton_Down()
    {
        // The 0.95 press scale and the 1.0 release scale both tween over 0.1 s with a cubic
        // ease-out. Each new call replaces the other's target on the same property.
        Audio.AudioManager.Play("ButtonPush");
        tween.InterpolateProperty(
            this, 
            "rect_scale", 
            null, 
            new Vector2(0.95f, 0.95f), 
            0.1f, 
            Tween.TransitionType.Cubic, 
            Tween.EaseType.Out
            );
        tween.Start();
    }
}
