/*
 * Inventory tile showing an item's owned count, a placed marker and a signed purchase-rate badge.
 * SetItem fills it once _Ready has found the child nodes, and presses and releases are reported
 * through the Holding and Released events.
 */
using Godot;

public sealed class ItemRect : ItemRectBase
{
    public static readonly string Path = "res://UIs/ItemRect/ItemRect/ItemRect.tscn";

    public delegate void TouchHandler(ItemRect rect);
    public event TouchHandler Holding;
    public event TouchHandler Released;

    private Label lblCount;
    private Label lblRate;
    private TextureRect placedIcon;
    private PanelContainer purchaseRate;

    public override void _Ready()
    {
        base._Ready();
        lblCount = GetNode<Label>("Body/ContentMargin/Content/ImageFrame/Count");
        lblRate = GetNode<Label>("Body/ContentMargin/Content/ImageFrame/PurchaseRate/Label");
        placedIcon = GetNode<TextureRect>("Body/ContentMargin/Content/ImageFrame/Placed");
        purchaseRate = GetNode<PanelContainer>("Body/ContentMargin/Content/ImageFrame/PurchaseRate");
    }

    public void ApplyInput(InputEvent @event)
    {
        OnBody_GUI_Input(@event);
    }

    public void SetItem(Item item, int quantity, Furniture.MetaData metaData)
    {
        lblCount.Text = "x" + quantity;
        placedIcon.Visible = LevelManager.PlacedItems.HasItem(item.Name);
        SetItemRate(item, metaData);
        SetItem(item);
    }

    private void SetItemRate(Item item, Furniture.MetaData metaData)
    {
        float rate = Furniture.GetRate(metaData, item);
        purchaseRate.Visible = rate != 0f;
        // The rate is shown as a signed whole percentage: 0.15 gives "+15%" and -0.2 gives "-20%",
        // while a rate of exactly 0 hides the badge instead.
        lblRate.Text = string.Format("{0:+#;-#;0}%", rate * 100f);
        purchaseRate.SelfModulate = rate >= 0f ? RateDisplay.Positive : RateDisplay.Negative;
    }

    protected override void BodyPressed()
    {
        Holding?.Invoke(this);
    }

    protected override void BodyRelease()
    {
        // Listeners run first, then the count is read back from the inventory so any quantity
        // change they made is shown.
        Released?.Invoke(this);
        int count = Game.Inventory.GetItemQuantity(Item.Name);
        lblCount.Text = "x" + count;
    }
}
