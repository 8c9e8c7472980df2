/*
 * Reports items sold while the player was away and pays them out at 85% of their price. ShowDialog
 * resets the total and locks the buttons. SetItems then fills the grid, credits the cash, unlocks
 * the buttons and animates the total counting up. Depending on time away and a random roll, a
 * button offers a rewarded ad. Once watched, it pays a further 25% of the credited amount and
 * closes the dialog.
 */
using Godot;
using System;

public sealed class SoldItemsDialog : BaseDialog
{
    private Tween tween;
    private Label lblTotal;
    private Label lblCloseBtn;
    private Label lblXtraEarn;
    private Label lblHint;
    private GridContainer itemsContainer; 
    private ToolboxButton btnClose;
    private ToolboxButton btnClaimXtra;
    private BubbleDialog bubbleDialog;
    private int earned;

    public override void _Ready()
    {
        base._Ready();

        tween = GetNode<Tween>("Tween");

        lblHint = this.ContentGetNode<Label>("VBox/Hint");
        lblTotal = this.ContentGetNode<Label>("VBox/EarnDisplay/HBox/Total");
        lblCloseBtn = this.ContentGetNode<Label>("VBox/Buttons/CloseButton/Label");
        lblXtraEarn = this.ContentGetNode<Label>("VBox/Buttons/ClaimXtraButton/HBox/Label");
        itemsContainer = this.ContentGetNode<GridContainer>("VBox/ItemCount/ScrollContainer/Items");
        btnClose = this.ContentGetNode<ToolboxButton>("VBox/Buttons/CloseButton");
        btnClaimXtra = this.ContentGetNode<ToolboxButton>("VBox/Buttons/ClaimXtraButton");
        bubbleDialog = this.ContentGetNode<BubbleDialog>("VBox/EarnDisplay/HBox/InfoButton/BubbleDialog");
        bubbleDialog.SetText("Your offline earnings will reduced by 15%");

        Game.AdMob.Rewarded += OnAdMob_Rewarded;
    }

    private void OnAdMob_Rewarded(string itemId, string currency, int amount)
    {
        // Only the xtra_25 reward acts. If earned is 333, the extra is CeilToInt(83.25) = 84 cash.
        if (itemId == "xtra_25")
        {
            int xtraEarn = Mathf.CeilToInt(earned * 0.25f);
            Game.PlayerInfo.AddCash(xtraEarn);
            HideDialog();
        }
    }

    /// <summary>
    /// The share of the sale price paid for offline sales.
    /// </summary>
    private readonly float OfflineRate = 0.85f;

    public void SetItems(Cart items)
    {
        itemsContainer.RemoveAllChild();

        foreach (var (item, qty) in items.ToItemEnumerable())
        {
            var rect = ItemSoldRect.New();
            itemsContainer.AddChild(rect);
            rect.SetItem(item, qty);
        }

        // A total price of 1001 × 0.85 = 850.85, rounded up to 851 cash, is credited immediately,
        // before the count-up finishes.
        earned = Mathf.CeilToInt(items.TotalPrice() * OfflineRate);
        Game.PlayerInfo.AddCash(earned);
        btnClose.Disabled = false;
        btnClaimXtra.Disabled = false;
        TweenTotal(earned);
    }

    public override void ShowDialog()
    {
        SetTotal(0);
        btnClose.Disabled = true;
        btnClaimXtra.Disabled = true;

        // Under 25 minutes away, or with a 35% chance otherwise, no ad offer is shown and the
        // close button reads CLOSE. Otherwise the hint and ad button appear.
        if (Game.Data.OffTime < TimeSpan.FromMinutes(25) || GD.Randf() < 0.35f)
        {
            lblCloseBtn.Text = "CLOSE";
            lblHint.Hide();
            btnClaimXtra.Hide();
        }
        else
        {
            lblCloseBtn.Text = "NO_THANKS";
            lblHint.Show();
            btnClaimXtra.Show();
        }

        base.ShowDialog();
    }

    private void SetTotal(int amount)
    {
        lblTotal.Text = TranslationServer.Translate("EARNINGS") + amount.ToString("N0");
    }

    private void OnInfoButton_Pressed()
    {
        // Giving the bubble focus lets OnBubbleDialog_FocusExited hide it when focus moves
        // elsewhere.
        bubbleDialog.Visible = !bubbleDialog.Visible;

        if (bubbleDialog.Visible)
            bubbleDialog.GrabFocus();
    }

    private void OnBubbleDialog_FocusExited()
    {
        bubbleDialog.Hide();
    }

    private void OnCloseButton_Pressed()
    {
        HideDialog();
    }

    private void OnClaimXtraButton_Pressed()
    {
        // The ad is requested first. If none is loaded, a load starts and the button label shows
        // LOADING.
        Game.AdMob.ShowRewardedVideo("xtra_25");

        if (!Game.AdMob.IsRewardedVideoLoaded())
        {
            Game.AdMob.LoadRewardedVideo();
            lblXtraEarn.Text = "LOADING";
        }
    }

    private void TweenTotal(int total)
    {
        // Zero earnings skip the tween, leaving the 0 set by ShowDialog.
        if (total <= 0) return;

        // The duration grows with totals up to 1000 and is clamped between 0.35 and 1.5 s: 200
        // gives 0.3, raised to 0.35; 600 gives 0.9; 5000 gives 1.5.
        float duration = Mathf.Max(Mathf.Min(total, 1000) / 1000f * 1.5f, 0.35f);

        // SetTotal is called by name with values rising from 0 to the total, after a 0.8 s delay.
        tween.InterpolateMethod(this, "SetTotal", 0, total, duration, Tween.TransitionType.Cubic, Tween.EaseType.InOut, 0.8f);
        tween.Start();
    }

    private Vector2 GetBtnClosePosition()
    {
        return btnClose.RectGlobalPosition + btnClose.RectPivotOffset;
    }

    private Vector2 GetBtnClaimXtraPosition()
    {
        return btnClaimXtra.RectGlobalPosition + btnClaimXtra.RectPivotOffset;
    }
}
