/*
 * Selectable item tile that also runs in the editor, with its name, icon and locked state as
 * exported properties. A tap swaps the name label for a SELECT or UNLOCK button, and pressing that
 * button raises ItemSelected with those three values.
 */
using Godot;

[Tool]
public sealed class ItemRectSelect : ItemRectBase
{
    public static readonly string Path = "res://UIs/ItemRect/ItemRectSelect/ItemRectSelect.tscn";
    public static readonly Color SelfModNormal = Color.FromHsv(0f, 0f, 1f, 1f);
    public static readonly Color SelfModLocked = Color.FromHsv(0f, 0f, 0.65f, 1f);

    public delegate void ItemSelectedHandler(string itemName, bool isLocked, Texture icon);
    public event ItemSelectedHandler ItemSelected;

    string _itemName;
    [Export]
    public string ItemName
    {
        get => _itemName;
        set
        {
            _itemName = value;
            // Exported values can be assigned before _Ready has fetched the nodes, so the setters
            // only store the value then and UpdateContent pushes it later.
            if (labelName != null)
                labelName.Text = _itemName;
        }
    }
    Texture _icon;
    [Export]
    public Texture Icon
    {
        get => _icon;
        set
        {
            _icon = value;
            if (itemIcon != null)
                itemIcon.Texture = _icon;
        }
    }
    /// <summary>
    /// Tiles start locked unless the scene or caller sets otherwise.
    /// </summary>
    bool _isLocked = true;
    [Export]
    public bool IsLocked
    {
        get => _isLocked;
        set
        {
            _isLocked = value;
            if (lockIcon != null)
                UpdateLockView();
        }
    }

    private Label labelButton;
    private TextureRect lockIcon;
    private ToolboxButton selectButton;

    public override void _Ready()
    {
        base._Ready();

        selectButton = GetNode<ToolboxButton>("Body/ContentMargin/Content/Margin/SelectButton");
        lockIcon = GetNode<TextureRect>("Body/ContentMargin/Content/ImageFrame/ItemIcon/LockIcon");
        labelButton = GetNode<Label>("Body/ContentMargin/Content/Margin/SelectButton/Label");

        // Applies any values that were set before the child nodes existed.
        UpdateContent();
    }

    private void UpdateContent()
    {
        labelName.Text = _itemName;
        itemIcon.Texture = _icon;
        UpdateLockView();
    }

    private void UpdateLockView()
    {
        lockIcon.Visible = _isLocked;
        // Locked tiles show the lock and dim the icon to 65% brightness.
        itemIcon.SelfModulate = _isLocked ? SelfModLocked : SelfModNormal;
        labelButton.Text = _isLocked ? "UNLOCK" : "SELECT";
    }

    protected override void BodyRelease()
    {
        labelName.Visible = !labelName.Visible;
        selectButton.Visible = !selectButton.Visible;
    }

    private void OnBody_FocusExited()
    {
        labelName.Show();
        selectButton.Hide();
    }

    /// <summary>
    /// Reports the choice, then collapses back to showing the name, as losing focus does.
    /// </summary>
    private void OnSelectButton_Pressed()
    {
        ItemSelected?.Invoke(ItemName, IsLocked, Icon);
        selectButton.Hide();
        labelName.Show();
    }
}
