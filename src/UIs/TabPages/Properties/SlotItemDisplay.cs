/*
 * One slot panel on the properties page, bound to an ItemSlots.Slot by UpdateSlot, which also
 * unlocks it; while locked, preview, accept, cancel and focus return early. ItemSection drives
 * drags through Focus, SetSlotItemPreview, Cancel and Accept. Tapping toggles a fill or a clear
 * button, depending on TabPageProperties.ItemEditing. Those buttons hide again when the toolbar
 * reaches Half state, when focus leaves, or after a press. Inventory quantities and
 * LevelManager.PlacedItems are updated when Accept places an item and when ClearSlot empties the
 * slot.
 */
using Godot;

public sealed class SlotItemDisplay : NinePatchRect
{
    public static readonly Font FontName = GD.Load<Font>("res://Fonts/FredokaOne_16px.tres");

    /// <summary>
    /// Starts locked, so a slot never bound by UpdateSlot ignores drags.
    /// </summary>
    public bool Locked { get; private set; } = true;
    
    /// <summary>
    /// A point 29 px into the icon; ItemSection measures snap distance to it.
    /// </summary>
    public Vector2 IconGlobalPosition => itemIcon.RectGlobalPosition + new Vector2(29, 29);

    public ItemSlots.Slot ItemSlot { get; private set; }
    /// <summary>
    /// A locked slot reports no item even if its Slot holds one.
    /// </summary>
    public bool HasItem => !Locked && ItemSlot.Item != Item.NoItem;

    /// <summary>
    /// Set in the editor and shown until UpdateContent replaces it with the slot item's name.
    /// </summary>
    [Export] private string SlotName;
    private Item itemPreview;

    private Tween tween;
    
    private HBoxContainer slotBox;
    private VBoxContainer contentBox;
    private AnimationPlayer animationPlayer;

    private ToolboxButton btnClear, btnFill;

    private Label lblName, lblCount, lblSize;
    private TextureRect lockedIcon, itemIcon, focusArrow;

    public override void _Ready()
    {
        tween = GetNode<Tween>("Tween");
        slotBox = GetNode<HBoxContainer>("ContentBox/SlotSpace");
        contentBox = GetNode<VBoxContainer>("ContentBox");
        lockedIcon = GetNode<TextureRect>("LockedIcon");
        itemIcon = GetNode<TextureRect>("ContentBox/ImageFrame/ItemIcon");
        focusArrow = GetNode<TextureRect>("FocusArrow");
        btnFill = GetNode<ToolboxButton>("ContentBox/FillButton");
        btnClear = GetNode<ToolboxButton>("ContentBox/ClearButton");
        animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer");
        lblCount = GetNode<Label>("ContentBox/ImageFrame/LabelCount");
        lblSize = GetNode<Label>("ContentBox/SlotSpace/LabelSlotSpace");
        lblName = GetNode<Label>("ContentBox/LabelName");
        
        lblName.Text = SlotName;

        Toolbar.Current.StateChanged += OnToolbar_StateChanged;
    }
    
    private void OnToolbar_StateChanged(Toolbar.States state)
    {
        // Only the Half state hides the buttons; other states leave them as they are.
        if (state != Toolbar.States.Half) return;

        HideButtons();
    }

    public void UpdateSlot(ItemSlots.Slot slot)
    {
        ItemSlot = slot;
        UpdateContent();
        Unlock();
    }

    public void UpdateContent()
    {
        if (ItemSlot is null) return;

        SetItemName(ItemSlot.Item.Name);

        itemIcon.Texture = ItemSlot.Item.Icon;
        lblSize.Text = $"{ItemSlot.Size}/{ItemSlot.MaxSize}";
        // Size/MaxSize is always shown, but the count only when an item is present.
        if (ItemSlot.Item != Item.NoItem)
        {
            lblCount.Show();
            lblCount.Text = $"x{ItemSlot.Quantity}";
        }
        else
        {
            lblCount.Hide();
        }
    }
    
    private void SetItemName(string name)
    {
        // Names wider than 92 px are cut with a 90 px limit and then get "..", which keeps them
        // within the label.
        if (FontName.GetStringSize(name).x > 92)
        {
            name = name.TrimLength(FontName, 90);
            name += "..";
        }

        lblName.Text = name;
    }

    public void Unlock()
    {
        Locked = false;
        contentBox.Show();
        lockedIcon.Hide();
    }

    public void Lock()
    {
        Locked = true;
        contentBox.Hide();
        lockedIcon.Show();
    }
    
    public void SetFillButtonVisible(bool visible)
    {
        btnFill.Visible = visible;
        // The fill button and the details share space, so showing one hides the other.
        SetDetailsVisible(!visible);
    }

    private void OnSlotItemDisplay_GUI_Input(InputEvent @event)
    {
        // Only the first touch index reacts: a press shrinks the panel to 95%, and a release
        // restores it and toggles the buttons.
        if (@event is InputEventScreenTouch press && press.Pressed && press.Index == 0)
        {
            TweenScale(new Vector2(0.95f, 0.95f));
        }
        else if (@event is InputEventScreenTouch release && !release.Pressed && release.Index == 0)
        {
            // Reduce the volume of input error sound.
            static async void Delay() { await Game.Current.DelayOneFrame(); Audio.AudioManager.Play("ButtonPop"); }
            // Fire-and-forget async call, so the sound plays one frame later without blocking the
            // handler.
            Delay();

            TweenScale(Vector2.One);

            ToggleButton();
        }
        
        @event.Dispose();
    }

    /// <summary>
    /// Select an item from inventory as preview mode.
    /// </summary>
    public void SetSlotItemPreview(Item item)
    {
        // Only the icon changes; the slot's item, name and count stay until Accept or Cancel.
        itemPreview = item;
        itemIcon.Texture = item.Icon;
    }

    /// <summary>
    /// Instanciate and put selected item preview.
    /// </summary>
    public void Accept()
    {
        if (Locked) return;

        // Clearing first refunds the old contents. With 3 apples in the slot, dropping an orange
        // returns 3 apples to stock, sets the item to orange with quantity 0, and then fills it.
        ClearSlot();
        ItemSlot.Item = itemPreview;
        LevelManager.PlacedItems.AddPlaced(itemPreview.Name);
        // No success flyout for drag placement, but the full and out-of-stock flyouts still
        // appear.
        FillSlot(prompt: false);
    }

    /// <summary>
    /// Cancel selected item preview.
    /// </summary>
    public void Cancel()
    {
        if (Locked) return;

        itemPreview = null;
        // UpdateContent puts back the icon of the slot's real item.
        UpdateContent();
    }

    /// <summary>
    /// Notify selecting slot and play animation.
    /// </summary>
    public void Focus()
    {
        if (Locked) return;

        animationPlayer.Play("Focus");
        focusArrow.Show();
    }

    public void Defocus()
    {
        animationPlayer.Stop(true);
        focusArrow.Hide();
    }

    private void ToggleButton()
    {
        // Slots holding an ingredient-tagged item never show buttons; a null ItemSlot passes this
        // check.
        if (ItemSlot?.Item.Tag.HasFlag(Item.Tags.Ingredient) ?? false) return;

        var targetButton = TabPageProperties.Current.ItemEditing ? btnClear : btnFill;

        // Each tap flips visibility; the button is disabled when the slot is empty or locked.
        targetButton.Disabled = !HasItem;
        targetButton.Visible = !targetButton.Visible;

        SetDetailsVisible(!targetButton.Visible);
    }

    private void SetDetailsVisible(bool visible)
    {
        slotBox.Visible = visible;
        lblName.Visible = visible;
    }

    private void HideButtons()
    {
        SetDetailsVisible(true);
        btnFill.Hide();
        btnClear.Hide();
    }

    private void OnClearButton_Pressed()
    {
        ClearSlot();
        HideButtons();

        // Reloads the item list through the grandparent, which must be a TabPageProperties, so the
        // refunded stock appears.
        GetParent().GetParent<TabPageProperties>().LoadItems();
    }

    private void OnFillButton_Pressed()
    {
        FillSlot();
        HideButtons();
    }

    private void ClearSlot()
    {
        if (ItemSlot.Item == Item.NoItem) return;

        Game.Inventory.AddItemQuantity(ItemSlot.Item.Name, ItemSlot.Quantity);
        LevelManager.PlacedItems.RemovePlaced(ItemSlot.Item.Name);

        ItemSlot.Item = Item.NoItem;
        ItemSlot.Quantity = 0;
    }

    private void FillSlot(bool prompt = true)
    {
        var item = ItemSlot.Item;
        if (item == Item.NoItem) return;

        // FillQuantity is the amount requested, and the count TakeItem returns is added as is.
        // With room for 10 and a return of 4, Quantity rises by 4 and "4 items filled" shows.
        var capacity = ItemSlot.FillQuantity;
        if (capacity <= 0)
        {
            InGameUI.Current.ShowFlyout("SLOT_FULL");
            return;
        }

        var pickCount = Game.Inventory.TakeItem(item.Name, capacity);
        if (pickCount <= 0)
        {
            InGameUI.Current.ShowFlyout("OUT_OF_STOCK");
            return;
        }

        ItemSlot.Quantity += pickCount;
        if (prompt)
        {
            // zh_CN uses the translated format string; other locales build English text with
            // plural handling, such as "1 item filled".
            if (TranslationServer.GetLocale() == "zh_CN")
            {
                InGameUI.Current.ShowFlyout(string.Format(TranslationServer.Translate("ITEM_FILLED"), pickCount));
            }
            else
            {
                InGameUI.Current.ShowFlyout($"{pickCount} item{(pickCount != 1 ? "s" : string.Empty)} filled");
            }
        }
    }

    private void OnSlotItemDisplay_FocusExited() => HideButtons();

    private void TweenScale(in Vector2 toScale)
    {
        // Scales from the current value over 0.1 s with a cubic ease-out.
        tween.InterpolateProperty(this, "rect_scale",
            null, toScale, 0.1f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
        tween.Start();
    }
}
