/*
 * A static dialog whose only behaviour is hiding itself when close is pressed.
 */
using Godot;

public sealed class LicensesDialog : BaseDialog
{
	public override void _Ready()
	{
		base._Ready();
	}

	private void OnCloseButton_Pressed()
	{
		HideDialog();
	}
}
