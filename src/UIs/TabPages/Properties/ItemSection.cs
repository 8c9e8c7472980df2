/*
 * Lists inventory items with a positive quantity as ItemRects on a paged ScrollPage and lets the
 * player drag one onto a SlotItemDisplay of the owning TabPageProperties. Holding a rect records
 * the start point and sets a threshold that depends on its row. _Process turns a mostly vertical
 * upward move into a drag: it stops paging, shows a preview icon that follows the pointer, and
 * previews the item in the first unlocked slot within 50 px. Releasing accepts that slot, animates
 * the icon back, restores scrolling and rebuilds the list. holdedRect is the shared flag for a
 * hold in progress.
 */
using Godot;

public sealed class ItemSection : MarginContainer
{
    private static readonly PackedScene ItemRectScene = GD.Load<PackedScene>(ItemRect.Path);
    /// <summary>
    /// Stored squared so checks can use DistanceSquaredTo; the radius is 50 px.
    /// </summary>
    private static readonly float SnapRadiusSquared = 50.0f * 50.0f;

    private float distanceY = 0.0f;
    /// <summary>
    /// Sum of vertical screen-drag deltas collected during a hold once the gate in
    /// OnItemSection_GUI_Input lets them through.
    /// </summary>
    private float toolbarDragDown = 0.0f;
    /// <summary>
    /// Upward travel in pixels needed before a hold becomes an item drag; set per row in
    /// OnItem_Holding.
    /// </summary>
    private float thresholdY = 0.0f;

    /// <summary>
    /// Null when no hold is active, which makes the difference in _Process a nullable Vector2.
    /// </summary>
    private Vector2? startPosition = null;

    private Tween tween;

    private ItemRect holdedRect;
    private SlotItemDisplay activeSlot;

    private TextureRect dragPreviewIcon;
    private TextureRect arrowLeft, arrowRight;

    private ScrollPage scrollPage;
    private MarginContainer noItemPanel;
    private TabPageProperties tabPageProperties;

    public override void _Ready()
    {
        tabPageProperties = Owner as TabPageProperties;
        tween = Owner.GetNode<Tween>("Tween");
        noItemPanel = GetNode<MarginContainer>("NoItemPanel");
        arrowLeft = GetNode<TextureRect>("PageHint/ArrowLeft");
        arrowRight = GetNode<TextureRect>("PageHint/ArrowRight");
        scrollPage = GetNode<ScrollPage>("ScrollPage");
        scrollPage.ScrollEnded += OnScrollPage_ScrollEnded;

        dragPreviewIcon = Owner.GetNode<TextureRect>("DragPreview/Icon");
        // Toplevel detaches the preview from container layout so it can be placed in global
        // coordinates, and Z index 1 draws it above default-index siblings.
        dragPreviewIcon.SetAsToplevel(true);
        VisualServer.CanvasItemSetZIndex(dragPreviewIcon.GetCanvasItem(), 1);

        LoadItems();
    }

    public override void _Process(float delta)
    {
        // Use Holded rect as a flag for dragging action
        if (holdedRect is null) return;

        var mousePos = GetGlobalMousePosition();
        // Start minus current, so a positive y means the pointer moved up.
        var distance = startPosition - mousePos;

        // Only accept drag-down while ScrollPage is Scrollable
        if (scrollPage.Scrollable)
        {
            // ignore x-axis
            if (distance?.y > thresholdY && Mathf.Abs(distance?.x ?? 0) < 38)
            {
                // Horizontal drift under 38 px still counts as vertical. Clearing Scrollable
                // commits this hold to an item drag until release.
                scrollPage.Scrollable = false;
                scrollPage.EndScroll();
            }
        }

        if (scrollPage.Scrollable)
        {
            // While the page is still scrollable the gesture counts as paging, so no preview is
            // shown.
            dragPreviewIcon.Hide();
            return;
        }
        
        // Perform watching, wait for item attach
        if (activeSlot is null || mousePos.DistanceSquaredTo(activeSlot.IconGlobalPosition) >= SnapRadiusSquared)
        {
            // Outside the snap radius the preview follows the pointer. Inside it, the else branch
            // hides the preview because the slot shows the item instead.
            dragPreviewIcon.RectGlobalPosition = mousePos - new Vector2(25, 25);
            dragPreviewIcon.Show();
            // Clear last active slot
            if (activeSlot is not null)
            {
                // Cancel restores the old slot's real icon before another slot can take over.
                activeSlot.Cancel();
                activeSlot.Defocus();
                activeSlot = null;
            }

            if (TryGetNearestSlot(mousePos, out var nearest))
            {
                // A locked slot in range is skipped and leaves activeSlot null, so releasing there
                // places nothing.
                if (!nearest.Locked)
                {
                    nearest.Focus();
                    nearest.SetSlotItemPreview(holdedRect.Item);
                    activeSlot = nearest;
                }
            }
        }
        else
        {
            dragPreviewIcon.Hide();
        }
    }

    /// <summary>
    /// Fill all itmes existed in Inventory.Stock.
    /// </summary>
    public void LoadItems()
    {
        // Each page is a 5-column grid, and the 15-child check below limits it to three rows; the
        // negative separations overlap cells by 10 px.
        GridContainer GetNewPage()
        {
            var newPage = new GridContainer
            {
                Columns = 5,
                MouseFilter = MouseFilterEnum.Ignore,
                SizeFlagsHorizontal = (int)SizeFlags.ExpandFill,
                SizeFlagsVertical = (int)SizeFlags.ExpandFill,
            };
            newPage.AddConstantOverride("vseparation", -10);
            newPage.AddConstantOverride("hseparation", -10);
            return newPage;
        }

        var itemsCount = 0;
        var page = GetNewPage();
        // Need to add first empty page for a reason.
        // ScrollPage.ClearPage will delete first child of the Page
        scrollPage.ClearPage();
        scrollPage.AddPage(page);

        foreach (var (itemName, quantity) in Game.Inventory.Stock)
        {
            // Entries with zero or negative stock are neither shown nor counted, so a stock
            // holding only such entries shows the no-item panel.
            if (quantity <= 0) continue;
            
            itemsCount++;

            // A new page starts at the sixteenth item, so 32 items give pages of 15, 15 and 2.
            if (page.GetChildCount() >= 15)
            {
                page = GetNewPage();
                scrollPage.AddPage(page);
            }
            
            AddItemRect(page, ItemList.Get(itemName), quantity);
        }
        
        noItemPanel.Visible = itemsCount <= 0;
        scrollPage.UpdatePageCount();
        // Called directly to sync the page arrows with the rebuilt pages.
        OnScrollPage_ScrollEnded();
    }
    
    /// <summary>
    /// Returns the first slot in SlotItemDisplays order that lies inside the radius, not
    /// necessarily the closest one.
    /// </summary>
    private bool TryGetNearestSlot(in Vector2 mousePosition, out SlotItemDisplay slotDisplay)
    {
        foreach (var display in tabPageProperties.SlotItemDisplays)
        {
            if (mousePosition.DistanceSquaredTo(display.IconGlobalPosition) < SnapRadiusSquared)
            {
                slotDisplay = display;
                return true;
            }
        }

        slotDisplay = null;
        return false;
    }
    
    private void AddItemRect(Control target, Item item, int quantity)
    {
        var rect = ItemRectScene.Instance<ItemRect>();
        target.AddChild(rect);

        rect.SetItem(item, quantity, tabPageProperties.GetSelectedFurnitureMetaData());
        rect.Holding += OnItem_Holding;
        rect.Released += OnItem_Released;
    }

    private void OnScrollPage_ScrollEnded()
    {
        var currentPage = scrollPage.CurrentPage;
        var pageCount = scrollPage.PageCount;
        
        // With 3 pages, page 1 shows only the right arrow and page 3 shows only the left arrow.
        arrowLeft.Visible = currentPage > 1;
        arrowRight.Visible = currentPage < pageCount;
    }

    private void OnItem_Holding(ItemRect rect)
    {
        holdedRect = rect;

        dragPreviewIcon.Texture = rect.Item.Icon;

        startPosition = GetGlobalMousePosition();

        // The index counts within the rect's page grid. Index 7 gives row ceil(8/5) = 2, so
        // thresholdY is 5 and sensitivity is 29; lower rows need more travel and scroll less
        // readily.
        var row = Mathf.CeilToInt((holdedRect.GetIndex() + 1) / 5.0f);
        thresholdY = row * 2 + 1;
        scrollPage.ScrollSensitivity = row * -3 + 35;
    }

    private void OnItem_Released(ItemRect rect)
    {
        // A release from any rect other than the held one is ignored.
        if (holdedRect.Equals(rect))
        {
            // Disable drag-down toolbar states
            IconBoundBack();

            // Snap mecahnism.
            activeSlot?.Defocus();
            // Accept places the previewed item and fills it from inventory, so LoadItems below
            // rebuilds the list with the new quantities.
            activeSlot?.Accept();
            activeSlot = null;

            // Clear drag
            holdedRect = null;
            startPosition = null;

            scrollPage.Scrollable = true;
            scrollPage.EndScroll();

            LoadItems();
        }
    }

    private void OnItemSection_GUI_Input(InputEvent @event)
    {
        if (@event is InputEventScreenDrag drag && holdedRect is not null)
        {
            // During a hold, a drag returns here without reaching the toolbar unless it moves down
            // with distanceY at or below -50, or a positive toolbarDragDown has already built up.
            if ((drag.Relative.y <= 0 || distanceY > -50) && toolbarDragDown <= 0)
                return;

            toolbarDragDown += drag.Relative.y;
        }

        // Other input, and drags that pass the gate, go on to the toolbar so it can still be
        // dragged.
        Toolbar.Current.ApplyInput(@event);
        @event.Dispose();
    }

    private void IconBoundBack()
    {
        // + 20, 20 for aligning icon size
        var endPos = holdedRect.RectGlobalPosition + new Vector2(20, 20);
        // Moves the preview from where it is back to the held rect in 0.15 s, and hides it at 0.14
        // s, just before it lands.
        tween.InterpolateProperty(dragPreviewIcon, "rect_global_position",
            null, endPos, 0.15f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
        tween.InterpolateCallback(dragPreviewIcon, 0.14f, "hide");
        tween.Start();
    }
}
