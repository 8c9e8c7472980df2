/*
 * Builds the stock tab's item grid with one ItemRectManage per entry in ItemList.Items and handles
 * buying. A new purchase adds to the cart, while a cart edit sets an absolute quantity; both play
 * an animation of the item icon flying into the cart blob. The page also shows a countdown to the
 * market refresh time and advances the market once that time has passed. cartBlob is fetched in
 * AfterReady, so the animation depends on that deferred call having run.
 */
using Godot;
using System;

public sealed class TabPageStock : VBoxContainer, ITabPage
{
    public static readonly PackedScene ItemRectManageScene = GD.Load<PackedScene>(ItemRectManage.Path);

    /// <summary>
    /// The cart quantity captured when the edit dialog opens; the edit callback compares against it
    /// so the animation plays only when the quantity rises.
    /// </summary>
    private int oldQuantity;
    private Tween tween;
    private Label lblTime;
    private GridContainer stockItem;
    private TextureRect itemIcon;
    private Control cartBlob;
    private ScrollContainer scrollContainer;

    #region ITabPage Interface
    public Toolbar.Tabs Tab => Toolbar.Tabs.Stock;
    public float HalfSizeY => 505f;
    public float FullSizeY => 850f;
    #endregion

    public override void _Ready()
    {
        tween = GetNode<Tween>("Tween");
        stockItem = GetNode<GridContainer>("ScrollContainer/StockItem");
        lblTime = GetNode<Label>("Header/Margin/Content/MarketButton/HBox/Label");
        scrollContainer = GetNode<ScrollContainer>("ScrollContainer");
        itemIcon = GetNode<TextureRect>("ItemPreview/Icon");
        // Force itemIcon always above everything
        itemIcon.SetAsToplevel(true);
        VisualServer.CanvasItemSetZIndex(itemIcon.GetCanvasItem(), 1);

        LoadItems();
        // Called once immediately so the label shows the remaining time before any timer tick.
        OnTimer_Timeout();
        CallDeferred(nameof(AfterReady));
    }

    private void AfterReady()
    {
        cartBlob = InGameUI.PendingOrders.GetCartBlob();
        InGameUI.ItemPurchaseDialog.ItemPurchased += OnItemPurchaseDialog_ItemPurchased;
    }

    private void OnItemPurchaseDialog_ItemPurchased(Item item, int quantity)
    {
        Game.Inventory.AddCartItemQuantity(item, quantity);
        PlayAnimation(item.Icon);
    }

    private void PlayAnimation(Texture icon)
    {
        itemIcon.RectScale = Vector2.One;
        itemIcon.Texture = icon;
        itemIcon.Show();

        // The flight begins at the purchase dialog's icon position.
        TweenItemIcon(InGameUI.ItemPurchaseDialog.IconGlobalPosition);
    }


    private void LoadItems()
    {
        foreach (Item i in ItemList.Items)
        {
            ItemRectManage ir = ItemRectManageScene.Instance<ItemRectManage>();
            stockItem.AddChild(ir);

            ir.SetItem(i);
            ir.ItemQuantity = Game.Inventory.GetItemQuantity(i.Name);
            ir.BuyButtonPressed += OnItemRect_BuyButtonPressed;
        }
    }

    private void OnItemRect_BuyButtonPressed(Item item, bool inCart)
    {
        oldQuantity = 0;

        if (!inCart)
        {
            InGameUI.ItemPurchaseDialog.ShowDialog(item);
            return;
        }

        // For an item already in the cart the dialog opens in edit mode; going from 3 to 5
        // animates, while going from 5 to 3 only sets the quantity.
        oldQuantity = Game.Inventory.Cart.GetQuantity(item.Name);
        InGameUI.ItemPurchaseDialog.ShowDialogEdit(item, oldQuantity,
            (Item itm, int qty) =>
            {
                Game.Inventory.SetCartItemQuantity(itm, qty);
                if (qty > oldQuantity)
                    PlayAnimation(itm.Icon);
            }
        );
    }

    private void OnTimer_Timeout()
    {
        TimeSpan interval = Game.Data.MarketRefresh - Utils.GetCurrentDateTimeUTC();
        // Once the refresh time has passed, prices advance, the market dialog refreshes, reward
        // limits reset, and the interval is recomputed from Game.Data.MarketRefresh.
        if (interval <= TimeSpan.Zero)
        {
            GD.Print("[Info] Market price refreshed.");
            Market.NextPrice();
            InGameUI.MarketDialog?.Refresh();
            Game.Data.ResetRewardLimit();
            interval = Game.Data.MarketRefresh - Utils.GetCurrentDateTimeUTC();
        }

        lblTime.Text = Utils.FormattedTimeSpanShort(interval);
        InGameUI.MarketDialog?.SetTime(interval);
    }

    private void OnTabPageStock_GUI_Input(InputEvent @event)
    {
        // Input is forwarded to the toolbar only while the list is scrolled to the top.
        if (scrollContainer.ScrollVertical <= 0)
            Toolbar.Current.ApplyInput(@event);
    }

    private void OnMarketButton_Pressed() => InGameUI.MarketDialog.ShowDialog();

    private void TweenItemIcon(Vector2 startPos)
    {
        // The icon moves to 20 px inside the cart blob over 0.4 s, shrinks to 0.4 scale from 0.2
        // to 0.4 s and hides at 0.41 s; the blob grows to 1.08 from 0.35 to 0.55 s, then returns
        // to 1 by 0.75 s.
        tween.InterpolateProperty(itemIcon, "rect_global_position:x", startPos.x, cartBlob.RectGlobalPosition.x + 20f, 0.4f, Tween.TransitionType.Sine, Tween.EaseType.Out, 0f);
        tween.InterpolateProperty(itemIcon, "rect_global_position:y", startPos.y, cartBlob.RectGlobalPosition.y + 20f, 0.4f, Tween.TransitionType.Back, Tween.EaseType.In, 0f);
        tween.InterpolateProperty(itemIcon, "rect_scale", Vector2.One, new Vector2(0.4f, 0.4f), 0.2f, Tween.TransitionType.Linear, Tween.EaseType.InOut, 0.2f);
        tween.InterpolateCallback(itemIcon, 0.41f, "hide");
        tween.InterpolateProperty(cartBlob, "rect_scale", null, new Vector2(1.08f, 1.08f), 0.2f, Tween.TransitionType.Sine, Tween.EaseType.Out, 0.35f);
        tween.InterpolateProperty(cartBlob, "rect_scale", null, Vector2.One, 0.2f, Tween.TransitionType.Sine, Tween.EaseType.In, 0.55f);
        tween.Start();
    }
}
