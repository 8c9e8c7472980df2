/*
 * Shared message box that shows either an Okay button or Yes/No buttons. ShowDialog attaches the
 * caller's callback to Accepted, and the accept button invokes it and then hides. HideDialog
 * clears both Accepted and waitingResult, so one request's callback never runs for a later
 * request.
 */
using Godot;

public sealed class Dialog : BaseDialog
{
  bool waitingResult;

  private Label labelMessage;
  private TextureButton btnOkay;
  private TextureButton btnYes;
  private TextureButton btnNo;

  public delegate void DialogAcceptedHandler();

  public enum Button
  {
    Okay, YesNo
  }

  private event DialogAcceptedHandler Accepted;

  public override void _Ready()
  {
    base._Ready();
    labelMessage = ContentGetNode<Label>("VBox/LabelMsg");
    btnOkay = ContentGetNode<TextureButton>("VBox/Buttons/OkayButton");
    btnYes = ContentGetNode<TextureButton>("VBox/Buttons/AcceptButton");
    btnNo = ContentGetNode<TextureButton>("VBox/Buttons/RejectButton");
  }

  public void ShowDialog(string message, DialogAcceptedHandler onAccepted = null, Button button = Button.YesNo)
  {
    // A request that arrives while the box is visible is ignored, together with its callback.
    if (Visible)
    {
      return;
    }
    if (onAccepted != null)
    {
      Accepted += onAccepted;
    }
    labelMessage.Text = message;
    waitingResult = true;
    ToggleButtons(button);
    base.ShowDialog();
  }

  public override void HideDialog()
  {
    waitingResult = false;
    Accepted = null;
    base.HideDialog();
  }

  public Vector2 GetYesBtnGlobalPos()
  {
    return btnYes.RectGlobalPosition;
  }

  private void ToggleButtons(Button button)
  {
    btnOkay.Visible = button == Button.Okay;
    btnYes.Visible = btnNo.Visible = button == Button.YesNo;
  }

  private void OnAcceptButton_Pressed()
  {
    // waitingResult turns false as soon as hiding starts, so a press during the Hide animation
    // runs nothing.
    if (waitingResult)
    {
      Accepted?.Invoke();
      HideDialog();
    }
  }

  private void OnRejectButton_Pressed()
  {
    if (waitingResult)
    {
      HideDialog();
    }
  }
}
