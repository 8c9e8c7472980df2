/*
 * Drives a general purchase tile that can also be edited in the Godot editor, since it runs as a
 * tool script. Each exported property keeps its value in a backing field. The setter pushes the
 * value to the matching child node once `_Ready` has found it, and `UpdateContent` applies every
 * stored value in one pass at start-up. Pressing the buy button raises `BuyButtonPressed` with the
 * exported item id and the tile.
 */
using Godot;

[Tool]
public sealed class ItemRectLarge : NinePatchRect
{
    public delegate void BuyButtonPressedHandler(string itemId, ItemRectLarge rect);

    /// <summary>
    /// These defaults are what the tile shows until the scene or a caller sets the matching
    /// property.
    /// </summary>
    string _itemName = "Item Name";
    string _description = "Description";
    string _buttonText = "Purchase";
    TextureRect.StretchModeEnum _btnIconStretchMode = TextureRect.StretchModeEnum.KeepAspectCovered;
    bool _showBtnIcon;
    bool _buttonDisabled;
    Texture _icon, _buttonIcon, _descIcon;
    ToolboxButton button;
    Label lblName, lblDesc, lblButton;
    TextureRect itemIcon, btnIcon, descIcon;

    [Export]
    string ItemId;
    public event BuyButtonPressedHandler BuyButtonPressed;

    [Export]
    public string ItemName
    {
        get => _itemName;
        set
        {
            _itemName = value;
            if(lblName != null)
                lblName.Text = _itemName;
        }
    }

    [Export]
    public string Description
    {
        get => _description;
        set
        {
            _description = value;
            if(lblDesc != null)
                lblDesc.Text = _description;
        }
    }

    [Export]
    public Texture DescriptionIcon
    {
        get => _descIcon;
        set
        {
            _descIcon = value;
            if(descIcon != null)
                descIcon.Texture = _descIcon;
        }
    }

    [Export]
    public string ButtonText
    {
        get => _buttonText;
        set
        {
            _buttonText = value;
            if(lblButton != null)
                lblButton.Text = _buttonText;
        }
    }

    [Export]
    public Texture Icon
    {
        get => _icon;
        set
        {
            _icon = value;
            if(itemIcon != null)
                itemIcon.Texture = _icon;
        }
    }

    [Export]
    public bool ShowButtonIcon
    {
        get => _showBtnIcon;
        set
        {
            _showBtnIcon = value;
            if(btnIcon != null)
                btnIcon.Visible = _showBtnIcon;
        }
    }

    [Export]
    public Texture ButtonIcon
    {
        get => _buttonIcon;
        set
        {
            _buttonIcon = value;
            if(btnIcon != null)
                btnIcon.Texture = _buttonIcon;
        }
    }

    [Export]
    public TextureRect.StretchModeEnum ButtonIconStretchMode
    {
        get => _btnIconStretchMode;
        set
        {
            _btnIconStretchMode = value;
            if(btnIcon != null)
                btnIcon.StretchMode = _btnIconStretchMode;
        }
    }

    [Export]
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
        lblDesc = GetNode<Label>("VBox/Details/VBox/Description");
        lblButton = GetNode<Label>("VBox/BuyButton/HBox/Label");
        button = GetNode<ToolboxButton>("VBox/BuyButton");
        btnIcon = GetNode<TextureRect>("VBox/BuyButton/HBox/Icon");
        itemIcon = GetNode<TextureRect>("VBox/Details/Frame/Icon");
        descIcon = GetNode<TextureRect>("VBox/Details/VBox/Description/Icon");

        UpdateContent();
    }

    /// <summary>
    /// Reapplies all nine cached values at once. It must run after the node lookups in `_Ready`,
    /// which set every child it writes to.
    /// </summary>
    void UpdateContent()
    {
        lblName.Text = _itemName;
        lblDesc.Text = _description;
        lblButton.Text = _buttonText;
        itemIcon.Texture = _icon;
        btnIcon.Visible = _showBtnIcon;
        btnIcon.Texture = _buttonIcon;
        btnIcon.StretchMode = _btnIconStretchMode;
        button.Disabled = _buttonDisabled;
        descIcon.Texture = _descIcon;
    }

    void OnBuyButton_Pressed()
    {
        BuyButtonPressed?.Invoke(ItemId, this);
    }

    public string GetItemId()
    {
        return ItemId;
    }

    /// <summary>
    /// Drops every subscriber at once, so handlers from an earlier use of the tile stop firing.
    /// </summary>
    public void ClearEvent()
    {
        BuyButtonPressed = null;
    }
}
