using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Xunit;

// Buying stock: Stock tab -> ItemPurchaseDialog -> cart -> order -> delivery -> inventory; the market's prices.
public class BuyingTests
{
    private const string Content = "DialogContainer/ContentContainer/";

    [Fact]
    public void WholePurchasePath()
    {
        // Anything reported through GD.UnhandledException during the run is gathered here. The
        // test fails at the end unless nothing was reported.
        var errors = new List<Exception>();
        EventHandler<UnhandledExceptionArgs> onError = (s, e) => errors.Add(e.Exception);
        GD.UnhandledException += onError;
        var host = Open();
        // These are the values before any purchase. The cash, ticket and XP checks below compare
        // against them.
        int cash = Game.PlayerInfo.Cash, tickets = Game.PlayerInfo.GoldenTicket, xp = Game.PlayerInfo.Xp;

        // Stock tab: BUY two Bread (one Plus press) and one Cake.
        TapThenBuy(host, "Bread");
        InGameUI.ItemPurchaseDialog.Call("OnPlusButton_Pressed"); // the scene links the Plus button to this handler
        Press(host, InGameUI.ItemPurchaseDialog.GetNode(Content + "VBox/BuyButton"));
        TapThenBuy(host, "Cake");
        Press(host, InGameUI.ItemPurchaseDialog.GetNode(Content + "VBox/BuyButton"));
        Assert.Equal(2, Game.Inventory.Cart.GetQuantity("Bread"));
        Assert.Equal(1, Game.Inventory.Cart.GetQuantity("Cake"));
        Assert.Equal("EDIT", StockRect("Bread").GetNode<Label>("Body/ContentMargin/Content/Margin/BuyButton/Label").Text);
        var cartBlob = InGameUI.PendingOrders.GetNode<TextureButton>("CartBlob");
        Assert.True(cartBlob.Visible);

        // Cart: edit Bread to three units, remove Cake (the scene links the rects' Edit/Remove buttons to these handlers).
        Press(host, cartBlob);
        var rects = CartRects();
        Assert.Equal(2, rects.Count);
        // A rect's name shows units times 25, so two Bread units read "Bread x 50" and one Cake
        // unit reads "Cake x 25".
        rects.Single(r => r.GetNode<Label>("HBox/DescBox/Name").Text == "Bread x 50").Call("OnEditButton_Pressed");
        InGameUI.ItemPurchaseDialog.Call("OnPlusButton_Pressed");
        Press(host, InGameUI.ItemPurchaseDialog.GetNode(Content + "VBox/BuyButton"));
        rects.Single(r => r.GetNode<Label>("HBox/DescBox/Name").Text == "Cake x 25").Call("OnRemoveButton_Pressed");
        // The frame step frees the removed rect. CartRects also skips rects that are no longer
        // valid.
        host.Frames(1);
        Assert.Single(CartRects());
        Assert.Equal(3, Game.Inventory.Cart.GetQuantity("Bread"));
        Assert.Equal(0, Game.Inventory.Cart.GetQuantity("Cake"));

        // Buy: the price is the units at market price plus the fees.
        int price = 3 * Market.UnitPriceOf(ItemList.Get("Bread")) + Game.Inventory.Cart.TotalFees();
        // N0 groups thousands with the current culture's separator, matching the label's format.
        Assert.Equal(price.ToString("N0"), InGameUI.CartDialog.GetNode<Label>(Content + "VBox/Footer/HBox/BuyButton/Cost/Label").Text);
        Press(host, InGameUI.CartDialog.GetNode(Content + "VBox/Footer/HBox/BuyButton"));
        Assert.Equal("ORDER_CONFIRM", Message());
        Press(host, InGameUI.Dialog.GetNode(Content + "VBox/Buttons/AcceptButton"));
        Assert.Equal(cash - price, Game.PlayerInfo.Cash);
        Assert.Equal(0, Game.Inventory.Cart.TotalItem);
        Assert.False(cartBlob.Visible);
        var order = Assert.Single(Game.OrderList.Orders);
        // This save comes before the speed-up. The one at the next step is what Restart must load.
        host.Game.SaveAllData(); // the autosave

        // The order's blob opens its details; speeding up costs GetBoostCost tickets.
        Press(host, Blob());
        int boost = order.GetBoostCost();
        Assert.True(boost > 0);
        Assert.Equal(boost.ToString("N0"), InGameUI.OrderDetailsDialog.GetNode<Label>(Content + "VBox/Buttons/ArriveNowButton/Cost/Label").Text);
        Press(host, InGameUI.OrderDetailsDialog.GetNode(Content + "VBox/Buttons/ArriveNowButton"));
        Assert.Equal(tickets - boost, Game.PlayerInfo.GoldenTicket);
        Assert.True(order.Delivered);

        // The next autosave keeps the speed-up for the next start.
        host.Game.SaveAllData();
        host = host.Restart();
        // Restart loads a new game, so the order is looked up again rather than kept from before.
        order = Assert.Single(Game.OrderList.Orders);
        Assert.True(order.Delivered);
        var blob = Blob();
        host.Frames(70);
        Assert.Equal("RECEIVE", blob.GetNode<Label>("TimePanel/Margin/Left").Text);

        // Receiving: 25 per unit into the inventory, GetExp XP, the received screen.
        Press(host, blob);
        // 3 units × MinPurchase 25 = 75, the count the stock rect and the received screen show.
        Assert.Equal(3 * Item.MinPurchase, Game.Inventory.GetItemQuantity("Bread"));
        Assert.Equal("x75", StockRect("Bread").GetNode<Label>("Body/ContentMargin/Content/ImageFrame/LabelCount").Text);
        Assert.Equal(xp + order.GetExp(), Game.PlayerInfo.Xp);
        Assert.True(order.Received);
        Assert.True(InGameUI.ReceivedScreen.Visible);
        Assert.Equal("x75", InGameUI.ReceivedScreen.GetNode<Label>("Content/Row1/Item1/Count").Text);
        Assert.Equal(order.GetExp().ToString(), InGameUI.ReceivedScreen.GetNode<Label>("Content/XpReward/Text").Text);
        Assert.False(Godot.Object.IsInstanceValid(blob));
        GD.UnhandledException -= onError;
        Assert.Empty(errors);
    }

    [Fact]
    public void OrdersRefusedOverThreeInDeliveryAndWithoutCash()
    {
        // A saved game with three orders in delivery and Bread in the cart.
        var host = Open(h =>
        {
            var cart = new UserCart();
            cart.AddItem(ItemList.Get("Cake"), 1);
            for (int i = 0; i < 3; i++) Game.OrderList.AddOrder(new PurchaseOrder(cart));
            Game.Inventory.AddCartItemQuantity(ItemList.Get("Bread"), 1);
        });
        var blobs = InGameUI.PendingOrders.GetChildren().OfType<OrderBlob>().ToList();
        Assert.Equal(3, blobs.Count);
        Press(host, blobs[2]); // a blob that AddChild renamed opens its order's details too
        Assert.True(InGameUI.OrderDetailsDialog.Visible);
        var buy = InGameUI.CartDialog.GetNode<ToolboxButton>(Content + "VBox/Footer/HBox/BuyButton");

        Press(host, InGameUI.PendingOrders.GetNode("CartBlob"));
        Press(host, buy);
        Assert.Equal("OVER_ORDER_MSG", Message());
        Press(host, InGameUI.Dialog.GetNode(Content + "VBox/Buttons/OkayButton"));
        Assert.False(InGameUI.Dialog.Visible);

        // An order's delivery time passes (the test moves it, in place of minutes of waiting): its blob's timer
        // marks it delivered, and a new order goes on to the confirmation.
        Game.OrderList.Orders[0].DeliveryTimeUTC = DateTime.UtcNow.AddSeconds(-1);
        host.Frames(70);
        Assert.Equal("RECEIVE", blobs[0].GetNode<Label>("TimePanel/Margin/Left").Text);
        Press(host, buy);
        Assert.Equal("ORDER_CONFIRM", Message());
        Press(host, InGameUI.Dialog.GetNode(Content + "VBox/Buttons/RejectButton"));

        // Too little cash: the Buy button turns disabled; its handler (pressed here all the same) refuses too.
        Game.PlayerInfo.Cash = 10;
        // The button turns disabled as soon as cash drops, before any press.
        Assert.True(buy.Disabled);
        Press(host, buy);
        Assert.Equal("NOT_ENOUGH_CASH", Message());
        // A refused order changes nothing: the cash, the three orders and the cart all stay as
        // they were.
        Assert.Equal(10, Game.PlayerInfo.Cash);
        Assert.Equal(3, Game.OrderList.Orders.Count);
        Assert.Equal(1, Game.Inventory.Cart.GetQuantity("Bread"));
    }

    [Fact]
    public void MarketPricesChangeOnRefreshAndStayForTheSeed()
    {
        var host = Open();
        uint seed = Market.Seed;
        var before = Prices();

        // The refresh time passes: TabPageStock's timer draws a new seed, and MarketDialog shows its prices.
        Game.Data.MarketRefresh = DateTime.UtcNow.AddSeconds(-1);
        host.Frames(70);
        Assert.NotEqual(seed, Market.Seed);
        Assert.Equal(seed, Game.Data.MarketSeedOld);
        Assert.True(Game.Data.MarketRefresh > DateTime.UtcNow.AddHours(3.9));
        var after = Prices();
        Assert.NotEqual(before, after);

        // The same seed gives the same prices after a save and a new start.
        host.Game.SaveAllData();
        host = host.Restart();
        host.Frames(2);
        Assert.Equal(after, Prices());

        // A seed gives the same prices in every run of the program.
        var names = new[] { "Bread", "Biscuit", "Cake", "Choco Bar" };
        // These numbers hold only while the price formula, the item list and the random generator
        // stay as they are.
        Assert.Equal(new[] { 39, 33, 52, 73 }, names.Select(n => Market.UnitPriceOf(ItemList.Get(n), 862487604u)));
    }

    /// <summary>
    /// Steps two frames, so calls deferred during start-up have run before the test reads the UI.
    /// </summary>
    private static Host Open(Action<Host> beforeSave = null)
    {
        var host = Host.Shop(beforeSave);
        host.Frames(2);
        return host;
    }

    /// <summary>
    /// Fails unless exactly one order blob is shown.
    /// </summary>
    private static OrderBlob Blob() => Assert.Single(InGameUI.PendingOrders.GetChildren().OfType<OrderBlob>());

    /// <summary>
    /// Emits "pressed" directly, so a disabled button's handler still runs. The frame after lets
    /// deferred calls and frees take effect.
    /// </summary>
    private static void Press(Host host, Node button)
    {
        button.EmitSignal("pressed");
        host.Frames(1);
    }

    // A tap on the Stock tab's item shows its Buy button, which is then pressed.
    private static void TapThenBuy(Host host, string item)
    {
        var body = StockRect(item).GetNode("Body");
        var button = body.GetNode<Control>("ContentMargin/Content/Margin/BuyButton");
        Assert.False(button.Visible);
        // A tap is a press followed by a release on the same touch index.
        body.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = true });
        body.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = false });
        Assert.True(button.Visible);
        Press(host, button);
    }

    private static ItemRectManage StockRect(string name) =>
        InGameUI.Toolbar.GetNode("BackPanel/FrontPanel/ToolbarPages/TabPageStock/ScrollContainer/StockItem")
            .GetChildren().OfType<ItemRectManage>().Single(r => r.Item.Name == name);

    /// <summary>
    /// Rects freed by the frame step can still be listed, so invalid ones are dropped.
    /// </summary>
    private static List<CartItemRect> CartRects() =>
        InGameUI.CartDialog.GetNode(Content + "VBox/ItemContainer/Scroll/Items").GetChildren().OfType<CartItemRect>()
            .Where(r => Godot.Object.IsInstanceValid(r)).ToList();

    /// <summary>
    /// Prices come in the dialog's child order, so two lists match only when the order is the same
    /// too.
    /// </summary>
    private static List<string> Prices() =>
        InGameUI.MarketDialog.GetNode(Content + "VBox/ItemContainer/Scroll/Items").GetChildren().OfType<ItemPriceRect>()
            .Select(r => r.GetNode<Label>("HBox/Details/HBox/Price").Text).ToList();

    private static string Message() => InGameUI.Dialog.GetNode<Label>(Content + "VBox/LabelMsg").Text;
}
