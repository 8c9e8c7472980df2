/*
 * Asks for an app rating with three choices. Never and Rate hide the rating button and save
 * IsUserRated, Rate also launches the review flow, and Later only closes the dialog. dialogEnded
 * is reset by ShowDialog, so only the first press in each showing takes effect.
 */
using Godot;

public sealed class RatingRequestDialog : BaseDialog
{
    private bool dialogEnded;

    public override void _Ready()
    {
        base._Ready();
    }

    public override void ShowDialog()
    {
        dialogEnded = false;
        base.ShowDialog();
    }

    private void OnNeverButton_Pressed()
    {
        if (!dialogEnded)
        {
            dialogEnded = true;
            HideDialog();
            RatingButton.Current.Hide();
            // The flag is marked modified and saved at once, so the request is not shown again
            // after a restart.
            Game.Data.IsUserRated = true;
            Game.Data.IsModified = true;
            ((ISaveFile)Game.Data).Save();
        }
    }
    private void OnLaterButton_Pressed()
    {
        if (!dialogEnded)
        {
            dialogEnded = true;
            HideDialog();
        }
    }

    private void OnRateButton_Pressed()
    {
        if (!dialogEnded)
        {
            dialogEnded = true;
            HideDialog();
            RatingButton.Current.LaunchReviewFlow();
            RatingButton.Current.Hide();
            Game.Data.IsUserRated = true;
            Game.Data.IsModified = true;
            ((ISaveFile)Game.Data).Save();
        }
    }
}
