/*
 * Draws one cart row. Create stores the item and its unit count before the row enters the tree,
 * and _Ready fills the labels from those fields, so rows have to come from Create. Editing or
 * removing a row writes the new unit count to the inventory's cart and then has CartDialog
 * recompute its totals.
 */
using Godot;

public sealed class CartItemRect : NinePatchRect
{
  private static readonly PackedScene Scene = GD.Load<PackedScene>("res://UIs/Dialog/CartDialog/CartItemRect/CartItemRect.tscn");

  private int _unit;
  private int _quantity;
  private Item _item;
  private TextureRect itemIcon;
  private Label lblName;
  private Label lblCost;

  public override void _Ready()
  {
    itemIcon = GetNode<TextureRect>("HBox/Frame/Icon");
    lblName = GetNode<Label>("HBox/DescBox/Name");
    lblCost = GetNode<Label>("HBox/DescBox/Cost/Label");
    UpdateContent();
  }

  public void UpdateContent()
  {
    itemIcon.Texture = _item.Icon;
    lblName.Text = _item.Name + " x " + _quantity.ToString();
    // The price is per purchase unit: _unit times the market unit price, not _quantity times it.
    lblCost.Text = "Cost: " + (_unit * Market.UnitPriceOf(_item)).ToString("N0");
  }

  private void OnEditButton_Pressed()
  {
    InGameUI.ItemPurchaseDialog.ShowDialogEdit(
      item: _item,
      unit: _unit,
      onEdited: (Item itm, int qty) =>
      {
        // An unchanged unit count skips both the inventory write and the totals refresh.
        if (_unit == qty) return;
        _unit = qty;
        _quantity = qty * Item.MinPurchase;
        UpdateContent();
        Game.Inventory.SetCartItemQuantity(itm, qty);
        InGameUI.CartDialog.Summarize();
      }
    );
  }

  private void OnRemoveButton_Pressed()
  {
    Game.Inventory.SetCartItemQuantity(_item, 0);
    InGameUI.CartDialog.Summarize();
    QueueFree();
  }

  public static CartItemRect Create(Item item, int unit)
  {
    var itemRect = Scene.Instance<CartItemRect>();
    itemRect._item = item;
    itemRect._unit = unit;
    itemRect._quantity = unit * Item.MinPurchase;
    return itemRect;
  }
}
