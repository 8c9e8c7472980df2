/*
 * Drives a furniture shop tile. It shows the name, price and icon of one furniture type and either
 * a buy button or the level it unlocks at. `New` stores the type before the scene enters the tree,
 * because `_Ready` looks up the metadata by that type. The lock and button-disabled setters cache
 * their values and update the view once `_Ready` has found the child nodes. Pressing the button
 * raises `BuyButtonPressed` with the type and the tile.
 */
using Godot;

public sealed class ItemRectFurniture : NinePatchRect
{
    public delegate void BuyButtonPressedHandler(string furnitureType, ItemRectFurniture rect);
    public static readonly string Path = "res://UIs/ItemRect/ItemRectFurniture/ItemRectFurniture.tscn";
    public static readonly PackedScene Scene = GD.Load<PackedScene>(Path);
    /// <summary>
    /// Both colours are greys at full alpha; the locked icon is dimmed to 65 % brightness.
    /// </summary>
    public static readonly Color SelfModNormal = Color.FromHsv(0, 0, 1.0f, 1);
    public static readonly Color SelfModLocked = Color.FromHsv(0, 0, 0.65f, 1);

    bool _buttonDisabled;
    /// <summary>
    /// Tiles start locked until a caller sets `IsLocked` to false.
    /// </summary>
    bool _isLocked = true;

    Furniture.MetaData furnitureMetaData;
    ToolboxButton button;
    Label lblName;
    Label lblPrice;
    Label lblButton;
    TextureRect itemIcon;
    TextureRect lockIcon;

    public event BuyButtonPressedHandler BuyButtonPressed;
    public string FurnitureType { get; set; }

    public bool IsLocked
    {
        get => _isLocked;
        set
        {
            _isLocked = value;
            // A non-null `lockIcon` means `_Ready` has run, so `furnitureMetaData` is loaded and
            // `UpdateLockView` can use it. Before that, only the field changes and `_Ready`
            // applies it.
            if(lockIcon != null)
                UpdateLockView();
        }
    }

    public bool ButtonDisabled
    {
        get => _buttonDisabled;
        set
        {
            _buttonDisabled = value;
            if(button != null)
                button.Disabled = _buttonDisabled;
        }
    }

    public override void _Ready()
    {
        lblName = GetNode<Label>("VBox/Details/VBox/Name");
        lblPrice = GetNode<Label>("VBox/Details/VBox/Price");
        lblButton = GetNode<Label>("VBox/BuyButton/Label");
        button = GetNode<ToolboxButton>("VBox/BuyButton");
        itemIcon = GetNode<TextureRect>("VBox/Details/Frame/Icon");
        lockIcon = GetNode<TextureRect>("VBox/Details/Frame/Icon/LockIcon");

        UpdateContent();
    }

    /// <summary>
    /// `FurnitureType` must already be set when this runs from `_Ready`. Prices use the current
    /// culture's `N0` format, for example 12500 becomes "12,500" in English.
    /// </summary>
    void UpdateContent()
    {
        furnitureMetaData = FurnitureList.Get(FurnitureType);

        lblName.Text = furnitureMetaData.DisplayName;
        lblPrice.Text = furnitureMetaData.BasePrice.ToString("N0");
        itemIcon.Texture = furnitureMetaData.Icon;
        button.Disabled = _buttonDisabled;
        UpdateLockView();
    }

    void UpdateLockView()
    {
        lockIcon.Visible = _isLocked;

        itemIcon.SelfModulate = _isLocked ? SelfModLocked : SelfModNormal;

        // A locked tile shows the unlock level on the button, for example "LEVEL. 7", in place of
        // "BUY".
        lblButton.Text = _isLocked ? $"LEVEL. {furnitureMetaData.UnlockLevel}" : "BUY";

        lblPrice.Text = furnitureMetaData.BasePrice.ToString("N0");
    }

    void OnBuyButton_Pressed()
    {
        BuyButtonPressed?.Invoke(FurnitureType, this);
    }

    public string GetFurnitureType()
    {
        return FurnitureType;
    }

    /// <summary>
    /// Drops every subscriber at once, so handlers from an earlier use of the tile stop firing.
    /// </summary>
    public void ClearEvent()
    {
        BuyButtonPressed = null;
    }

    public static ItemRectFurniture New(string furnitureType)
    {
        var sc = Scene.Instance<ItemRectFurniture>();
        sc.FurnitureType = furnitureType;
        return sc;
    }
}
