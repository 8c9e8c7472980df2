/*
 * An editor-visible row with a header, a value and an optional icon. Each exported setter stores
 * its value and pushes it to its child node only after _Ready has found the nodes. _Ready then
 * applies the stored values, so values set before the node enters the tree still appear. The icon
 * is hidden whenever no texture is set.
 */
using Godot;

[Tool]
public sealed class DetailsRow : HBoxContainer
{
	[Export]
	public string Header
	{
		get
		{
			return _header;
		}
		set
		{
			_header = value;
			if (lblHeader != null)
			{
				lblHeader.Text = _header;
			}
		}
	}

	[Export]
	public string Value
	{
		get
		{
			return _value;
		}
		set
		{
			_value = value;
			if (lblValue != null)
			{
				lblValue.Text = _value;
			}
		}
	}

	[Export]
	public Texture Icon
	{
		get
		{
			return _icon;
		}
		set
		{
			_icon = value;
			if (iconRect != null)
			{
				iconRect.Visible = _icon != null;
				iconRect.Texture = _icon;
			}
		}
	}

	private Texture _icon;

	private string _header = "Header";

	private string _value = "Value";

	private Label lblHeader;

	private Label lblValue;

	private TextureRect iconRect;

	public override void _Ready()
	{
		lblHeader = GetNode<Label>("Header/Label");
		lblValue = GetNode<Label>("HBox/Value");
		iconRect = GetNode<TextureRect>("HBox/Icon");
		lblHeader.Text = _header;
		lblValue.Text = _value;
		iconRect.Texture = _icon;
		iconRect.Visible = _icon != null;
	}
}
