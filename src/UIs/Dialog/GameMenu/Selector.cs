using Audio;
using Godot;

/// <summary>
/// A left/right picker over an exported list of strings that shows the current item in a label.
/// Arrow presses move the index within the list, raise IndexChanged with the new index and refresh
/// the label. SetSelected changes the index without raising the event. Pressing an arrow down plays
/// a push sound, and releasing it plays a pop sound.
/// </summary>
public class Selector : HBoxContainer
{
	public delegate void IndexChangedHandler(int index);

	[Export]
	private string category;

	[Export]
	private int selectedIndex;

	[Export]
	private string[] items;

	private Label labelView;

	public event IndexChangedHandler IndexChanged;

	public int SelectedIndex => selectedIndex;

	public string Category => category;

	public string SelectedItem => items[selectedIndex];

	public override void _Ready()
	{
		labelView = GetNode<Label>("SelectView/LabelView");
		UpdateLabelView();
	}

	public void SetSelected(int index)
	{
		// Callers must pass an index within items, because SelectedItem indexes the array
		// directly.
		selectedIndex = index;
		UpdateLabelView();
	}

	private void UpdateLabelView()
	{
		labelView.Text = SelectedItem;
	}

	private void OnArrowBtnL_Pressed()
	{
		// Stepping stops at either end without wrapping, and nothing is raised when already at the
		// first or last item.
		if (selectedIndex > 0)
		{
			selectedIndex--;
			this.IndexChanged?.Invoke(selectedIndex);
			UpdateLabelView();
		}
	}

	private void OnArrowBtnR_Pressed()
	{
		if (selectedIndex < items.Length - 1)
		{
			selectedIndex++;
			this.IndexChanged?.Invoke(selectedIndex);
			UpdateLabelView();
		}
	}

	private void OnArrowBtn_Down()
	{
		AudioManager.Play("ButtonPush");
	}

	private void OnArrowBtn_Up()
	{
		AudioManager.Play("ButtonPop");
	}
}
