/*
 * Shows a rating button only after the platform's in-app review request succeeds. It works through
 * an optional native services object and its signals. On `_Ready` it publishes itself as `Current`
 * and connects to the native signals. It asks for review info only if the user has not rated yet
 * and the player is at level 5 or above. A successful reply makes the button visible and
 * subscribes it to level state changes, so it hides while a level is closing or closed.
 */
using System;
using Godot;

public sealed class RatingButton : TextureButton
{
    /// <summary>
    /// Set in `_Ready`, so it is null until a button has entered the tree; a later instance
    /// replaces an earlier one.
    /// </summary>
    public static RatingButton Current { get; private set; } 

    Godot.Object services;
    Tween tween;
    bool requestSuccess = false;

    public override void _Ready()
    {
        Current = this;
        tween = GetNode<Tween>("Tween");
        // May be null, for example off Android; every call below goes through `?.` so a missing
        // object turns the requests into no-ops.
        services = Game.AndroidServices.Singleton;
        ConnectSignals();

        if(!Game.Data.IsUserRated && Game.PlayerInfo.Level >= 5)
        {
            RequestReviewInfo();
        }
    }

    /// <summary>
    /// Only runs after `OnRequestReviewSuccess` has subscribed it; it shows the button while the
    /// level is open and hides it while the level is closing or closed.
    /// </summary>
    void OnLevelManager_StateChanged(LevelManager.Status status)
    {
        if(Game.Data.IsUserRated && !requestSuccess)
            return;
        switch(status)
        {
            case LevelManager.Status.Open:
            {
                Show();
                break;
            }
            case LevelManager.Status.Closing: case LevelManager.Status.Closed:
            {
                Hide();
                break;
            }
        }
    }

    public void RequestReviewInfo()
    {
        services?.Call("requestReviewInfo");
    }

    public void LaunchReviewFlow()
    {
        services?.Call("launchReviewFlow");
    }

    /// <summary>
    /// Signals are connected only on Android with a services object present; elsewhere the success
    /// and failure callbacks never fire and the button keeps its scene visibility.
    /// </summary>
    void ConnectSignals()
    {
        if(OS.GetName() == "Android" && services != null)
        {
            services.Connect("on_request_review_success", this, "OnRequestReviewSuccess");
            services.Connect("on_request_review_failed", this, "OnRequestReviewFailed");
            services.Connect("on_review_flow_completed", this, "OnReviewFlowCompleted");
        }
    }

    /// <summary>
    /// Shows first and then hides at once if the level is already closed, so the initial visibility
    /// matches the current state before later changes arrive through the subscription.
    /// </summary>
    void OnRequestReviewSuccess()
    {
        Show();
        if(LevelManager.Current.State == LevelManager.Status.Closed)
            Hide();
        LevelManager.Current.StateChanged += OnLevelManager_StateChanged;
        requestSuccess = true;
    }

    void OnRequestReviewFailed()
    {
        GD.Print("Request review failed.");
    }

    void OnReviewFlowCompleted()
    {
        GD.Print("Review flow completed.");
    }

    void OnRatingButton_Down()
    {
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

    void OnRatingButton_Up()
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

    /// <summary>
    /// Opens the rating dialog, plays the push sound and tweens the scale to 0.95 over 0.1 s.
    /// </summary>
    void OnRatingButton_Pressed()
    {
        InGameUI.RatingRequestDialog.ShowDialog();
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
