/*
 * Full-screen loading overlay. Callers push values into its progress bar, then call FadeOut, which
 * fades the node from white to transparent over 0.2 s, hides it at 0.2 s and frees it at 0.3 s.
 */
using Godot;

public sealed class LoadingScreen : TextureRect
{
    private Label gameVersion;
    private ProgressBar progressBar;
    private Tween tween;

    public override void _Ready()
    {
        tween = GetNode<Tween>("Tween");
        progressBar = GetNode<ProgressBar>("LoadingLabel/LoadProgress");
        gameVersion = GetNode<Label>("LoadingLabel/LoadProgress/GameVersion");

        gameVersion.Text = Game.GameVersionName;
    }

    public void SetProgress(double value)
    {
        progressBar.Value = value;
    }

    public void FadeOut()
    {
        // This returns early if the node has already been freed, for example when FadeOut runs
        // again after queue_free.
        if (!IsInstanceValid(this)) return;

        tween.InterpolateProperty(this, "modulate", Colors.White,
            Colors.Transparent, 0.2f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
        tween.InterpolateCallback(this, 0.2f, "hide");
        // Freeing at 0.3 s, after the 0.2 s fade and hide, keeps the node alive until the tween
        // has finished with it.
        tween.InterpolateCallback(this, 0.3f, "queue_free");

        tween.Start();
    }
}
