/*
 * A notice showing the title, name, description and icon of something bought. With a positive
 * delay, the texts are filled in at once but the dialog appears only when the Timer fires. With no
 * delay it appears immediately, and OK hides it.
 */
using Godot;

public sealed class ItemBoughtDialog : BaseDialog
{
	private Label lblTitle;

	private Label lblName;

	private Label lblDesc;

	private TextureRect iconRect;

	private Timer timer;

	public override void _Ready()
	{
		base._Ready();
		lblTitle = ContentGetNode<Label>("VBox/Header/Ribbon/Label");
		lblName = ContentGetNode<Label>("VBox/Name");
		lblDesc = ContentGetNode<Label>("VBox/Description");
		iconRect = ContentGetNode<TextureRect>("VBox/Frame/Icon");
		timer = GetNode<Timer>("Timer");
	}

	public void ShowDialog(string title, string name, string description, Texture icon, float delay = 0f)
	{
		lblTitle.Text = title;
		lblName.Text = name;
		lblDesc.Text = description;
		iconRect.Texture = icon;
		if (delay > 0f)
		{
			timer.WaitTime = delay;
			timer.Start();
		}
		else
		{
			ShowDialog();
		}
	}

	private void OnTimer_Timeout()
	{
		ShowDialog();
	}

	private void OnOkButton_Pressed()
	{
		HideDialog();
	}
}
