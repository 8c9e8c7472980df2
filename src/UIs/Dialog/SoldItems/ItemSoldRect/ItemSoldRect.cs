/*
 * A tile showing a sold item's icon, name and count, created from its scene through New. SetItem
 * uses node references fetched in _Ready, so the tile must be in the tree before SetItem is
 * called.
 */
using Godot;

public sealed class ItemSoldRect : NinePatchRect
{
    public static readonly string Path = "res://UIs/Dialog/SoldItems/ItemSoldRect/ItemSoldRect.tscn";
    public static readonly PackedScene Scene = GD.Load<PackedScene>(Path);
    public static readonly Font FontName = GD.Load<Font>("res://Fonts/FredokaOne_15px.tres");

    private Label lblName;
    private Label lblAmount;
    private TextureRect itemIcon;

    public override void _Ready()
    {
        lblName = GetNode<Label>("HBox/Details/Name");
        lblAmount = GetNode<Label>("HBox/Details/Amount");
        itemIcon = GetNode<TextureRect>("HBox/Frame/Icon");
    }

    public void SetItem(Item item, int amount)
    {
        itemIcon.Texture = item.Icon;
        lblAmount.Text = "x" + amount.ToString();
        SetItemName(item.Name);
    }

    private void SetItemName(string name)
    {
        // Names wider than 96 px in this 15 px font are cut to 92 px and get "..", which keeps the
        // result close to the caption width.
        if (FontName.GetStringSize(name).x > 96)
        {
            name = name.TrimLength(FontName, 92); // Cut text length to caption size limit.
            name += "..";
        }

        lblName.Text = name;
    }

    public static ItemSoldRect New() => Scene.Instance<ItemSoldRect>();
}
