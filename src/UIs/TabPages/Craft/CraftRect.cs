/*
 * Recipe card that shows three material icons, a result icon, the result name and an amount, and
 * hands the looked-up items to the crafting dialog when its craft handler runs. Each exported
 * setter stores the name, looks the item up through ItemList.GetWithPrefix and refreshes the
 * display. Because of [Tool], the setters also run in the editor and can run before _Ready, while
 * the node fields are still null.
 */
using Godot;

[Tool]
public class CraftRect : MarginContainer 
{
	[Export] public string Item1 {
		get {
			return _item1Name;
		}
		set {
			_item1Name = value;
			_item1 = ItemList.GetWithPrefix(_item1Name);
			UpdateContent();
		}
	}
	[Export] public string Item2 {
		get {
			return _item2Name;
		}
		set {
			_item2Name = value;
			_item2 = ItemList.GetWithPrefix(_item2Name);
			UpdateContent();
		}
	}
	[Export] public string Item3 {
		get {
			return _item3Name;
		}
		set {
			_item3Name = value;
			_item3 = ItemList.GetWithPrefix(_item3Name);
			UpdateContent();
		}
	}
	[Export] public string Result {
		get {
			return _result;
		}
		set {
			_result = value;
			_itemResult = ItemList.GetWithPrefix(_result);
			UpdateContent();
		}
	}
	[Export] public int Amount {
		get {
			return _amount;
		}
		set {
			_amount = value;
			UpdateContent();
		}
	}

	private int _amount = 0;

	private Item _itemResult;
	private Item _item1;
	private Item _item2;
	private Item _item3;

	private string _item1Name;
	private string _item2Name;
	private string _item3Name;
	private string _result;

	// Node
	private Label lblTitle;
	private Label lblCount;
	private TextureRect resultIcon;
	private TextureRect item1Icon;
	private TextureRect item2Icon;
	private TextureRect item3Icon;

	public override void _Ready()
	{
		lblTitle = GetNode<Label>("ContentMargin/Content/Title");
		lblCount = GetNode<Label>("ContentMargin/Content/Result/Count");
		resultIcon = GetNode<TextureRect>("ContentMargin/Content/Result/Icon");
		item1Icon = GetNode<TextureRect>("ContentMargin/Content/Materials/Item1/Icon");
		item2Icon = GetNode<TextureRect>("ContentMargin/Content/Materials/Item2/Icon");
		item3Icon = GetNode<TextureRect>("ContentMargin/Content/Materials/Item3/Icon");
		// Exported values are assigned when the scene is loaded, before the nodes below exist, so
		// the items are looked up again and the display refreshed once the nodes are cached.
		GetItems();
		UpdateContent();
	}

	private void GetItems()
	{
		_item1 = ItemList.GetWithPrefix(_item1Name);
		_item2 = ItemList.GetWithPrefix(_item2Name);
		_item3 = ItemList.GetWithPrefix(_item3Name);
		_itemResult = ItemList.GetWithPrefix(_result);
	}

	/// <summary>
	/// Each null check covers a setter call made before _Ready; once a node exists, its item's Icon
	/// is read with no null check, so every item must have been looked up by then.
	/// </summary>
	private void UpdateContent()
	{
		if (lblTitle != null)
		{
			lblTitle.Text = _result;
		}
		if (resultIcon != null)
		{
			resultIcon.Texture = _itemResult.Icon;
		}
		if (item1Icon != null)
		{
			item1Icon.Texture = _item1.Icon;
		}
		if (item2Icon != null)
		{
			item2Icon.Texture = _item2.Icon;
		}
		if (item3Icon != null)
		{
			item3Icon.Texture = _item3.Icon;
		}
		if (lblCount != null)
		{
			// For example, Amount 3 shows "x3".
			lblCount.Text = "x" + _amount;
		}
	}

	private void OnCraftButton_Pressed()
	{
		InGameUI.CraftingDialog.ShowDialog(_item1, _item2, _item3, _itemResult, _amount);
	}
}
