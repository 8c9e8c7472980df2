/*
 * Serves as the root of the in-game interface. On `_Ready` it looks up each dialog and bar child
 * once and exposes them through static properties. It wires status-bar buttons to the toolbar and
 * the menu dialog. It plays an intro animation and forwards touches on the 3D input area to the
 * world and camera controllers. It also moves the 3D view when the toolbar changes height, shows a
 * short flyout message and spawns reward and harvest effects into a shared container.
 */
using Godot;

public sealed class InGameUI : Control
{
    /// <summary>
    /// The static child references are set in `_Ready`, so they are null before then and point at
    /// the latest instance afterwards.
    /// </summary>
    public static InGameUI Current { get; private set; }
    public static StatusBar StatusBar { get; private set; }
    public static Toolbar Toolbar { get; private set; }
    public static TextureRect World3dView { get; private set; }
    public static Dialog Dialog { get; private set; }
    /// <summary>
    /// Holds 0 while the toolbar is full and `DeviceInputOffset` (85) while it is half height. It
    /// is updated only in `OnToolbar_StateChanged`.
    /// </summary>
    public static float InputOffset { get; private set; } = 0;
    public static readonly float DeviceInputOffset = 85;
    public static CartDialog CartDialog { get; private set; }
    public static MarketDialog MarketDialog { get; private set; }
    /// <summary>
    /// Unlike the others, this property has a public setter, so code elsewhere may replace the
    /// dialog found in `_Ready`.
    /// </summary>
    public static OrderDetailsDialog OrderDetailsDialog { set; get; }    
    public static UpgradeDialog UpgradeDialog { get; private set; }
    public static ItemPurchaseDialog ItemPurchaseDialog { get; private set; }
    public static PurchaseConfirmDialog PurchaseConfirmDialog { get; private set; }
    public static ReceivedScreen ReceivedScreen { get; private set; }
    public static SoldItemsDialog SoldItemsDialog { get; private set; }
    public static ItemBoughtDialog ItemBoughtDialog { get; private set; }
    public static FurnitureManageDialog FurnitureManageDialog { get; private set; }
    public static FurniturePurchaseDialog FurniturePurchaseDialog { get; private set; }
    public static PendingOrders PendingOrders { get; private set; }
    public static LicensesDialog LicensesDialog { get; private set; }
    public static CraftingDialog CraftingDialog { get; private set; }
    public static RatingRequestDialog RatingRequestDialog { get; private set; }

    Tween tween;
    Label flyoutLabel;
    MarginContainer flyout;
    GameMenuDialog gameMenuDialog;
    ReferenceRect inputArea;
    MarginContainer effectContainer;

    public InGameUI()
    {
        // `Current` is set in the constructor and not in `_Ready`. Godot readies children before
        // their parent, so this is the only way a child's `_Ready` can read `Current`. The static
        // dialog properties are still null at that point.
        Current = this;
    }

    public override void _Ready()
    {
        tween = GetNode<Tween>("Tween");
        flyout = GetNode<MarginContainer>("Flyout");
        flyoutLabel = GetNode<Label>("Flyout/Message");
        inputArea = GetNode<ReferenceRect>("InputArea3D");
        World3dView = GetNode<TextureRect>("World3dView");
        Dialog = GetNode<Dialog>("Dialog");
        CartDialog = GetNode<CartDialog>("CartDialog");
        MarketDialog = GetNode<MarketDialog>("MarketDialog");
        OrderDetailsDialog = GetNode<OrderDetailsDialog>("OrderDetailsDialog");
        UpgradeDialog = GetNode<UpgradeDialog>("UpgradeDialog");
        ItemPurchaseDialog = GetNode<ItemPurchaseDialog>("ItemPurchaseDialog");
        PurchaseConfirmDialog = GetNode<PurchaseConfirmDialog>("PurchaseConfirmDialog");
        ReceivedScreen = GetNode<ReceivedScreen>("ReceivedScreen");
        SoldItemsDialog = GetNode<SoldItemsDialog>("SoldItemsDialog");
        ItemBoughtDialog = GetNode<ItemBoughtDialog>("ItemBoughtDialog");
        FurnitureManageDialog = GetNode<FurnitureManageDialog>("FurnitureManageDialog");
        FurniturePurchaseDialog = GetNode<FurniturePurchaseDialog>("FurniturePurchaseDialog");
        PendingOrders = GetNode<PendingOrders>("StatusBar/PendingOrders");
        LicensesDialog = GetNode<LicensesDialog>("LicensesDialog");
        CraftingDialog = GetNode<CraftingDialog>("CraftingDialog");
        RatingRequestDialog = GetNode<RatingRequestDialog>("RatingRequestDialog");
        effectContainer = GetNode<MarginContainer>("EffectContainer");

        StatusBar = GetNode<StatusBar>("StatusBar");
        gameMenuDialog = GetNode<GameMenuDialog>("GameMenuDialog");
        Toolbar = GetNode<Toolbar>("Toolbar");

        Toolbar.StateChanged += OnToolbar_StateChanged;
        // Both plus buttons open the Cash tab; only the ticket button also expands the toolbar to
        // full height.
        StatusBar.MenuButtonPressed += gameMenuDialog.ShowDialog;
        StatusBar.CashPlusButtonPressed += () => 
        {
            Toolbar.ShowTab(Toolbar.Tabs.Cash);
        };
        StatusBar.TicketPlusButtonPressed += () =>
        {
            Toolbar.ShowTab(Toolbar.Tabs.Cash);
            Toolbar.ShowFull();
        };

        if(Game.Current.IsNewGame)
        {
            // The tutorial overlay is added as the last child, so it draws above every other part
            // of the interface.
            PackedScene sc = GD.Load<PackedScene>("res://Tutorial/TutorialOverlay/TutorialOverlay.tscn");
            AddChild(sc.Instance());
        }

        StartAnimation();
    }

    /// <summary>
    /// The status bar drops in from y = -50 to the safe-area offset, and the toolbar rises from the
    /// bottom edge. The 3D view fades in while shrinking from 1.1 to 1 around its centre after a
    /// 0.1 s delay. All three run together on one tween.
    /// </summary>
    void StartAnimation()
    {
        StatusBar.RectPosition = new Vector2(0, -50);
        tween.InterpolateProperty(
                StatusBar,
                "rect_position",
                null,
                GetSafeArea(),
                0.65f,
                Tween.TransitionType.Cubic,
                Tween.EaseType.Out
                );

        float height = GetViewportRect().Size.y;

        // The toolbar ends 85 pixels above the bottom edge; with a viewport height of 1280 it
        // slides from y = 1280 to 1195.
        Toolbar.RectPosition = new Vector2(0 ,height);
        tween.InterpolateProperty(
            Toolbar,
            "rect_position",
            null,
            new Vector2(0, height - 85),
            0.65f,
            Tween.TransitionType.Cubic,
            Tween.EaseType.Out
            );

        var viewportSize = GetViewportRect().Size;
        World3dView.RectPivotOffset = new Vector2(viewportSize.x / 2, viewportSize.y / 2);
        World3dView.RectScale = new Vector2(1.1f, 1.1f);
        World3dView.Modulate = Colors.Transparent;

        tween.InterpolateProperty(
            World3dView,
            "rect_scale",
            null,
            Vector2.One,
            0.55f, 
            Tween.TransitionType.Cubic,
            Tween.EaseType.Out,
            0.1f
            );

        tween.InterpolateProperty(
            World3dView,
            "modulate",
            null,
            Colors.White,
            0.55f, 
            Tween.TransitionType.Cubic,
            Tween.EaseType.Out,
            0.1f
            );

        tween.Start();
    }

    /// <summary>
    /// Off Android and iOS, and on devices whose safe-area top is at most 45, the bar sits at y =
    /// 25. Otherwise it sits 15 pixels above the safe-area top: a top of 88 gives y = 73. The x
    /// value is read after `StartAnimation` has set it to 0.
    /// </summary>
    Vector2 GetSafeArea()
    {
        if(OS.GetName() != "Android" && OS.GetName() != "iOS")
            return new Vector2(0, 25);

        var safeArea = OS.GetWindowSafeArea();
        float y = safeArea.Position.y;

        if(y <= 45)
            return new Vector2(0, 25);

        return new Vector2(StatusBar.RectPosition.x, y - 15);
    }

    void OnInputArea3D_GUI_Input(InputEvent @event)
    {
        LevelManager.World3dController.ApplyInput(@event);
        LevelManager.CameraController.ApplyInput(@event);
        // The event wrapper is disposed only after both controllers have used it.
        @event.Dispose();
    }

    void OnToolbar_StateChanged(Toolbar.States state)
    {
        switch(state)
        {
            case Toolbar.States.Full:
            {
                InputOffset = 0;
                TweenWorld3dView(Vector2.Zero);
                break;
            }
            case Toolbar.States.Half:
            {
                InputOffset = DeviceInputOffset;
                // In half mode the 3D view moves up by the same 85 pixels that `InputOffset`
                // records, so input and picture stay aligned.
                TweenWorld3dView(new Vector2(0, -DeviceInputOffset));
                break;
            }
        }
    }

    void TweenWorld3dView(Vector2 position)
    {
        tween.InterpolateProperty(
            World3dView,
            "rect_position",
            null,
            position,
            0.25f,
            Tween.TransitionType.Cubic,
            Tween.EaseType.Out
        );

        tween.Start();
    }

    public void ShowFlyout(string message)
    {
        flyoutLabel.Text = message;
        TweenFlyout();
    }

    /// <summary>
    /// The flyout fades in over 0.25 s and starts fading out at 0.6 s, so it is gone by 0.95 s.
    /// Meanwhile it rises 30 pixels: with a height of 1280, from 1195 to 1165.
    /// </summary>
    void TweenFlyout()
    {
        tween.InterpolateProperty(
            flyout,
            "modulate:a",
            0f,
            1f,
            0.25f,
            Tween.TransitionType.Cubic,
            Tween.EaseType.Out
        );

        tween.InterpolateProperty(
            flyout,
            "modulate:a",
            1f,
            0f,
            0.35f,
            Tween.TransitionType.Cubic,
            Tween.EaseType.Out,
            0.6f
        );

        tween.InterpolateProperty(
            flyout,
            "rect_position:y",
            RectSize.y - 85,
            RectSize.y - 115,
            0.35f,
            Tween.TransitionType.Cubic,
            Tween.EaseType.Out
        );
        
        // `StopAll` acts on the whole shared tween, which also carries the intro and 3D-view moves
        // queued on it.
        tween.StopAll();
        tween.Start();
    }

    public Rect2 GetInputAreaRect()
    {
        return inputArea.GetGlobalRect();
    }

    /// <summary>
    /// The effect is added to the container before `ShowEffect`. This runs its `_Ready`, which
    /// looks up the tween that `ShowEffect` uses.
    /// </summary>
    public void ShowRewardEffect(GameTasks.RewardType type, int amount, in Vector2 startPos)
    {
        var eff = RewardEffect.New();
        effectContainer.AddChild(eff);
        eff.ShowEffect(type, amount, startPos);
    }

    public void ShowHarvestEffect(int amount, Texture icon, in Vector2 startPos, bool isIngredient, Vector2 offset)
    {
        var eff = HarvestEffect.New();
        effectContainer.AddChild(eff);
        eff.ShowEffect(amount, icon, startPos, isIngredient, offset);
    }
}
