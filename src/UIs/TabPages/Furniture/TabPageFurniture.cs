/*
 * Furniture tab of the toolbar; it shows the header with inventory cards or the full shop list,
 * depending on the toolbar state. A held inventory card becomes a drag. While the pointer is above
 * the card, a temporary furniture object follows the ground point under it, and releasing over
 * valid ground spends one unit. Closing the shop works in two steps: the first press asks the
 * level to close and starts a countdown, and once the countdown runs out the button offers a
 * forced close.
 */
using Godot;

public sealed class TabPageFurniture : VBoxContainer, ITabPage
{
    private static readonly int CloseShopTimeout = 30;

    private bool tempObjectCreated;
    private bool placedOnGround;
    private TextureRect dragPreview;
    private FurnitureDisplay holdedFurniture;
    private FurnitureContainer furnitureContainer;
    private Tween tween;
    private ToolboxButton inventoryBtn;
    private ToolboxButton removeBtn;
    private ToolboxButton closeShopBtn;
    private Label msgLabel;
    private Label closeBtnLabel;
    private HBoxContainer header;
    private FurnitureShop furnitureShop;
    private Timer timerCloseShop;

    public Toolbar.Tabs Tab => Toolbar.Tabs.Furniture;

    public float HalfSizeY => 290f;

    public float FullSizeY => 870f;

    public bool FullStateLocked => false;

    /// <summary>
    /// Set in the constructor, so it refers to the most recently constructed page; FurnitureDisplay
    /// reads PlacingObject through it.
    /// </summary>
    public static TabPageFurniture Current { get; private set; }
    public bool PlacingObject { get; private set; }

    /// <summary>
    /// Timer ticks left before the close button offers a forced close; it is reset to 30 on each
    /// status change and on each close request.
    /// </summary>
    private int closeCounter = CloseShopTimeout;

    public TabPageFurniture()
    {
        Current = this;
    }

    public override void _Ready()
    {
        tween = GetNode<Tween>("Tween");
        header = GetNode<HBoxContainer>("Header");
        msgLabel = GetNode<Label>("Header/ScrollContainer/FurnitureContainer/CloseShopPanel/Panel/Control/MsgLabel");
        inventoryBtn = GetNode<ToolboxButton>("Header/ButtonsContainer/InventoryButton");
        removeBtn = GetNode<ToolboxButton>("Header/ButtonsContainer/RemoveAllButton");
        furnitureContainer = GetNode<FurnitureContainer>("Header/ScrollContainer/FurnitureContainer");
        furnitureShop = GetNode<FurnitureShop>("FurnitureShop");
        timerCloseShop = GetNode<Timer>("TimerCloseShop");
        closeShopBtn = furnitureContainer.GetNode<ToolboxButton>("CloseShopPanel/Panel/Control/CloseShopButton");
        closeBtnLabel = closeShopBtn.GetNode<Label>("Label");

        dragPreview = GetNode<TextureRect>("IconPreview/Drag");
        dragPreview.SetAsToplevel(true);
        VisualServer.CanvasItemSetZIndex(dragPreview.GetCanvasItem(), 1);
        LevelManager.Current.StateChanged += OnStateChanged;

        Toolbar.Current.StateChanged += OnToolbar_StateChanged;

        if (LevelManager.Current.State == LevelManager.Status.Open)
        {
            removeBtn.Disabled = true;
        }
    }

    private void OnToolbar_StateChanged(Toolbar.States state)
    {
        // Half and minimized states show the inventory header; any other state shows the shop.
        if (state == Toolbar.States.Half || state == Toolbar.States.Minimize)
        {
            header.Show();
            furnitureShop.Hide();
        }
        else
        {
            header.Hide();
            furnitureShop.Show();
        }
    }

    private void OnStateChanged(LevelManager.Status state)
    {
        switch (state)
        {
            case LevelManager.Status.Open:
                furnitureContainer.Closed();
                closeBtnLabel.Text = "CLOSE_SHOP";
                closeShopBtn.Disabled = false;
                msgLabel.Text = "CLOSE_SHOP_MSG";
                removeBtn.Disabled = true;
                closeCounter = CloseShopTimeout;
                timerCloseShop.Stop();
                break;
            case LevelManager.Status.Closed:
                furnitureContainer.ReloadFurnitures();
                removeBtn.Disabled = false;
                closeCounter = CloseShopTimeout;
                timerCloseShop.Stop();
                break;
        }
    }


    public override void _Process(float delta)
    {
        if (holdedFurniture != null)
        {
            // This is positive when the pointer is above the card's top edge. Dragging up out of
            // the strip starts placement, and moving back down cancels it.
            if (holdedFurniture.RectGlobalPosition.y - GetGlobalMousePosition().y > 0)
            {
                PlacingObject = true;
                dragPreview.Show();
                // The 25-pixel offset is the same one IconBoundBack adds back when returning the
                // preview to the card.
                dragPreview.RectGlobalPosition = GetGlobalMousePosition() - new Vector2(25, 25);
                PlaceObject();
            }
            else
            {
                PlacingObject = false;
                dragPreview.Hide();
                // The temporary object is only hidden here, not removed, so moving up again reuses
                // it.
                if (tempObjectCreated) LevelManager.Current.HideTempFurniture();
                placedOnGround = false;
            }
        }
    }

    private void PlaceObject()
    {
        var lm = LevelManager.Current;
        if (!tempObjectCreated)
        {
            tempObjectCreated = true;
            var scene = holdedFurniture.MetaData.LoadScene();
            lm.CreateTempFurniture(scene, holdedFurniture.Level);
        }

        // Placement counts only when the touch hits the ground and the level accepts that
        // position; the 3D object then replaces the 2D preview.
        if (LevelManager.World3dController.GetTouchPosOnGround(out var pos) &&
            lm.TempFurnitureInRange(pos))
        {
            placedOnGround = true;
            dragPreview.Hide();
            lm.SetTempFurniturePosition(pos);
        }
        else
        {
            placedOnGround = false;
            dragPreview.Show();
            lm.HideTempFurniture();
        }
    }

    public void OnFurniture_Holding(FurnitureDisplay display)
    {
        holdedFurniture = display;
        dragPreview.Texture = display.MetaData.Icon;
    }

    public void OnFurniture_Released(FurnitureDisplay display)
    {
        // Releases from any card other than the held one are ignored.
        if (holdedFurniture.Equals(display))
        {
            // A successful placement spends one unit from the card; otherwise the temporary object
            // is removed. In both cases the preview flies back and the drag state resets.
            if (placedOnGround)
            {
                display.Remove();
                placedOnGround = false;
            }
            else if (tempObjectCreated)
            {
                LevelManager.Current.RemoveTempFurniture();
            }

            IconBoundBack();

            holdedFurniture = null;
            tempObjectCreated = false;
            PlacingObject = false;
        }
    }

    private void OnRemoveAllButton_Pressed()
    {
        InGameUI.Dialog.ShowDialog("REMOVE_ALL_MSG",
            LevelManager.Layout.RemoveAll, Dialog.Button.YesNo);
    }

    private void OnInventoryButton_Pressed()
    {
        InGameUI.FurnitureManageDialog.ShowDialog();
    }

    private void OnCloseShopButton_Pressed()
    {
        // On the first press the counter is positive, so the shop is asked to close and the
        // countdown starts. If 30 ticks pass without the shop closing, the counter reaches 0 and
        // the next press forces the close.
        if (closeCounter > 0)
        {
            LevelManager.Current.CloseShop();

            closeBtnLabel.Text = "CLOSING";
            closeShopBtn.Disabled = true;
            msgLabel.Text = "WAITING_CUSTOMER";
            closeCounter = CloseShopTimeout;
            timerCloseShop.Start();
        }
        else
        {
            closeShopBtn.Disabled = true;
            LevelManager.Current.ForcedCloseShop();
        }
    }

    private void OnShopButton_Pressed()
    {
        header.Hide();
        furnitureShop.Show();
        Toolbar.Current.ShowFull();
    }

    private void OnTimerCloseShop_Timeout()
    {
        // Each tick lowers the counter. With the default of 30, the timer stops on the 30th tick
        // and the button is re-enabled as a forced close.
        closeCounter--;
        closeBtnLabel.Text = "CLOSING";
        if (closeCounter <= 0)
        {
            timerCloseShop.Stop();
            closeBtnLabel.Text = "CLOSE_NOW";
            closeShopBtn.Disabled = false;
        }
    }

    private void OnFurnitureShop_GUI_Input(InputEvent @event)
    {
        // Gestures are passed to the toolbar only while the shop list is scrolled to its top.
        if (furnitureShop.ScrollVertical <= 0)
        {
            Toolbar.Current.ApplyInput(@event);
        }
    }

    private void IconBoundBack()
    {
        // Targets the held card's position plus the 25-pixel offset and hides the preview when the
        // 0.15 s move ends. It reads holdedFurniture, so it must run before that field is cleared.
        var endPos = holdedFurniture.RectGlobalPosition + new Vector2(25, 25);
        tween.InterpolateProperty(dragPreview, "rect_global_position",
            null, endPos, 0.15f,
            Tween.TransitionType.Cubic, Tween.EaseType.Out);
        tween.InterpolateCallback(dragPreview, 0.15f, "hide");
        tween.Start();
    }
}
