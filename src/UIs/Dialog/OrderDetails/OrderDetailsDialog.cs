/*
 * Shows one purchase order with its item rows, total cost and time until arrival, and offers three
 * actions: spend Golden Tickets to deliver it now, watch a rewarded ad to speed it up, or receive
 * it once delivered. ShowDialog(po, whenHide) must be called before UpdateTime or any button
 * handler, because they all use purchaseOrder. Each UpdateTime call refreshes the buttons and the
 * boost price. Delivery changes are written to the order and flagged through
 * Game.OrderList.IsModified, and HideDialog runs the caller's callback.
 */
using Godot;
using System;

public sealed class OrderDetailsDialog : BaseDialog
{
    private Label lblTime;
    private Label lblTotalCost;
    private Label lblBtnArrive;
    private VBoxContainer itemList;
    private ToolboxButton btnArrive;
    private ToolboxButton btnFreeArrive;
    private ToolboxButton btnReceive;
    /// <summary>
    /// The boost price last shown on the button, and the amount OnArrivedNowButton_Pressed charges.
    /// </summary>
    private int cost;
    private bool hasRewardVideo;
    private Action whenHide;

    private PurchaseOrder purchaseOrder;

    public override void _Ready()
    {
        base._Ready();

        lblTime = this.ContentGetNode<Label>("VBox/Summary/ArrivedTime/HBox/Label");
        lblTotalCost = this.ContentGetNode<Label>("VBox/Summary/TotalCost/HBox/Label");
        itemList = this.ContentGetNode<VBoxContainer>("VBox/ScrollContainer/ItemList");
        btnArrive = this.ContentGetNode<ToolboxButton>("VBox/Buttons/ArriveNowButton");
        lblBtnArrive = btnArrive.GetNode<Label>("Cost/Label");
        btnReceive = this.ContentGetNode<ToolboxButton>("VBox/Buttons/ReceiveButton");
        btnFreeArrive = this.ContentGetNode<ToolboxButton>("VBox/Buttons/FreeArriveNowButton");

        // Every rewarded ad reaches this handler, so it filters by item id.
        Game.AdMob.Rewarded += OnAdMob_Rewarded;
    }

    private void LoadItems()
    {
        itemList.RemoveAllChild();

        foreach (var (id, qty) in purchaseOrder.Items)
        {
            var itemRow = OrderDetailsRow.New(ItemList.Get(id), qty);
            itemList.AddChild(itemRow);
        }
    }

    private void OnAdMob_Rewarded(string itemId, string currency, int amount)
    {
        // Only rewards for the boost_delivery id act here; OnFreeArrivedNowButton_Pressed requests
        // that id.
        if (itemId != "boost_delivery") return;
        Game.TaskTracker.OrderSpeedUp();

        // One ad skips one hour. If at most an hour is left, the order is delivered and the dialog
        // closes. Otherwise the delivery time moves one hour earlier.
        if (purchaseOrder.TimeLeft() <= TimeSpan.FromHours(1))
        {
            purchaseOrder.Delivered = true;
            Game.OrderList.IsModified = true;
            btnArrive.Disabled = true;
            btnFreeArrive.Disabled = true;
            HideDialog();
        }
        else
        {
            // The buttons locked in OnFreeArrivedNowButton_Pressed stay locked until the next
            // UpdateTime re-evaluates them.
            purchaseOrder.DeliveryTimeUTC = purchaseOrder.DeliveryTimeUTC.Subtract(TimeSpan.FromHours(1));
            Game.OrderList.IsModified = true;
        }
    }

    public void UpdateTime(in TimeSpan timeLeft)
    {
        // A zero or negative time means the order has arrived, so both boost buttons lock and
        // Receive appears. The free boost also stays locked when no rewarded video was loaded at
        // ShowDialog time.
        btnArrive.Disabled = timeLeft <= TimeSpan.Zero;
        btnFreeArrive.Disabled = timeLeft <= TimeSpan.Zero || !hasRewardVideo;
        btnReceive.Visible = timeLeft <= TimeSpan.Zero;

        lblTime.Text = "Arrived in: " + timeLeft.FormattedTimeSpan();
        UpdateCost();
    }

    private void UpdateCost()
    {
        // Recomputed on every UpdateTime call, so the label and the charge follow the order's
        // current boost cost. With no order set, the cost is 0.
        cost = purchaseOrder?.GetBoostCost() ?? 0;
        lblBtnArrive.Text = cost.ToString("N0");
    }

    private void OnArrivedNowButton_Pressed()
    {
        // Charges the last computed cost. If TryUse fails, the order is left untouched and a
        // message is shown.
        if (Game.PlayerInfo.TryUse(cost))
        {
            purchaseOrder.Delivered = true;
            Game.OrderList.IsModified = true;
            btnArrive.Disabled = true;
            btnFreeArrive.Disabled = true;
            Game.TaskTracker.OrderSpeedUp();
            HideDialog();
        }
        else
            InGameUI.Dialog.ShowDialog("Not enough Golden Tickets.", null, Dialog.Button.Okay);
    }

    private void OnFreeArrivedNowButton_Pressed()
    {
        if (Game.AdMob.IsRewardedVideoLoaded())
        {
            // The buttons lock before the ad plays so it cannot be started twice. The result
            // arrives later in OnAdMob_Rewarded.
            btnArrive.Disabled = true;
            btnFreeArrive.Disabled = true;
            Game.AdMob.ShowRewardedVideo("boost_delivery");
        }
        else
            InGameUI.Dialog.ShowDialog("Ad not available.", null, Dialog.Button.Okay);
    }

    private void OnReceiveButton_Pressed()
    {
        // Does nothing while the order is not marked Delivered.
        if (purchaseOrder.Delivered)
        {
            purchaseOrder.Receive();

            // The experience is added to the player and also passed, with the items, to the
            // received screen.
            int exp = purchaseOrder.GetExp();
            Game.PlayerInfo.Xp += exp;
            InGameUI.ReceivedScreen.Display(purchaseOrder.Items, exp);
            InGameUI.PendingOrders.ReloadOrders();

            HideDialog();
        }
    }

    public void ShowDialog(PurchaseOrder po, Action whenHide)
    {
        this.whenHide = whenHide;
        purchaseOrder = po;
        lblTotalCost.Text = "Total Cost: " + po.Cost.ToString("N0");

        // Ad availability is sampled once here and reused by every UpdateTime call until the next
        // ShowDialog.
        hasRewardVideo = Game.AdMob.IsRewardedVideoLoaded();
        btnFreeArrive.Disabled = !hasRewardVideo;

        UpdateCost();
        LoadItems();
        ShowDialog();
    }

    public override void HideDialog()
    {
        // The callback is run and then cleared before hiding, so boost, receive and close all fire
        // it at most once per ShowDialog.
        whenHide?.Invoke();
        whenHide = null;
        base.HideDialog();
    }

    private void OnCloseButton_Pressed() => HideDialog();
}
