/*
 * Column of order blobs, one per unreceived order, plus a cart blob that is visible only while the
 * cart holds items. New blobs pop in through ShowBlob, which scales up from half size and fades in
 * on the shared tween, and every cart update re-checks the cart blob.
 */
using Audio;
using Godot;

public sealed class PendingOrders : VBoxContainer
{
    private TextureButton cartBlob;

    private Tween tween;

    public override void _Ready()
    {
        cartBlob = GetNode<TextureButton>("CartBlob");
        tween = GetNode<Tween>("Tween");

        Game.Inventory.UserCartUpdated += OnInventory_UserCartUpdated;

        LoadOrders();
        CartUpdated();
    }
    private void OnInventory_UserCartUpdated(string name, int newQty)
    {
        CartUpdated();
    }

    public void ReloadOrders()
    {
        foreach (Node child in GetChildren())
        {
            if (child is OrderBlob orderBlob)
            {
                // Detached at once because QueueFree only frees at the end of the frame; without
                // this the old blobs would sit beside the reloaded ones until then.
                RemoveChild(orderBlob);
                orderBlob.QueueFree();
            }
        }

        LoadOrders();
    }

    private void LoadOrders()
    {
        foreach (PurchaseOrder order in Game.OrderList.Orders)
        {
            if (order.Received) continue;

            OrderBlob blob = OrderBlob.New(order);
            AddChild(blob);
        }
    }

    public void AddOrder(PurchaseOrder order)
    {
        OrderBlob blob = OrderBlob.New(order);
        // Starts transparent so ShowBlob can fade it in without a flash at full opacity.
        blob.Modulate = Colors.Transparent;

        AddChild(blob);

        ShowBlob(blob);
    }

    public void CartUpdated()
    {
        if (Game.Inventory.Cart.TotalItem > 0)
        {
            // If it is already showing, skip, so the pop-in plays only when the cart goes from
            // empty to non-empty.
            if (cartBlob.Visible)
                return;

            cartBlob.Show();
            cartBlob.Modulate = Colors.Transparent;

            ShowBlob(cartBlob);
        }
        else
        {
            cartBlob.Hide();
        }
    }

    public Control GetCartBlob()
    {
        return cartBlob;
    }

    #region Signals

    private void OnCartBlob_Pressed()
    {
        InGameUI.CartDialog.ShowDialog();
    }

    private void ShowBlob(Control blob)
    {
        // Scale runs over 0.25 s while the fade takes 0.1 s, so the blob is opaque before it
        // reaches full size.
        tween.InterpolateProperty(blob, "rect_scale", 
            new Vector2(0.5f, 0.5f), new Vector2(1, 1), 0.25f, Tween.TransitionType.Cubic, Tween.EaseType.Out);

        tween.InterpolateProperty(blob, "modulate",
            Colors.Transparent, Colors.White, 0.1f, Tween.TransitionType.Cubic, Tween.EaseType.Out);

        tween.Start();
    }

    private void OnCartBlob_Down()
    {
        AudioManager.Play("ButtonPush");
        tween.InterpolateProperty(cartBlob, "rect_scale", null, new Vector2(0.95f, 0.95f), 0.1f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
        tween.Start();
    }

    private void OnCartBlob_Up()
    {
        AudioManager.Play("ButtonPop");
        tween.InterpolateProperty(cartBlob, "rect_scale", null, new Vector2(1f, 1f), 0.1f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
        tween.Start();
    }

    #endregion Signals
}
