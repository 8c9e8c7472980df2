using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Xunit;

// Furniture: buy, place, rotate, save/load, upgrade, remove, sell; the shop's walls and floors.
public class FurnitureTests : IDisposable
{
    /// <summary>
    /// Exceptions raised inside engine callbacks arrive through GD.UnhandledException rather than
    /// in the test itself, so every test ends by asserting that this list is empty.
    /// </summary>
    private readonly List<Exception> errors = new List<Exception>();

    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so the handler on the
    /// static event is attached to exactly one test at a time.
    /// </summary>
    public FurnitureTests() => GD.UnhandledException += OnUnhandled;

    public void Dispose() => GD.UnhandledException -= OnUnhandled;

    private void OnUnhandled(object sender, UnhandledExceptionArgs e) => errors.Add(e.Exception);

    [Fact]
    public void BuyPlaceRotateThenLayoutSavesAndLoads()
    {
        // Cash is set before the save, so the restarted game loads it from the files.
        var host = Host.Shop(h => Game.PlayerInfo.Cash = 2000);
        var page = TabPageFurniture.Current;
        page.Call("OnShopButton_Pressed"); // a button the script does not fetch: its handler by name
        var rects = page.GetNode("FurnitureShop/VBox/Unlocked").GetChildren().Cast<ItemRectFurniture>().ToList();

        // Plant unlocks at level 2: the dialog's button is disabled, nothing is bought.
        Press(rects.First(r => r.FurnitureType == "Plant").GetNode("VBox/BuyButton"));
        // Press skips a disabled button, so the purchase never runs and cash stays at 2000.
        Press(Content(InGameUI.FurniturePurchaseDialog, "VBox/PurchaseButton"));
        Assert.Equal(2000, Game.PlayerInfo.Cash);

        Press(rects.First(r => r.FurnitureType == "Shelf").GetNode("VBox/BuyButton"));
        Press(Content(InGameUI.FurniturePurchaseDialog, "VBox/PurchaseButton"));
        Assert.Equal(2000 - Shelf.MetaData.BasePrice, Game.PlayerInfo.Cash);
        // The inventory counts furniture by type, then by level; a bought shelf is level 1.
        Assert.Equal(1, Game.Inventory.Furniture["Shelf"][1]);
        Assert.False(Game.Inventory.Furniture.ContainsKey("Plant"));

        // Dragged from the inventory list off the shop's floor, the shelf is not placed; then onto the floor.
        host.Frames(1);
        var display = page.GetNode("Header/ScrollContainer/FurnitureContainer").GetChildren().OfType<FurnitureDisplay>().Single();
        // This point lies off the shop's floor, so nothing is placed and the shelf stays in the
        // inventory.
        Drag(host, display, new Vector3(2f, 0, 0));
        Assert.Empty(LevelManager.Layout.GetFurnitures());
        Assert.Equal(1, Game.Inventory.Furniture["Shelf"][1]);
        Drag(host, display, new Vector3(1.1f, 0, -0.4f), backTo: new Vector2(300, 1200)); // onto the floor, then back over the list
        Assert.Empty(LevelManager.Layout.GetFurnitures());
        Assert.Equal(1, Game.Inventory.Furniture["Shelf"][1]);
        var noItem = page.GetNode<Control>("Header/ScrollContainer/FurnitureContainer/NoItemPanel");
        // The hint stays hidden while the shelf's display is still in the list.
        Assert.False(noItem.Visible);
        Drag(host, display, new Vector3(1.1f, 0, -0.4f));
        var shelf = (Shelf)LevelManager.Layout.GetFurnitures().Single();
        // The expected position is the drop point rounded to half-unit steps: 1.1 becomes 1 and
        // -0.4 becomes -0.5.
        Assert.Equal(new Vector3(1f, 0, -0.5f), shelf.Translation);
        // Placing the last shelf removes the "Shelf" key entirely, rather than leaving a zero
        // count.
        Assert.False(Game.Inventory.Furniture.ContainsKey("Shelf"));
        host.Frames(15); // the emptied display fades out and leaves the list, which shows its hint
        Assert.True(noItem.Visible);

        // Touched and dragged along the floor, it moves and is selected.
        Tap(shelf, new Vector3(-0.1f, 0, 0.6f));
        // The same half-unit rounding applies: -0.1 becomes 0 and 0.6 becomes 0.5.
        Assert.Equal(new Vector3(0f, 0, 0.5f), shelf.Translation);
        Assert.Equal(Toolbar.Tabs.Properties, InGameUI.Toolbar.CurrentTab);
        FloatButtons().Call("OnRotateRightButton_Pressed");
        host.Frames(15);
        // One right turn gives a quarter turn once the 15 frames have passed, compared to 3
        // decimal places.
        Assert.Equal(Mathf.Pi / 2, shelf.Rotation.y, 3);

        // Stocking the shelf is the shop-running path (ItemSection): put the items in its slot here.
        shelf.ItemSlots[0].Item = ItemList.Get("Bread");
        shelf.ItemSlots[0].Quantity = 5;

        // The system pauses the app: the layout is saved; then the game starts again.
        host.Game._Notification(MainLoop.NotificationApplicationPaused);
        // After the restart, the static Game, LevelManager and InGameUI members refer to the new
        // game.
        host = host.Restart();
        var loaded = LevelManager.Layout.GetFurnitures().Single();
        Assert.IsType<Shelf>(loaded);
        Assert.Equal(new Vector3(0f, 0, 0.5f), loaded.GlobalTranslation);
        Assert.Equal(Mathf.Pi / 2, loaded.Rotation.y, 3);
        Assert.Equal("Bread", loaded.ItemSlots[0].Item.Name);
        Assert.Equal(5, loaded.ItemSlots[0].Quantity);
        // This is the cash saved at the pause. Together with the check after the purchase, it ties
        // the shelf's base price to 1800.
        Assert.Equal(200, Game.PlayerInfo.Cash);
        Assert.Empty(errors);
    }

    [Fact]
    public void UpgradeCostsItsSlotLevelAndIsRefusedWithoutCashOrAtMaxLevel()
    {
        var host = Host.Shop(h =>
        {
            Game.PlayerInfo.Cash = 300;
            // A level-1 shelf at the origin with three empty slots, written into the save that the
            // restart loads.
            Game.UserLayout.Add(Info(1, Vector3.Zero));
        });
        var shelf = LevelManager.Layout.GetFurnitures().Single();
        // Selecting the shelf makes the Properties page act on it.
        Tap(shelf);
        // The dialog's button is fetched once and checked again after each opening.
        var upgradeButton = (BaseButton)Content(InGameUI.UpgradeDialog, "VBox/UpgradeButton");

        Press(TabPageProperties.Current.GetNode("TopBar/Margin/HBox/UpgradeButton"));
        Press(upgradeButton);
        Assert.Equal(2, shelf.Level);
        // The upgrade from level 1 to level 2 costs 300, all of the cash.
        Assert.Equal(0, Game.PlayerInfo.Cash);
        // A slot holds 20 at level 1, and the upgrade to level 2 adds 3.
        Assert.Equal(23, shelf.ItemSlots[0].MaxSize);

        // Level 2 costs 500: with no cash the button is disabled.
        Press(TabPageProperties.Current.GetNode("TopBar/Margin/HBox/UpgradeButton"));
        Assert.True(upgradeButton.Disabled);
        Press(upgradeButton);
        Assert.Equal(2, shelf.Level);

        Game.PlayerInfo.Cash = 3000;
        // Four tries give three upgrades (2→3 for 500, 3→4 for 800, 4→5 for 1200); the fourth is
        // refused at the maximum level.
        for (int i = 0; i < 4; i++)
        {
            Press(TabPageProperties.Current.GetNode("TopBar/Margin/HBox/UpgradeButton"));
            Press(upgradeButton);
        }
        Assert.Equal(5, shelf.Level);
        Assert.True(shelf.IsMaxLevel);
        Assert.Equal(3000 - 500 - 800 - 1200, Game.PlayerInfo.Cash);
        // Each level adds one more than the last: 20 + 3 + 4 + 5 + 6 = 38 at level 5, the same for
        // every slot.
        Assert.Equal(20 + 3 + 4 + 5 + 6, shelf.ItemSlots[2].MaxSize);
        Press(TabPageProperties.Current.GetNode("TopBar/Margin/HBox/UpgradeButton"));
        Assert.True(upgradeButton.Disabled);
        Press(upgradeButton);
        Assert.Equal(5, shelf.Level);
        Assert.Empty(errors);
    }

    [Fact]
    public void RemovedFurnitureGoesBackToTheInventoryAndIsSold()
    {
        var host = Host.Shop(h =>
        {
            // shelves[0] is this level-2 shelf holding 5 bread: the layout keeps the order in
            // which furniture was added.
            Game.UserLayout.Add(Info(2, new Vector3(0.5f, 0, 0.5f), ("Bread", 5)));
            Game.UserLayout.Add(Info(1, new Vector3(-0.5f, 0, 0.5f)));
        });
        // Taken after loading, so the shelf's 5 bread can be counted when they return.
        int bread = Game.Inventory.GetItemQuantity("Bread");
        var shelves = LevelManager.Layout.GetFurnitures().ToList();

        // The float buttons go down while the shop is open, and their Remove does nothing; they are back once it is closed.
        Tap(shelves[0]);
        host.Frames(15);
        Assert.True(FloatButtons().Visible);
        Press(InGameUI.Current.GetNode("StatusBar/OpenShopPanel/VBox/OpenShopButton"));
        host.Frames(1);
        // Opening the shop first asks for confirmation in the shared dialog.
        Press(Content(InGameUI.Dialog, "VBox/Buttons/AcceptButton"));
        host.Frames(15);
        Assert.Equal(LevelManager.Status.Open, LevelManager.Current.State);
        Assert.False(FloatButtons().Visible);
        // With the shop open, Remove leaves both shelves in place.
        FloatButtons().Call("OnRemoveButton_Pressed");
        Assert.Equal(2, LevelManager.Layout.GetFurnitures().Count());
        Press(TabPageFurniture.Current.GetNode("Header/ScrollContainer/FurnitureContainer/CloseShopPanel/Panel/Control/CloseShopButton"));
        host.Frames(15);
        Assert.Equal(LevelManager.Status.Closed, LevelManager.Current.State);
        Assert.True(FloatButtons().Visible);

        FloatButtons().Call("OnRemoveButton_Pressed");
        host.Frames(15);
        Assert.Equal(new[] { shelves[1] }, LevelManager.Layout.GetFurnitures());
        // A removed shelf returns to the inventory at its own level, and its stock returns to the
        // item count.
        Assert.Equal(1, Game.Inventory.Furniture["Shelf"][2]);
        Assert.Equal(bread + 5, Game.Inventory.GetItemQuantity("Bread"));

        var page = TabPageFurniture.Current;
        Press(page.GetNode("Header/ButtonsContainer/RemoveAllButton"));
        host.Frames(1);
        // Remove All also waits for confirmation before it takes the rest.
        Press(Content(InGameUI.Dialog, "VBox/Buttons/AcceptButton"));
        host.Frames(1);
        Assert.Empty(LevelManager.Layout.GetFurnitures());
        Assert.Equal(1, Game.Inventory.Furniture["Shelf"][1]);

        int cash = Game.PlayerInfo.Cash;
        Press(page.GetNode("Header/ButtonsContainer/InventoryButton"));
        var grid = Content(InGameUI.FurnitureManageDialog, "VBox/ItemContainer/Scroll/Margin/Furnitures");
        // The inventory grid has one entry per level; the level-2 entry is found by its label
        // text.
        var rect = grid.GetChildren().Cast<Node>().Single(r => r.GetNode<Label>("Background/VBox/VBox/Level").Text == "Level.2");
        Press(rect.GetNode("Background/VBox/SellButton"));
        host.Frames(1);
        Press(Content(InGameUI.Dialog, "VBox/Buttons/AcceptButton"));
        // A level-2 sale pays 30% of the base price, truncated to int, plus 200.
        Assert.Equal(cash + (int)(Shelf.MetaData.BasePrice * 0.3f) + 200, Game.PlayerInfo.Cash);
        // Selling the only level-2 shelf removes that level's key.
        Assert.False(Game.Inventory.Furniture["Shelf"].ContainsKey(2));
        Assert.Single(grid.GetChildren());
        Assert.Empty(errors);
    }

    [Fact]
    public void WallAndFloorAreUnlockedWithTicketsAndSelected()
    {
        // Each unlock below costs 150 tickets: 400 → 250 → 100.
        var host = Host.Shop(h => Game.PlayerInfo.GoldenTicket = 400);
        var misc = InGameUI.Toolbar.GetNode("BackPanel/FrontPanel/ToolbarPages/TabPageMisc");
        var scene = LevelManager.Current.Scene;
        var dialog = InGameUI.PurchaseConfirmDialog;
        var bricks = misc.GetNode("WallList/Item1");

        // Pressing a locked item's select button opens the purchase dialog.
        Press(bricks.GetNode("Body/ContentMargin/Content/Margin/SelectButton"));
        // Holding the dialog's icon previews the texture; releasing it puts the selected one back.
        var icon = Content(dialog, "VBox/Frame/Icon");
        icon.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = true });
        Assert.Same(MiniShop.WallTextures[1], ((MeshInstance)scene.WallA).MaterialOverride);
        icon.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = false });
        Assert.Same(MiniShop.WallTextures[0], ((MeshInstance)scene.WallA).MaterialOverride);
        Press(Content(dialog, "VBox/BuyButton"));
        Assert.Equal(250, Game.PlayerInfo.GoldenTicket);
        // Wall 0 is unlocked from the start. Buying does not select: the selection stays at 0.
        Assert.Equal(new[] { 0, 1 }, Game.Data.UnlockedWalls);
        Assert.Equal(0, Game.Data.SelectedWall);

        // A press on an unlocked item selects it, and the texture goes on every wall, not only
        // WallA.
        Press(bricks.GetNode("Body/ContentMargin/Content/Margin/SelectButton"));
        Assert.Equal(1, Game.Data.SelectedWall);
        Assert.Same(MiniShop.WallTextures[1], ((MeshInstance)scene.WallD).MaterialOverride);

        var carpet = misc.GetNode("FloorList/Item3");
        Press(carpet.GetNode("Body/ContentMargin/Content/Margin/SelectButton"));
        Press(Content(dialog, "VBox/BuyButton"));
        Press(carpet.GetNode("Body/ContentMargin/Content/Margin/SelectButton"));
        Assert.Equal(new[] { 0, 3 }, Game.Data.UnlockedFloors);
        Assert.Equal(3, Game.Data.SelectedFloor);
        Assert.Equal(100, Game.PlayerInfo.GoldenTicket);

        // 100 tickets do not unlock another: the buy button is disabled.
        Press(misc.GetNode("WallList/Item2/Body/ContentMargin/Content/Margin/SelectButton"));
        Press(Content(dialog, "VBox/BuyButton"));
        Assert.Equal(new[] { 0, 1 }, Game.Data.UnlockedWalls);
        Assert.Equal(100, Game.PlayerInfo.GoldenTicket);

        // The selections survive the save and load; WallB and the floor are checked after the
        // restart.
        host.Game._Notification(MainLoop.NotificationApplicationPaused);
        host = host.Restart();
        Assert.Same(MiniShop.WallTextures[1], ((MeshInstance)LevelManager.Current.Scene.WallB).MaterialOverride);
        Assert.Same(MiniShop.FloorTextures[3], ((Node)LevelManager.Current.Scene).GetNode<MeshInstance>("Floor").MaterialOverride);
        Assert.Empty(errors);
    }

    // The engine emits "pressed" only for an enabled button.
    private static void Press(Node button)
    {
        // Any other node gets the signal as it is.
        if (button is not BaseButton { Disabled: true }) button.EmitSignal("pressed");
    }

    private static Node Content(BaseDialog dialog, string path) => dialog.GetNode("DialogContainer/ContentContainer/" + path);

    // Its buttons are not fetched by the script: their handlers are called by name.
    private static FloatButtons FloatButtons() => InGameUI.Toolbar.GetNode<FloatButtons>("BackPanel/FloatButtons");

    // A touch on the furniture in the 3D view, dragged to a point on the floor if given: the pickers' rays
    // hit its mesh and the floor (physics is not simulated).
    private static void Tap(Furniture furniture, Vector3? dragTo = null)
    {
        var world = LevelManager.World3dController;
        // Nothing is simulated, so the rays' results are set by hand: the object picker reports
        // the furniture's mesh.
        world.GetNode<RayCast>("ObjectPicker").Collider = furniture.GetNode("MeshInstance");
        var ground = world.GetNode<RayCast>("GroundPicker");
        ground.Collider = LevelManager.Layout;
        // The touch starts at the furniture's own position, so a tap without a drag leaves it
        // where it is.
        ground.CollisionPoint = furniture.Translation;
        var inputArea = InGameUI.Current.GetNode("InputArea3D");
        inputArea.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = true });
        if (dragTo != null)
        {
            // The drag's destination is read from the ground picker's point set here.
            ground.CollisionPoint = dragTo.Value;
            inputArea.EmitSignal("gui_input", new InputEventScreenDrag { Index = 0, Relative = new Vector2(0, 40) });
        }
        inputArea.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = false });
    }

    // Drags the display up from the list at the bottom of the screen into the shop, where the ground picker's ray
    // hits the floor at the given point; then, if given, to another screen point before the release.
    private static void Drag(Host host, FurnitureDisplay display, Vector3 ground, Vector2? backTo = null)
    {
        var picker = LevelManager.World3dController.GetNode<RayCast>("GroundPicker");
        picker.Collider = LevelManager.Layout;
        picker.CollisionPoint = ground;
        // The display starts low in the list while the pointer is high in the shop, so the touch
        // reads as a drag out of the list.
        display.RectPosition = new Vector2(0, 1100);
        host.Tree.Root.MousePosition = new Vector2(300, 500);
        display.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = true });
        // Two frames pass between the press and the release, or the move that follows.
        host.Frames(2);
        if (backTo != null)
        {
            host.Tree.Root.MousePosition = backTo.Value;
            host.Frames(1);
        }
        display.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = false });
        host.Frames(1);
    }

    private static UserLayout.FurnitureInfo Info(int level, Vector3 at, params (string Name, int Quantity)[] items)
    {
        // There are always three slots: items past the third are dropped, and unused slots are "No
        // Item" with quantity 0.
        var slots = Enumerable.Range(0, 3).Select(i => i < items.Length
            ? new UserLayout.ItemInfo(items[i].Name, items[i].Quantity) : new UserLayout.ItemInfo("No Item", 0));
        return new UserLayout.FurnitureInfo("Shelf", level, 0f, at, slots.ToArray());
    }
}
