/*
 * Shows the shopping cart as one CartItemRect per entry, totals its price and fees, and turns it
 * into a purchase order. ShowDialog rebuilds the rows and calls Summarize, which stores fullCost.
 * That value sets whether Buy is enabled, tints the button label red when cash is short, and is
 * the amount charged. Each row calls Summarize again after it is edited, and a CashChanged handler
 * rechecks whether the cart is affordable while it is open. Buying goes through a confirmation
 * dialog, then pays, creates the order from the cart, records the bought items for tasks and
 * clears the cart.
 */
using Godot;

public sealed class CartDialog : BaseDialog
{
  private static readonly PackedScene ItemRect = GD.Load<PackedScene>("res://UIs/ItemRect/ItemRectManage/ItemRectManage.tscn");

  private int _totalCost = 0;
  private int _totalSize = 0;

  private int fullCost = 0;

  private VBoxContainer itemContainer;

  private Label lblFees;
  private Label lblCost;
  private Label lblButton;

  private ToolboxButton btnClear;
  private ToolboxButton btnBuy;

  public override void _Ready()
  {
    base._Ready();
    itemContainer = ContentGetNode<VBoxContainer>("VBox/ItemContainer/Scroll/Items");
    lblFees = ContentGetNode<Label>("VBox/Footer/HBox/Fees/LabelFees");
    lblCost = ContentGetNode<Label>("VBox/Footer/HBox/Cost/LabelCost");
    lblButton = ContentGetNode<Label>("VBox/Footer/HBox/BuyButton/Cost/Label");
    btnClear = ContentGetNode<ToolboxButton>("VBox/Header/ClearButton");
    btnBuy = ContentGetNode<ToolboxButton>("VBox/Footer/HBox/BuyButton");
    // Subscribed once in _Ready, so a cash change while the dialog is visible and the cart has
    // items re-evaluates the Buy button at once.
    Game.PlayerInfo.CashChanged += OnPlayerInfo_CashChanged;
  }

  private void OnPlayerInfo_CashChanged(float newValue)
  {
    if (Visible && Game.Inventory.Cart.TotalItem > 0)
    {
      CheckHasEnoughCash();
    }
  }

  public override void ShowDialog()
  {
    RemoveAllChild();
    LoadItems();
    Summarize();
    CartHasItem(Game.Inventory.Cart.TotalItem > 0);
    base.ShowDialog();
  }

  private void RemoveAllChild()
  {
    itemContainer.RemoveAllChild();
  }

  private void LoadItems()
  {
    foreach (var (item, quantity) in Game.Inventory.Cart.ToItemEnumerable())
    {
      var itemRect = CartItemRect.Create(item, quantity);
      itemContainer.AddChild(itemRect);
    }
  }

  private void CartHasItem(bool hasItem)
  {
    btnClear.Disabled = !hasItem;
    btnBuy.Disabled = !hasItem;
    if (hasItem) CheckHasEnoughCash();
  }

  public void Summarize()
  {
    _totalSize = Game.Inventory.Cart.TotalSize();
    _totalCost = Game.Inventory.Cart.TotalPrice();
    // Fees apply only to a nonzero price. An empty cart shows 0 for fees, cost and total.
    int fees = _totalCost > 0 ? Game.Inventory.Cart.TotalFees() : 0;
    fullCost = _totalCost + fees;
    lblFees.Text = "Cost: " + fees.ToString("N0");
    lblCost.Text = "Cost: " + _totalCost.ToString("N0");
    lblButton.Text = fullCost.ToString("N0");
    CartHasItem(Game.Inventory.Cart.TotalItem > 0);
  }

  private void CheckHasEnoughCash()
  {
    if (Game.PlayerInfo.HasEnoughCash(fullCost))
    {
      btnBuy.Disabled = false;
      lblButton.Modulate = Colors.White;
    }
    else
    {
      btnBuy.Disabled = true;
      lblButton.Modulate = new Color(1f, 0.25f, 0.25f);
    }
  }

  private void ClearCart()
  {
    Game.Inventory.ClearCart();
    CartHasItem(false);
    Summarize();
    RemoveAllChild();
    HideDialog();
  }

  private void RecordAndClearCart()
  {
    foreach (var (itemName, quantity) in Game.Inventory.Cart.AsEnumerable())
    {
      // Cart quantities count purchase units, so the tracker gets item counts. For example, if
      // MinPurchase were 10, 3 units would be recorded as 30.
      Game.TaskTracker.ItemBuy(itemName, quantity * Item.MinPurchase);
    }

    // This check must run before ClearCart, because it reads the cart's quantities.
    if (!Game.TaskTracker.BeginnerTaskEnd && !Game.TaskTracker.BeginnerTaskStatus[2].Completed)
    {
      UserCart cart = Game.Inventory.Cart;
      if (
        cart.GetQuantity("Bread") >= 2 &&
        cart.GetQuantity("Biscuit") >= 2 &&
        cart.GetQuantity("Cake") >= 2
      )
      {
        Game.TaskTracker.GetBeginnerTask(2).Completed();
      }
    }

    ClearCart();
  }

  private void OnBackButton_Pressed()
  {
    HideDialog();
  }

  private void OnClearButton_Pressed()
  {
    InGameUI.Dialog.ShowDialog("CLEAR_CART_MSG", ClearCart, Dialog.Button.YesNo);
  }

  private void OnBuyButton_Pressed()
  {
    // Three orders already in delivery block any new order.
    if (Game.OrderList.GetInDeliveryOrderCount() >= 3)
    {
      InGameUI.Dialog.ShowDialog("OVER_ORDER_MSG", null, Dialog.Button.Okay);
      return;
    }

    if (Game.PlayerInfo.HasEnoughCash(fullCost))
    {
      InGameUI.Dialog.ShowDialog(
        message: "ORDER_CONFIRM",
        onAccepted: () =>
        {
          // Payment is tried again inside the callback because cash can change between opening the
          // confirmation and accepting it. A failed payment leaves the cart untouched.
          if (!Game.PlayerInfo.TryPay(fullCost))
          {
            return;
          }
          // The order is built from the cart before RecordAndClearCart empties it.
          var newOrder = new PurchaseOrder(Game.Inventory.Cart);
          Game.OrderList.AddOrder(newOrder);
          InGameUI.PendingOrders.AddOrder(newOrder);
          RecordAndClearCart();
          HideDialog();
        },
        button: Dialog.Button.YesNo
      );
    }
    else
    {
      InGameUI.Dialog.ShowDialog("NOT_ENOUGH_CASH", null, Dialog.Button.Okay);
    }
  }
}
