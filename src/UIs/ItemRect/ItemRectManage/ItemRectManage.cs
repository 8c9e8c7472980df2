/*
 * Shop tile for one item that keeps its count, placed icon and in-cart icon in step with
 * inventory, cart and placement events, and switches between showing the item name and a BUY/EDIT
 * button when tapped. The button raises BuyButtonPressed with whether the item is already in the
 * cart, and losing focus puts the name back.
 */
using Godot;
using System.Timers;

public sealed class ItemRectManage : ItemRectBase
{
    public static readonly string Path = "res://UIs/ItemRect/ItemRectManage/ItemRectManage.tscn";
    public static readonly Color BuyColor = new Color(0.27f, 0.8f, 0.24f, 1f);
    public static readonly Color EditColor = new Color(0.15f, 0.45f, 0.8f, 1f);

    public delegate void BuyButtonPressedHandler(Item item, bool inCart);
    public event BuyButtonPressedHandler BuyButtonPressed;
    private int _itemQuantity = 0;
    public int ItemQuantity
    {
        get => _itemQuantity;
        // Writes lblCount, so it can only be set after _Ready has fetched that label.
        set
        {
            _itemQuantity = value;
            lblCount.Text = "x" + value;
        }
    }

    private Label lblCount;
    private Label lblButton;
    private ToolboxButton buyButton;
    private TextureRect placedIcon;
    private TextureRect inCartIcon;
    private TextureRect orderedIcon;

    public override void _Ready()
    {
        lblCount = GetNode<Label>("Body/ContentMargin/Content/ImageFrame/LabelCount");
        lblButton = GetNode<Label>("Body/ContentMargin/Content/Margin/BuyButton/Label");
        buyButton = GetNode<ToolboxButton>("Body/ContentMargin/Content/Margin/BuyButton");
        placedIcon = GetNode<TextureRect>("Body/ContentMargin/Content/ImageFrame/Status/Placed");
        inCartIcon = GetNode<TextureRect>("Body/ContentMargin/Content/ImageFrame/Status/InCart");
        orderedIcon = GetNode<TextureRect>("Body/ContentMargin/Content/ImageFrame/Status/Ordered");
        // Subscribed here so the tile follows inventory, cart and placement changes made anywhere
        // once it is ready.
        Game.Inventory.ItemQuantityChanged += OnInventory_ItemQuantityChanged;
        Game.Inventory.UserCartUpdated += OnInventory_UserCartUpdated;
        LevelManager.PlacedItems.ItemUpdated += OnPlacedItems_Updated;
        base._Ready();
    }

    public void SetItem(Item item)
    {
        placedIcon.Visible = LevelManager.PlacedItems.HasItem(item.Name);
        inCartIcon.Visible = Game.Inventory.CartHasItem(item.Name);
        // The in-cart icon doubles as the state: when it is visible the button reads EDIT,
        // otherwise BUY.
        lblButton.Text = inCartIcon.Visible ? "EDIT" : "BUY";
        base.SetItem(item);
    }

    private void OnPlacedItems_Updated(string name, bool hasItem)
    {
        if (name == Item.Name)
        {
            placedIcon.Visible = hasItem;
        }
    }

    private void OnInventory_UserCartUpdated(string name, int newQty)
    {
        // A name of "*" counts as an update for every item, so each tile takes the new quantity.
        if (name == Item.Name || name == "*")
        {
            inCartIcon.Visible = newQty > 0;
            lblButton.Text = newQty > 0 ? "EDIT" : "BUY";
        }
    }

    public void Click()
    {
        BodyRelease();
    }

    private void OnInventory_ItemQuantityChanged(string name, int newQty)
    {
        if (name == Item.Name)
        {
            ItemQuantity = newQty;
        }
    }

    protected override void BodyRelease()
    {
        labelName.Visible = !labelName.Visible;
        buyButton.Visible = !buyButton.Visible;
        // Each tap flips between name and button; the button is blue for EDIT when the item is in
        // the cart and green for BUY otherwise.
        buyButton.Color = inCartIcon.Visible ? EditColor : BuyColor;
    }

    private void OnBuyButton_Pressed()
    {
        BuyButtonPressed?.Invoke(Item, inCartIcon.Visible);
    }

    private void OnBody_FocusExited()
    {
        labelName.Show();
        buyButton.Hide();
    }
}
