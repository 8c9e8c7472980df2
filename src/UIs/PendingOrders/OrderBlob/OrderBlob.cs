/*
 * Button for one pending purchase order that shows the time left as a clock and a progress bar,
 * refreshed on each timer tick. Tapping a delivered order receives it, grants its XP, shows the
 * received screen and removes the blob. Tapping an undelivered one opens the order details dialog,
 * which gets live time updates until it is closed.
 */
using Audio;
using Godot;
using System;

public sealed class OrderBlob : TextureButton
{
    public static readonly string Path = "res://UIs/PendingOrders/OrderBlob/OrderBlob.tscn";
    public static readonly PackedScene Scene = GD.Load<PackedScene>(Path);

    /// <summary>
    /// True while this order's details dialog is open, so UpdateTime forwards the time to it.
    /// </summary>
    private bool dialogVisible = false;

    private PurchaseOrder order;
    private Label lblTimeLeft;
    private ProgressBar timeBar;
    private Tween tween;
    private Godot.Timer timer;

    public override void _Ready()
    {
        lblTimeLeft = GetNode<Label>("TimePanel/Margin/Left");
        timeBar = GetNode<ProgressBar>("TimePanel/TimeBar");
        tween = GetNode<Tween>("Tween");

        // Needs order, so instances must come from New, which sets it before the node enters the
        // tree.
        UpdateTime();
    }

    #region Methods

    private void UpdateTime()
    {
        var timeLeft = order.TimeLeft();
        lblTimeLeft.Text = Utils.FormattedTimeSpanClock(in timeLeft);
        timeBar.Value = TimeProgress(order.OrderTimeUTC, order.DeliveryTimeUTC, timeLeft.TotalSeconds);

        if (dialogVisible)
            InGameUI.OrderDetailsDialog.UpdateTime(in timeLeft);

        if (order.Delivered)
        {
            timer?.Stop();
            lblTimeLeft.Text = "RECEIVE";
            timeBar.Value = 100;
        }
    }

    #endregion Methods

    private void OnOrderBlob_Pressed()
    {
        if (order.Delivered)
        {
            order.Receive();

            int xp = order.GetExp();
            Game.PlayerInfo.Xp += xp;
            InGameUI.ReceivedScreen.Display(order.Items, xp);

            QueueFree();
            return;
        }

        dialogVisible = true;
        UpdateTime();
        InGameUI.OrderDetailsDialog.ShowDialog(order, () =>
        {
            dialogVisible = false;
            UpdateTime();
        });
    }

    private void OnOrderBlob_Down()
    {
        AudioManager.Play("ButtonPush");
        // Shrinks to 95% while held; OnOrderBlob_Up restores full size.
        tween.InterpolateProperty(this, "rect_scale", null, new Vector2(0.95f, 0.95f), 0.1f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
        tween.Start();
    }

    private void OnOrderBlob_Up()
    {
        AudioManager.Play("ButtonPop");
        tween.InterpolateProperty(this, "rect_scale", null, new Vector2(1f, 1f), 0.1f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
        tween.Start();
    }

    private void OnTimer_Timeout()
    {
        UpdateTime();
    }

    public static OrderBlob New(PurchaseOrder order)
    {
        var blob = Scene.Instance<OrderBlob>();
        blob.order = order;
        return blob;
    }

    /// <summary>
    /// Percent of the wait elapsed: a 3600-second order with 900 seconds left gives (1 - 0.25) *
    /// 100 = 75, and zero or negative time left gives 100.
    /// </summary>
    public static double TimeProgress(DateTime start, DateTime end, double timeLeftSeconds)
    {
        if (timeLeftSeconds <= 0d)
            return 100;

        double secondsInAll = end.Subtract(start).TotalSeconds;
        return (1d - (timeLeftSeconds / secondsInAll)) * 100;
    }
}
