/*
 * Shows the selected furniture's name, level, icon and up to four item slots in a toolbar tab
 * page, and routes the top-bar and floating buttons to edit, refill, upgrade, rotate or remove
 * that furniture. Display swaps the slot-quantity subscription from the previous furniture to the
 * new one and redraws; NoFurnitureSelected clears the selection and locks every slot. The toolbar
 * state, toolbar page and level state handlers decide when the floating buttons and the item
 * section are shown. SetFloatButtons must run before those handlers fire, because HideFloatButtons
 * uses floatButtons without a null check.
 */
using Godot;

public sealed class TabPageProperties : VBoxContainer, ITabPage
{
    /// <summary>
    /// Assigned in the constructor, so it points at the most recently constructed page.
    /// </summary>
    public static TabPageProperties Current { get; private set; }
    public static readonly Texture QuestionMarkIcon = GD.Load<Texture>("res://UIs/TabPages/Textures/QuestionMarkIcon.png");
    
    private Tween tween;

    private Label labelName;
    private Label labelEditButton;
    private Toolbar toolbar;
    private Furniture selectedFurniture;
    private float _fullSizeY = 700f;
    private SlotItemDisplay activeSlot;
    /// <summary>
    /// True except while the item section is open for editing; OnEditButton_Pressed clears it and
    /// HideItemSection sets it again.
    /// </summary>
    private bool _fullStateLocked = true;
    private ItemSection itemSection;
    private ToolboxButton btnEdit;
    private ToolboxButton btnFill;
    private ToolboxButton btnUpgrade;
    private FloatButtons floatButtons;
    /// <summary>
    /// Filled in _Ready; any display at an index at or beyond the furniture's slot count is locked
    /// rather than shown.
    /// </summary>
    private SlotItemDisplay[] _slotItemDisplays = new SlotItemDisplay[4];
    private TextureRect furnitureIcon;

    public Toolbar.Tabs Tab => Toolbar.Tabs.Properties;
    public float FullSizeY => _fullSizeY;
    public float HalfSizeY => 340f;
    public bool ItemEditing { get; private set; } = false;
    public bool FullStateLocked => _fullStateLocked;
    public SlotItemDisplay[] SlotItemDisplays => _slotItemDisplays;

    public TabPageProperties() => Current = this;

    public override void _Ready()
    {
        toolbar = Toolbar.Current;
        tween = GetNode<Tween>("Tween");
        labelName = GetNode<Label>("TopBar/Margin/HBox/LabelName");
        labelEditButton = GetNode<Label>("TopBar/Margin/HBox/EditButton/Label");
        itemSection = GetNode<ItemSection>("ItemSection");
        furnitureIcon = GetNode<TextureRect>("TopBar/Margin/HBox/Icon");
        btnEdit = GetNode<ToolboxButton>("TopBar/Margin/HBox/EditButton");
        btnFill = GetNode<ToolboxButton>("TopBar/Margin/HBox/FillButton");
        btnUpgrade = GetNode<ToolboxButton>("TopBar/Margin/HBox/UpgradeButton");

        _slotItemDisplays[0] = GetNode<SlotItemDisplay>("ItemSlots/SlotItemDisplay1");
        _slotItemDisplays[1] = GetNode<SlotItemDisplay>("ItemSlots/SlotItemDisplay2");
        _slotItemDisplays[2] = GetNode<SlotItemDisplay>("ItemSlots/SlotItemDisplay3");
        _slotItemDisplays[3] = GetNode<SlotItemDisplay>("ItemSlots/SlotItemDisplay4");
        
        toolbar.StateChanged += OnToolbar_StateChanged;
        toolbar.PageChanged += OnToolbar_PageChanged;
        LevelManager.Current.StateChanged += OnLevelManager_StateChanged;
        // Starts with no selection, so the buttons are disabled and the label reads EMPTY;
        // floatButtons is normally still unset here, which the null-conditional call in
        // NoFurnitureSelected tolerates.
        NoFurnitureSelected();
        // The dialog subscriptions in AfterReady run at idle time instead of during _Ready.
        CallDeferred(nameof(AfterReady));
    }

    private void AfterReady()
    {
        // An upgrade changes the level, so the name label and slots are redrawn.
        InGameUI.UpgradeDialog.Upgraded += UpdateContent;
        InGameUI.PurchaseConfirmDialog.ItemPurchased += OnPurchaseConfirmDialog_ItemPurchased;
    }

    public void SetFloatButtons(FloatButtons floatButtons)
    {
        this.floatButtons = floatButtons;
        floatButtons.RemoveButtonPressed += OnRemoveButton_Pressed;
        floatButtons.RotateLeftButtonPressed += OnRotateLeftBtn_Pressed;
        floatButtons.RotateRightButtonPressed += OnRotateRightBtn_Pressed;
    }

    public void Display(Furniture furniture)
    {
        // Unsubscribing stops quantity changes on the old furniture from refreshing this page
        // after the selection moves.
        if (selectedFurniture != null)
            selectedFurniture.ItemSlots.ItemQuantityChanged -= OnItemSlots_ItemQuantityChanged;

        // If another page holds the toolbar at full size, it is dropped to half so the selection
        // stays visible.
        if (Toolbar.Current.State == Toolbar.States.Full && Toolbar.Current.Page != this)
            Toolbar.Current.ShowHalf();
        selectedFurniture = furniture;

        btnUpgrade.Disabled = false;
        btnUpgrade.Visible = !selectedFurniture.IsMaxLevel;
        // Fill appears only for pinned-item furniture with at least one slot, and is disabled
        // while every slot is full.
        btnFill.Visible = selectedFurniture.PinnedItem && selectedFurniture.ItemSlots.Count > 0;
        btnFill.Disabled = selectedFurniture.ItemSlots.IsFull;
        // Pinned furniture cannot have its items edited, so Edit is both hidden and disabled.
        btnEdit.Visible = !selectedFurniture.PinnedItem;
        btnEdit.Disabled = selectedFurniture.PinnedItem;
        selectedFurniture.ItemSlots.ItemQuantityChanged += OnItemSlots_ItemQuantityChanged;
        UpdateContent();
        ShowFloatButtons();
    }

    private void UpdateContent()
    {
        // For example, a level 2 item shows as "DisplayName - Level.2".
        labelName.Text = $"{selectedFurniture.MD.DisplayName} - Level.{selectedFurniture.Level}";
        furnitureIcon.Texture = selectedFurniture.MD.Icon;
        UpdateSlot();
    }

    private void OnLevelManager_StateChanged(LevelManager.Status status)
    {
        // Any level state other than Closed hides the floating buttons; Closed brings them back
        // only when this page is the current one.
        if (status != LevelManager.Status.Closed)
        {
            HideFloatButtons();
            return;
        }

        if (Toolbar.Current.Page == this)
            ShowFloatButtons();
    }

    private void UpdateSlot()
    {
        ItemSlots itemSlots = selectedFurniture.ItemSlots;

        // With two slots, displays 0 and 1 show slots 0 and 1, while displays 2 and 3 are locked.
        for (int i = 0; i < _slotItemDisplays.Length; i++)
        {
            if (i < itemSlots.Count)
                _slotItemDisplays[i].UpdateSlot(itemSlots[i]);
            else
                _slotItemDisplays[i].Lock();
        }
    }

    private void OnItemSlots_ItemQuantityChanged(ItemSlots.Slot slot)
    {
        foreach (SlotItemDisplay sid in _slotItemDisplays)
            sid.UpdateContent();

        // Refreshes the Fill button and the cost shown under the "Refill" tag, so an open confirm
        // dialog tracks the new refill price.
        if (selectedFurniture.PinnedItem && selectedFurniture.ItemSlots.Count > 0)
        {
            btnFill.Disabled = selectedFurniture.ItemSlots.IsFull;
            InGameUI.PurchaseConfirmDialog.UpdateCost("Refill", CalculateRefillCost());
        }

        Game.TaskTracker.ItemSlotUpdate();
    }

    public void NoFurnitureSelected()
    {
        foreach (SlotItemDisplay sid in _slotItemDisplays)
            sid.Lock();

        selectedFurniture = null;

        btnEdit.Disabled = true;
        btnUpgrade.Disabled = true;
        btnFill.Disabled = true;

        labelName.Text = "EMPTY";
        furnitureIcon.Texture = QuestionMarkIcon;
        floatButtons?.HideButtons();
    }

    private void OnToolbar_StateChanged(Toolbar.States state)
    {
        // Half and Minimize both close the item section; Minimize also deselects the furniture,
        // while Half reselects it when this page is current.
        if (state == Toolbar.States.Half || state == Toolbar.States.Minimize)
        {
            HideItemSection();
            if (state == Toolbar.States.Minimize)
                selectedFurniture?.Deselect();
            else if (Toolbar.Current.Page == this)
                selectedFurniture?.Select();
        }

        // Only the Half state can show the floating buttons, and only for this page.
        if (state == Toolbar.States.Full || state == Toolbar.States.Minimize)
        {
            HideFloatButtons();
            return;
        }

        if (Toolbar.Current.Page == this)
            ShowFloatButtons();
    }

    private void OnToolbar_PageChanged(ITabPage page)
    {
        if (page != this)
        {
            HideItemSection();
            HideFloatButtons();
            return;
        }

        ShowFloatButtons();
    }

    private void ShowFloatButtons()
    {
        // Floating buttons have nothing to act on without a selection.
        if (selectedFurniture == null)
            return;
        floatButtons.ShowButtons();
    }

    private void HideFloatButtons()
    {
        floatButtons.HideButtons();
    }

    private void HideItemSection()
    {
        // The early return keeps a repeated close from saving the layout again.
        if (!itemSection.Visible)
            return;

        activeSlot?.Defocus();
        activeSlot = null;

        ItemEditing = false;
        _fullStateLocked = true;

        labelEditButton.Text = "EDIT";
        floatButtons.Hide();

        itemSection.Visible = false;

        // The furniture's info is written to the user layout only when the level is closed and
        // ready and something is selected.
        if (LevelManager.Current.State == LevelManager.Status.Closed && LevelManager.Current.IsReady && selectedFurniture != null)
            Game.UserLayout.Update(UserLayout.FurnitureInfo.From(selectedFurniture));
    }


    private void OnRotateLeftBtn_Pressed()
    {
        // IsInstanceValid skips the call when the selected furniture object has already been
        // freed.
        if (Godot.Object.IsInstanceValid(selectedFurniture))
            selectedFurniture.RotateLeft();
    }

    private void OnRotateRightBtn_Pressed()
    {
        if (Godot.Object.IsInstanceValid(selectedFurniture))
            selectedFurniture.RotateRight();
    }

    private void OnRemoveButton_Pressed()
    {
        if (Godot.Object.IsInstanceValid(selectedFurniture))
        {
            // Slots are emptied and the furniture goes back to inventory as one unit at its level;
            // the flyout reads the name before Remove, and NoFurnitureSelected clears the
            // reference last.
            selectedFurniture.ItemSlots.RemoveAllItems();
            Game.Inventory.AddFurnitureQuantity(selectedFurniture.MD.TypeName, selectedFurniture.Level, 1);
            Game.Inventory.NotifyFurnitureChanged();

            toolbar.ShowHalf();
            toolbar.ShowTab(Toolbar.Tabs.Furniture);

            InGameUI.Current.ShowFlyout($"{selectedFurniture.MD.DisplayName} {TranslationServer.Translate("REMOVED")}.");
            selectedFurniture.Remove();
            NoFurnitureSelected();
        }
    }

    private void OnEditButton_Pressed()
    {
        // Edit toggles: a second press ends editing, drops the toolbar to half and closes the
        // section.
        if (ItemEditing)
        {
            toolbar.ShowHalf();
            HideItemSection();
            return;
        }

        // Opening the editor unlocks the full state, loads the items and expands the toolbar to
        // full.
        labelEditButton.Text = "DONE";
        ItemEditing = true;
        _fullStateLocked = false;

        itemSection.LoadItems();
        itemSection.Visible = true;

        toolbar.ShowFull();
    }

    private void OnFillButton_Pressed()
    {
        int refillCost = CalculateRefillCost();

        InGameUI.PurchaseConfirmDialog.ShowDialog("REFILL_MSG", "", "REFILL", refillCost, Game.Currencies.Cash,
            furnitureIcon.Texture, "Refill", refillCost);
    }

    /// <summary>
    /// Sums BasePrice times FillQuantity over every slot and halves the total with integer
    /// division; for slots priced 10 with fill 3 and priced 5 with fill 1, the total is 35 and the
    /// cost is 17.
    /// </summary>
    private int CalculateRefillCost()
    {
        int cost = 0;
        ItemSlots slots = selectedFurniture.ItemSlots;
        for (int i = 0; i < slots.Count; i++)
        {
            ItemSlots.Slot slot = slots[i];
            int unitPrice = slot.Item.BasePrice;
            int fillQuantity = slot.FillQuantity;
            cost += unitPrice * fillQuantity;
        }
        return cost / 2; // Half the price
    }

    private void OnPurchaseConfirmDialog_ItemPurchased(string tag, object arg)
    {
        // Only the "Refill" tag is handled here: each slot of the selected furniture is set to its
        // maximum quantity, and other tags are ignored.
        if (tag == "Refill")
        {
            ItemSlots slots = selectedFurniture.ItemSlots;
            for (int i = 0; i < slots.Count; i++)
            {
                ItemSlots.Slot slot = slots[i];
                slot.Quantity = slot.MaxQuantity;
            }
        }
    }

    private void OnUpgradeButton_Pressed()
    {
        if (selectedFurniture != null)
            InGameUI.UpgradeDialog.ShowDialog(selectedFurniture);
    }

    public Furniture.MetaData GetSelectedFurnitureMetaData() => selectedFurniture?.MD;

    public void LoadItems() => itemSection.LoadItems();

    /// <summary>
    /// Showing the page reselects the furniture and hiding it deselects it, so selection follows
    /// the page's visibility.
    /// </summary>
    public void ShowPage()
    {
        Show();
        selectedFurniture?.Select();
    }

    public void HidePage()
    {
        Hide();
        selectedFurniture?.Deselect();
    }
}
