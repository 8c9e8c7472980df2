/*
 * One line of an order's item list. New instances the scene and stores the item and quantity, and
 * _Ready copies them into the name, quantity and icon nodes.
 */
using Godot;

public sealed class OrderDetailsRow : HBoxContainer
{
    public static readonly string Path = "res://UIs/Dialog/OrderDetails/OrderDetailsRow/OrderDetailsRow.tscn";
    public static readonly PackedScene Scene = GD.Load<PackedScene>(Path);

    private Label lblName;
    private Label lblQuantity;
    private TextureRect itemIcon;
    private Item item;
    private int quantity;

    public override void _Ready()
    {
        lblName = GetNode<Label>("Item/HBox/Name");
        lblQuantity = GetNode<Label>("Quantity/Label");
        itemIcon = GetNode<TextureRect>("Item/HBox/Icon");

        // A row created without New has no item, and its labels keep their scene defaults.
        if (item == null) return;

        lblName.Text = item.Name;
        // Quantity counts purchase units: 3 units with Item.MinPurchase 10 display as 30.
        lblQuantity.Text = (quantity * Item.MinPurchase).ToString("N0");
        itemIcon.Texture = item.Icon;
    }

    public static OrderDetailsRow New(Item item, int quantity)
    {
        var instance = Scene.Instance<OrderDetailsRow>();
        instance.item = item;
        instance.quantity = quantity;

        return instance;
    }
}
