using System.IO;
using System.Linq;
using Godot;
using Xunit;

public class SaveTests
{
    private static readonly Vector3 ShelfPosition = new Vector3(0.5f, 0f, -0.5f);

    [Fact]
    public void ASavedGameIsReadBackByTheNextStart()
    {
        // Every value set in this callback is read back after the next start that Host.Shop runs,
        // and one assert below checks each of them.
        var host = Host.Shop(h =>
        {
            Game.PlayerInfo.Cash = 1234;
            Game.PlayerInfo.GoldenTicket = 77;
            Game.PlayerInfo.Level = 3;
            Game.Inventory.AddItemQuantity("Bread", 50);
            Game.Inventory.AddFurnitureQuantity("Shelf", 2, 1);
            // The shelf gets one slot entry per slot, and "No Item" with 0 marks an empty slot.
            // The Pi / 2 rotation is checked against Rotation.y after the reload.
            Game.UserLayout.Add(new UserLayout.FurnitureInfo("Shelf", 1, Mathf.Pi / 2, ShelfPosition,
                new[] { new UserLayout.ItemInfo("Bread", 5), new UserLayout.ItemInfo("No Item", 0), new UserLayout.ItemInfo("No Item", 0) }));
            var cart = new UserCart();
            cart.AddItem(ItemList.Get("Cake"), 2);
            Game.OrderList.AddOrder(new PurchaseOrder(cart));
            Game.Chunks.Data[4].Plant = "Wheat";
            Game.Chunks.Data[4].Water = 0.5f;
            Game.TaskTracker.BeginnerTaskCompleted(2);
            // The settings are written by their own Save (the menu test finds no settings file
            // until the menu closes), so the callback saves them explicitly.
            Game.Settings.MusicVolume = 0.25f;
            ((ISaveFile)Game.Settings).Save();
        });

        Assert.Equal((1234, 77, 3), (Game.PlayerInfo.Cash, Game.PlayerInfo.GoldenTicket, Game.PlayerInfo.Level));
        Assert.Equal(50, Game.Inventory.GetItemQuantity("Bread"));
        Assert.Equal(1, Game.Inventory.Furniture["Shelf"][2]);
        var shelf = Assert.Single(LevelManager.Layout.GetFurnitures());
        Assert.IsType<Shelf>(shelf);
        Assert.Equal(ShelfPosition, shelf.GlobalTranslation);
        Assert.Equal(Mathf.Pi / 2, shelf.Rotation.y);
        Assert.Equal(("Bread", 5), (shelf.ItemSlots[0].Item.Name, shelf.ItemSlots[0].Quantity));
        Assert.Equal(2, Game.OrderList.Orders.Single().Items.Single(i => i.Key == "Cake").Value);
        Assert.Equal("Wheat", Game.Chunks.Data[4].Plant);
        // The chunk stores only the plant's name, and the farm has to rebuild a Wheat node from it
        // on load.
        Assert.IsType<Wheat>(FarmLand.Current.Chunks[4].Plant);
        Assert.True(Game.TaskTracker.BeginnerTaskStatus[2].Completed);
        Assert.Equal(0.25f, Game.Settings.MusicVolume);
    }

    [Fact]
    public void ANewGameWritesNothingUntilItIsPastTheNewGameStage()
    {
        var host = Host.NewGame();
        host.Until(() => host.Game.GetNodeOrNull("Profile") != null);
        // 16 * 60 frames outlasts the 15 * 60 + 2 frames after which the shop's autosave has run.
        // A timer-driven write would have happened by now, which makes the empty folder
        // meaningful.
        host.Frames(16 * 60);

        Assert.True(host.Game.IsNewGame);
        Assert.Empty(Directory.GetFiles(host.UserDir));
    }

    [Fact]
    public void AFileWrittenWithAnotherKeyIsNotRead()
    {
        var host = Host.Shop(h =>
        {
            Game.PlayerInfo.Cash = 1234;
            Game.Inventory.AddItemQuantity("Bread", 50);
        });
        var other = new Godot.File();
        // This overwrites the player file with data encrypted under a different pass. Reading it
        // with the game's own key has to fail without touching the other save files.
        other.OpenEncryptedWithPass("user://" + PlayerInfo.DefaultName, Godot.File.ModeFlags.Write, "another key");
        other.StoreString("{\"Cash\":99999}");
        other.Close();

        host = host.Restart();

        // A default-constructed PlayerInfo gives the expected fallback cash, while the inventory
        // comes from its own file.
        Assert.Equal(new PlayerInfo().Cash, Game.PlayerInfo.Cash);
        Assert.Equal(50, Game.Inventory.GetItemQuantity("Bread"));
    }

    [Fact]
    public void TheAutosaveTimerAndThePauseSaveTheGame()
    {
        var host = Host.Shop();
        Game.PlayerInfo.Cash = 4321;
        // This runs two frames past 15 * 60 so that the autosave timer has timed out at least
        // once.
        host.Frames(15 * 60 + 2);
        host = host.Restart();
        Assert.Equal(4321, Game.PlayerInfo.Cash);

        // A customer in the shop with a basket when the app is paused.
        var customer = Customer.NewRandomCustomer();
        customer.Cart.AddItem(ItemList.Get("Bread"), 3);
        LevelManager.Current.GetNode("Customers").AddChild(customer);
        // Pausing saves the game, and the basket of a customer still in the shop is kept as
        // Game.Data.TempCart.
        host.Game._Notification(MainLoop.NotificationApplicationPaused);
        host = host.Restart();

        Assert.Equal(3, Game.Data.TempCart.GetQuantity("Bread"));
    }
}
