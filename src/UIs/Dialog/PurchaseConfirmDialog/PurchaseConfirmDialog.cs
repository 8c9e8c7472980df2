/*
 * Asks the player to confirm one purchase priced in Cash or Golden Tickets, and reports the result
 * through events carrying the caller's tag and arg. ShowDialog stores the offer and marks the
 * price by whether the balance covers it. UpdateCost lets the caller reprice an open offer with
 * the same tag. Pressing Buy charges the chosen currency and raises ItemPurchased only if payment
 * succeeds. Touching the icon raises PreviewStart and releasing it raises PreviewEnd. The
 * _confirmed flag lets each shown offer be settled once.
 */
using Godot;
using System;

public sealed class PurchaseConfirmDialog : BaseDialog
{
    public delegate void ItemPurchaseHandler(string tag, object arg);
    public delegate void PreviewHandler(string tag, object arg);
    public event PreviewHandler PreviewStart;
    public event PreviewHandler PreviewEnd;
    public event ItemPurchaseHandler ItemPurchased;

    public Vector2 IconGlobalPosition => itemIcon.RectGlobalPosition;

    private static readonly Texture CashIcon = GD.Load<Texture>("res://UIs/StatusBar/Textures/CashIcon.png");
    private static readonly Texture TicketIcon = GD.Load<Texture>("res://UIs/StatusBar/Textures/GoldenTicket.png");

    private Label lblTitle;
    private Label lblCost;
    private Label lblHint;
    private Label lblDesc;
    private TextureRect itemIcon;
    private TextureRect currencyIcon;
    private ToolboxButton buyButton;
    /// <summary>
    /// Set when the offer is bought or closed. It blocks a second purchase and later UpdateCost
    /// calls until the next ShowDialog resets it.
    /// </summary>
    private bool _confirmed;
    private string _title;
    private string _tag;
    private int _cost;
    private object _arg;
    private Game.Currencies _currency;

    public override void _Ready()
    {
        base._Ready();

        lblTitle = this.ContentGetNode<Label>("VBox/Title");
        lblCost = this.ContentGetNode<Label>("VBox/BuyButton/Cost/Label");
        lblHint = this.ContentGetNode<Label>("VBox/BuyButton/Hint");
        lblDesc = this.ContentGetNode<Label>("VBox/Desc");
        itemIcon = this.ContentGetNode<TextureRect>("VBox/Frame/Icon");
        currencyIcon = this.ContentGetNode<TextureRect>("VBox/BuyButton/Cost/Icon");
        buyButton = this.ContentGetNode<ToolboxButton>("VBox/BuyButton");
    }

    public void ShowDialog(string title, string desc, string hint, int cost, Game.Currencies currency, Texture icon, string tag, object arg = null)
    {
        _confirmed = false;
        _title = title;
        _tag = tag;
        _cost = cost;
        _arg = arg;
        _currency = currency;

        lblTitle.Text = title;
        lblDesc.Text = desc;
        // A null or whitespace-only description hides the label.
        lblDesc.Visible = !String.IsNullOrWhiteSpace(desc);
        lblHint.Text = hint;
        lblCost.Text = cost.ToString("N0");
        // Any currency other than Cash gets the ticket icon.
        currencyIcon.Texture = currency == Game.Currencies.Cash ? CashIcon : TicketIcon;
        itemIcon.Texture = icon;

        CheckAbleToPay();
        ShowDialog();
    }

    public void UpdateCost(string tag, int newCost)
    {
        // A price update for another tag, or one arriving after the offer was settled, is ignored.
        if (tag != _tag || _confirmed) return;

        _cost = newCost;
        lblCost.Text = _cost.ToString("N0");
        CheckAbleToPay();
    }

    private void CheckAbleToPay()
    {
        int balance = _currency == Game.Currencies.Cash ? Game.PlayerInfo.Cash : Game.PlayerInfo.GoldenTicket;
        // With a balance of 100 and a cost of 120 the result is -20, so Buy is disabled and the
        // price turns red. A cost of 100 leaves 0, so Buy stays enabled.
        if (balance - _cost < 0)
        {
            buyButton.Disabled = true;
            lblCost.Modulate = new Color(1f, 0.25f, 0.25f);
        }
        else
        {
            buyButton.Disabled = false;
            lblCost.Modulate = Colors.White;
        }
    }

    private void OnBuyButton_Pressed()
    {
        // Set before paying, so a repeated press cannot charge twice.
        if (_confirmed) return;
        _confirmed = true;

        bool paid = false;

        // Cash uses TryPay and Golden Tickets use TryUse. Any other currency leaves paid false, so
        // nothing is charged and no event is raised.
        if (_currency == Game.Currencies.Cash)
        {
            paid = Game.PlayerInfo.TryPay(_cost);
            if (!paid)
                InGameUI.Dialog.ShowDialog("Not enough Cash.", null, Dialog.Button.Okay);
        }
        else if (_currency == Game.Currencies.GoldenTicket)
        {
            paid = Game.PlayerInfo.TryUse(_cost);
            if (!paid)
                InGameUI.Dialog.ShowDialog("Not enough Golden tickets.", null, Dialog.Button.Okay);
        }

        if (paid)
            ItemPurchased?.Invoke(_tag, _arg);
        // The dialog closes whether or not payment succeeded.
        HideDialog();
    }

    private void OnCloseButton_Pressed()
    {
        // Marks the offer as settled so a late UpdateCost leaves it alone.
        _confirmed = true;
        HideDialog();
    }

    private void OnIcon_GUI_Input(InputEvent @event)
    {
        // Only the first touch point (index 0) counts: pressing starts the preview and releasing
        // ends it. Other input events raise nothing.
        if (@event is InputEventScreenTouch touch
           && touch.Pressed && touch.Index == 0)
        {
            PreviewStart?.Invoke(_tag, _arg);
        }
        else if (@event is InputEventScreenTouch screenTouch
           && !screenTouch.Pressed && screenTouch.Index == 0)
        {
            PreviewEnd?.Invoke(_tag, _arg);
        }

        @event.Dispose();
    }
}
