using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Xunit;

// Running the shop: stocking shelves, opening, customers, offline sales.
public class ShopTests
{
    private static readonly Vector3 ShelfPosition = new Vector3(-1f, 0f, -1f);

    [Fact]
    public void StockingFillsFromTheInventoryAndClearPutsItBack()
    {
        var host = Host.Shop(h =>
        {
            // An empty three-slot shelf, so the drag below starts from no item.
            Game.UserLayout.Add(InLayout("Shelf", ShelfPosition, "No Item", "No Item", "No Item"));
            Game.UserLayout.Add(InLayout("IceCreamMachine", new Vector3(1f, 0f, -1f), "Cone", "Fresh Milk", "Vanilla Ice-Cream", "Chocolate Ice-Cream"));
            Game.UserLayout.Add(InLayout("BeverageMachine", new Vector3(1f, 0f, 1f), "Cup", "Hot Cocoa", "Hot Coffee", "Hot Tea"));
            Game.Inventory.AddItemQuantity("Peanut Butter", 4);
            Game.PlayerInfo.Cash = 1000;
        });
        var (shelf, machine) = (Placed<Shelf>(), Placed<IceCreamMachine>());
        var tab = TabPageProperties.Current;
        var slot = tab.SlotItemDisplays[0];

        // Removed while its Fill button shows, a machine leaves no Fill to press.
        var fill = tab.GetNode<ToolboxButton>("TopBar/Margin/HBox/FillButton");
        // Tapping selects the machine. Its float buttons appear only after some frames, and Fill
        // is enabled while they show.
        Tap(Placed<BeverageMachine>());
        host.Frames(15); // the float buttons come up
        Assert.False(fill.Disabled);
        // Removing the selected machine must disable Fill, or Fill would act on furniture that is
        // gone.
        InGameUI.Toolbar.GetNode("BackPanel/FloatButtons").Call("OnRemoveButton_Pressed");
        Assert.True(fill.Disabled);

        // Edit, then drag the item from the list up onto the shelf's first slot.
        Tap(shelf);
        tab.GetNode("TopBar/Margin/HBox/EditButton").EmitSignal("pressed");
        var rect = FindAll<ItemRect>(tab).Single(r => r.Item.Name == "Peanut Butter");
        // The press begins 300 px below the slot icon, and the drop point is read where the
        // pointer is at release.
        host.Tree.Root.MousePosition = slot.IconGlobalPosition + new Vector2(0f, 300f);
        rect.GetNode("Body").EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = true });
        host.Tree.Root.MousePosition = slot.IconGlobalPosition;
        // One frame between press and release lets the drag follow the moved pointer.
        host.Frames(1);
        rect.GetNode("Body").EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = false });

        Assert.Equal("Peanut Butter", shelf.ItemSlots[0].Item.Name);
        Assert.Equal(4, shelf.ItemSlots[0].Quantity);
        // The whole stack of 4 moves from the inventory to the shelf, and PlacedItems starts
        // tracking the item.
        Assert.Equal(0, Game.Inventory.GetItemQuantity("Peanut Butter"));
        Assert.True(LevelManager.PlacedItems.HasItem("Peanut Butter"));

        // Done editing; Fill with an empty inventory, then after a delivery.
        tab.GetNode("TopBar/Margin/HBox/EditButton").EmitSignal("pressed");
        // With nothing in the inventory, Fill only shows the OUT_OF_STOCK flyout and the slot
        // keeps its 4.
        TapSlotThenPress(host, slot, "FillButton");
        Assert.Equal("OUT_OF_STOCK", Flyout());
        Assert.Equal(4, shelf.ItemSlots[0].Quantity);

        Game.Inventory.AddItemQuantity("Peanut Butter", 10);
        TapSlotThenPress(host, slot, "FillButton");
        // The 14 items are split between slot and inventory: Fill tops the slot to max and leaves
        // the rest. For example, a max of 10 leaves 4.
        int max = shelf.ItemSlots[0].MaxQuantity;
        Assert.Equal(max, shelf.ItemSlots[0].Quantity);
        Assert.Equal(14 - max, Game.Inventory.GetItemQuantity("Peanut Butter"));

        // Clear (while editing) puts the slot's items back.
        tab.GetNode("TopBar/Margin/HBox/EditButton").EmitSignal("pressed");
        // Clear returns the slot's whole quantity, so the inventory goes back to 14 and
        // PlacedItems drops the item.
        TapSlotThenPress(host, slot, "ClearButton");
        Assert.Equal(Item.NoItem, shelf.ItemSlots[0].Item);
        Assert.Equal(0, shelf.ItemSlots[0].Quantity);
        Assert.Equal(14, Game.Inventory.GetItemQuantity("Peanut Butter"));
        Assert.False(LevelManager.PlacedItems.HasItem("Peanut Butter"));

        // A machine's pinned items are refilled for half their base prices: 30 cones, 6 milk, 15 + 15 ice-creams.
        Tap(machine);
        tab.GetNode("TopBar/Margin/HBox/FillButton").EmitSignal("pressed");
        InGameUI.PurchaseConfirmDialog.GetNode("DialogContainer/ContentContainer/VBox/BuyButton").EmitSignal("pressed");
        // (30 + 18 + 30 + 30) / 2 = 54, using integer division, so the cash goes from 1000 to 946.
        Assert.Equal(1000 - (1 * 30 + 3 * 6 + 2 * 15 + 2 * 15) / 2, Game.PlayerInfo.Cash);
        Assert.True(machine.ItemSlots.IsFull);
    }

    [Fact]
    public void OpenServeAndClose()
    {
        // The shelf holds 6 Bread and 10 Cake, and the price checks below are computed from these
        // starting counts.
        var host = Host.Shop(h => Game.UserLayout.Add(InLayout("Shelf", ShelfPosition, "Bread", "Cake", "No Item", 6, 10)));
        var lm = LevelManager.Current;
        var shelf = Placed<Shelf>();
        int cash = Game.PlayerInfo.Cash;
        // ItemSold is a uint, so the picked count is cast before being added.
        uint sold = Game.Stats.ItemSold;

        OpenShop(host);
        Assert.Equal(LevelManager.Status.Open, lm.State);
        Assert.Equal(LevelManager.Status.Open, Game.Data.LevelStatus);

        // Customers come in on the spawn timer, walk to the shelf and pick from it.
        Assert.True(Run(host, () => Customers().Any(c => c.Cart.TotalItem > 0), 240f));
        var customer = Customers().First(c => c.Cart.TotalItem > 0);
        Assert.True(customer.GlobalTranslation.DistanceTo(ShelfPosition) < 0.2f);

        // Closing sends the shoppers to pay and waits for them.
        Assert.Equal(Customer.Status.Shopping, customer.State);
        CloseButton().EmitSignal("pressed");
        Assert.Equal(LevelManager.Status.Closing, lm.State);
        // Pressing Close turns a shopping customer to Billing at once, yet the shop stays Closing
        // until the shoppers have paid.
        Assert.Equal(Customer.Status.Billing, customer.State);
        host.Frames(2);
        Assert.Equal(LevelManager.Status.Closing, lm.State);
        Assert.True(Run(host, () => lm.State != LevelManager.Status.Closing, 60f));
        // A customer who has paid is freed, not just hidden.
        Assert.False(Godot.Object.IsInstanceValid(customer));
        Assert.Empty(Customers());
        Assert.Equal(LevelManager.Status.Closed, lm.State);

        // What was picked from the shelf was paid for at the counter (Bread at 4, Cake at 5).
        int picked = 16 - shelf.ItemSlots[0].Quantity - shelf.ItemSlots[1].Quantity;
        int price = 4 * (6 - shelf.ItemSlots[0].Quantity) + 5 * (10 - shelf.ItemSlots[1].Quantity);
        Assert.True(price > 0);
        Assert.Equal(cash + price, Game.PlayerInfo.Cash);
        Assert.Equal(sold + (uint)picked, Game.Stats.ItemSold);

        // The customers' choices come from rates that add up to one, such as ten tenths.
        var tenths = Enumerable.Range(0, 10).ToDictionary(i => "Choice" + i, i => 0.1f);
        // Each of the ten keys has a rate of 0.1, so any selection must be one of them.
        Assert.StartsWith("Choice", new RandomSelector(10, tenths).Select());
    }

    [Fact]
    public void ForcedClosingChargesEveryBasket()
    {
        var host = Host.Shop(h => Game.UserLayout.Add(InLayout("Shelf", ShelfPosition, "Bread", "Cake", "No Item", 6, 10)));
        var lm = LevelManager.Current;
        int cash = Game.PlayerInfo.Cash;

        OpenShop(host);
        Assert.True(Run(host, () => Customers().Any(c => c.Cart.TotalItem > 0), 240f));
        CloseButton().EmitSignal("pressed");
        // Their way to the counter is blocked (the stand-in walks them in _Process): they are still in the shop,
        // holding their places at the counter, when the countdown ends.
        foreach (var customer in Customers()) customer.SetProcess(false);
        // The Close button enables again when the countdown ends, and the shop is still Closing at
        // that point.
        Assert.True(Run(host, () => !CloseButton().Disabled, 40f));
        Assert.Equal(LevelManager.Status.Closing, lm.State);

        // The baskets are summed before the second press, because the forced close removes the
        // customers.
        int baskets = Customers().Sum(c => c.Cart.TotalPrice());
        Assert.True(baskets > 0);
        // A second press while Closing forces the close and charges every basket at once.
        CloseButton().EmitSignal("pressed");
        host.Frames(1);
        Assert.Equal(LevelManager.Status.Closed, lm.State);
        Assert.Equal(0, lm.CustomerCount);
        Assert.Empty(Customers());
        Assert.Equal(cash + baskets, Game.PlayerInfo.Cash);

        // They gave up their places: at the next opening, customers pay at the counter again.
        cash = Game.PlayerInfo.Cash;
        OpenShop(host);
        // A customer paying at this opening shows that the counter places were released.
        Assert.True(Run(host, () => Game.PlayerInfo.Cash > cash, 240f));
    }

    [Fact]
    public void NoCustomersComeWithoutFurniture()
    {
        var host = Host.Shop();
        OpenShop(host);
        // The condition never holds, so the full 60 seconds run and the result is ignored.
        Run(host, () => false, 60f);
        Assert.Equal(LevelManager.Status.Open, LevelManager.Current.State);
        Assert.Equal(0, LevelManager.Current.CustomerCount);
        Assert.Empty(Customers());
    }

    [Fact]
    public void OfflineSalesAfterAnHourAwayPay85Percent()
    {
        var host = Host.Shop(h =>
        {
            Game.UserLayout.Add(InLayout("Shelf", ShelfPosition, "Bread", "Cake", "No Item", 6, 10));
            // Saved as Open with an hour since quitting, so the start computes offline sales and
            // opens the sold-items dialog.
            Game.Data.LevelStatus = LevelManager.Status.Open;
            Game.Data.QuitTime = DateTime.UtcNow - TimeSpan.FromHours(1);
            Game.PlayerInfo.Cash = 1000;
        });
        var shelf = Placed<Shelf>();
        var dialog = InGameUI.SoldItemsDialog;

        // What left the shelf was sold at 85 % of its price (Bread at 4, Cake at 5).
        int bread = 6 - shelf.ItemSlots[0].Quantity, cake = 10 - shelf.ItemSlots[1].Quantity;
        // For example, 2 Bread and 3 Cake give 23 * 0.85 = 19.55, which rounds up to 20.
        int earned = Mathf.CeilToInt((4 * bread + 5 * cake) * 0.85f);
        Assert.True(bread + cake > 0);
        Assert.Equal(1000 + earned, Game.PlayerInfo.Cash);
        // The dialog has one rect per kind of item that sold.
        Assert.Equal((bread > 0 ? 1 : 0) + (cake > 0 ? 1 : 0), FindAll<ItemSoldRect>(dialog).Count());
        host.Frames(180);
        Assert.Equal("EARNINGS" + earned.ToString("N0"), dialog.GetNode<Label>("DialogContainer/ContentContainer/VBox/EarnDisplay/HBox/Total").Text);
        Assert.Equal(LevelManager.Status.Open, LevelManager.Current.State);

        // A customer stands at the shelf when the app goes to the background for 12 minutes: coming back, the
        // customers are gone with their places and their count, and Close closes the shop at once.
        Assert.True(Run(host, () => !shelf.IsAvailable(), 240f));
        host.Game._Notification(MainLoop.NotificationApplicationPaused);
        // QuitTime is set between pause and resume so that the resume sees 12 minutes away.
        Game.Data.QuitTime = DateTime.UtcNow - TimeSpan.FromMinutes(12);
        host.Game._Notification(MainLoop.NotificationApplicationResumed);
        host.Frames(1);
        Assert.Empty(Customers());
        Assert.True(shelf.IsAvailable());
        // With no customers left, Close goes straight to Closed, with no closing stage.
        CloseButton().EmitSignal("pressed");
        Assert.Equal(LevelManager.Status.Closed, LevelManager.Current.State);
    }

    // A furniture in the saved layout, its slots holding the items named (with the quantities given, else none).
    private static UserLayout.FurnitureInfo InLayout(string type, Vector3 at, params object[] items)
    {
        // Strings and ints are split by type. The names fill the slots in order, the ints give
        // their quantities in the same order, and missing quantities are 0. For example, ("Bread",
        // "Cake", "No Item", 6, 10) gives Bread 6, Cake 10 and No Item 0.
        var names = items.OfType<string>().ToArray();
        var quantities = items.OfType<int>().ToArray();
        var infos = names.Select((n, i) => new UserLayout.ItemInfo(n, i < quantities.Length ? quantities[i] : 0)).ToArray();
        return new UserLayout.FurnitureInfo(type, 1, 0f, at, infos);
    }

    /// <summary>
    /// This throws unless exactly one furniture of the type is placed.
    /// </summary>
    private static T Placed<T>() where T : Furniture => LevelManager.Layout.GetFurnitures().OfType<T>().Single();

    // A tap on the furniture: the stand-in's ray hits it, as the physics would.
    private static void Tap(Furniture furniture)
    {
        var picker = LevelManager.World3dController.GetNode<RayCast>("ObjectPicker");
        // The picker reports this collider only between the press and release below, and it is
        // cleared so that later taps hit nothing.
        picker.Collider = furniture.GetNode("TestArea");
        var input = InGameUI.Current.GetNode("InputArea3D");
        input.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = true });
        input.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = false });
        picker.Collider = null;
    }

    // A tap on a slot display shows its button (Fill, or Clear while editing), which is then pressed.
    private static void TapSlotThenPress(Host host, SlotItemDisplay slot, string button)
    {
        var node = slot.GetNode<Control>("ContentBox/" + button);
        // The button must be hidden before the tap, or the tap would prove nothing.
        Assert.False(node.Visible);
        slot.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = true });
        slot.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = false });
        host.Frames(1); // the tap's sound plays a frame later
        Assert.True(node.Visible);
        node.EmitSignal("pressed");
    }

    // The open-shop button and, once its dialog shows, the dialog's Yes.
    private static void OpenShop(Host host)
    {
        InGameUI.Current.GetNode("StatusBar/OpenShopPanel/VBox/OpenShopButton").EmitSignal("pressed");
        host.Frames(1);
        InGameUI.Dialog.GetNode("DialogContainer/ContentContainer/VBox/Buttons/AcceptButton").EmitSignal("pressed");
        host.Frames(2);
    }

    private static ToolboxButton CloseButton()
        => TabPageFurniture.Current.GetNode<ToolboxButton>("Header/ScrollContainer/FurnitureContainer/CloseShopPanel/Panel/Control/CloseShopButton");

    private static Customer[] Customers() => LevelManager.Current.GetNode("Customers").GetChildren().OfType<Customer>().ToArray();

    private static string Flyout() => InGameUI.Current.GetNode<Label>("Flyout/Message").Text;

    // Steps 20 frames a second of game time until the condition holds or the time is up.
    private static bool Run(Host host, Func<bool> condition, float seconds)
    {
        // The condition is checked before each 0.05 s step and once more at the end, so 240
        // seconds is at most 4800 frames.
        for (float t = 0f; t < seconds && !condition(); t += 0.05f)
            host.Frames(1, 0.05f);
        return condition();
    }

    private static IEnumerable<T> FindAll<T>(Node node) where T : class
    {
        // This searches depth first, the node itself included.
        if (node is T found) yield return found;
        foreach (Node child in node.GetChildren())
            foreach (var descendant in FindAll<T>(child))
                yield return descendant;
    }
}
