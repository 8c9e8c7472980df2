/*
 * Drives the running game from a saved shop made by Host.Shop and acts as a player would. It emits
 * button signals, calls scene-linked handlers by name, and steps frames with host.Frames wherever
 * the UI reacts a frame later. Results are read back from shared static state (Game.PlayerInfo,
 * Game.Data, the InGameUI dialogs) and from files under host.UserDir. Store details and rewarded
 * ads are injected with LoadTestProductDetails and LoadTestRewardedVideo, since the tests first
 * assert that nothing loads by itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Godot;
using Xunit;
using File = System.IO.File;

// The Cash tab (billing, rewarded ads), the ads of other dialogs, crash reports, the settings menu and the rating dialog.
public class ServicesTests
{
    private static TabPageCash CashPage() =>
        InGameUI.Current.GetNode<TabPageCash>("Toolbar/BackPanel/FrontPanel/ToolbarPages/TabPageCash");

    /// <summary>
    /// Emitting pressed runs whatever the scene connected to the button, even when Disabled is
    /// true, so a handler must refuse an unready press on its own.
    /// </summary>
    private static void Press(Node button) => button.EmitSignal("pressed");

    private static Label DialogMessage() => InGameUI.Dialog.GetNode<Label>("DialogContainer/ContentContainer/VBox/LabelMsg");

    [Fact]
    public void PaidCashItemShowsThePurchaseErrorAndAddsNothing()
    {
        var host = Host.Shop();
        var page = CashPage();
        InGameUI.Toolbar.ShowTab(Toolbar.Tabs.Cash);
        // Stepped so the tab shown above has processed before its buttons are read.
        host.Frames(2);
        int cash = Game.PlayerInfo.Cash;
        var button = page.GetNode<ToolboxButton>("CashList/Cash4000/VBox/BuyButton");
        Assert.True(button.Disabled); // no product details from the store

        // The store lists the product: its button shows the price and is enabled; buying it fails.
        page.GetChildren().OfType<AndroidIAP.GooglePlayBilling>().Single().LoadTestProductDetails(
            new AndroidIAP.ProductDetails { Id = TabPageCash.Product_Cash4000, FormattedPrice = "$1.99" });
        Assert.False(button.Disabled);
        Assert.Equal("$1.99", page.GetNode<Label>("CashList/Cash4000/VBox/BuyButton/HBox/Label").Text);
        Press(button);
        host.Frames(1);

        Assert.True(InGameUI.Dialog.Visible);
        Assert.StartsWith("Purchase error", DialogMessage().Text);
        // Compared with the value read before the press: a failed purchase must leave the cash
        // unchanged.
        Assert.Equal(cash, Game.PlayerInfo.Cash);
    }

    [Fact]
    public void RewardedAdsPayTheirHandlersOnce()
    {
        var host = Host.Shop();
        var page = CashPage();
        InGameUI.Toolbar.ShowTab(Toolbar.Tabs.Cash);
        host.Frames(2);
        var freeCash = page.GetNode<ItemRectLarge>("CashList/FreeCash");
        var button = freeCash.GetNode<ToolboxButton>("VBox/BuyButton");
        Assert.True(button.Disabled); // no ad loads by itself

        Game.AdMob.LoadTestRewardedVideo();
        Assert.False(button.Disabled);
        int cash = Game.PlayerInfo.Cash;
        Press(button);
        // Each ad pays 500, so the second payout below is checked as cash + 1000 against the same
        // starting value.
        Assert.Equal(cash + 500, Game.PlayerInfo.Cash);
        Assert.True(button.Disabled);
        Game.AdMob.LoadTestRewardedVideo();
        Assert.True(button.Disabled); // once until the market's next refresh

        // Setting MarketRefresh a second in the past makes the Stock page's timeout treat the
        // refresh as due now.
        Game.Data.MarketRefresh = DateTime.UtcNow.AddSeconds(-1);
        // The Stock tab's Timer times out: the market refreshes and the reward limit resets.
        InGameUI.Current.GetNode("Toolbar/BackPanel/FrontPanel/ToolbarPages/TabPageStock").Call("OnTimer_Timeout");
        // The Cash tab is shown again before its button is checked, since the refresh ran on the
        // Stock page.
        InGameUI.Toolbar.ShowTab(Toolbar.Tabs.Cash);
        Assert.False(button.Disabled);
        Press(button);
        Assert.Equal(cash + 1000, Game.PlayerInfo.Cash);

        // The offline earnings' extra 25 %, as LevelManager.CalculateOffTimeItemSold opens the dialog.
        var cart = new Cart();
        cart.AddItem(ItemList.Items[0], 40);
        var sold = InGameUI.SoldItemsDialog;
        sold.ShowDialog();
        sold.SetItems(cart);
        // For 40 of the first item with total price P, the earnings are ceil(0.85 × P) and the
        // extra is ceil(0.25 × earnings), both rounded up.
        int earned = Mathf.CeilToInt(cart.TotalPrice() * 0.85f);
        cash = Game.PlayerInfo.Cash;
        Press(sold.GetNode("DialogContainer/ContentContainer/VBox/Buttons/ClaimXtraButton"));
        // This press reaches the handler even without an ad, so it must pay nothing.
        Assert.Equal(cash, Game.PlayerInfo.Cash); // no ad loaded
        Game.AdMob.LoadTestRewardedVideo();
        Press(sold.GetNode("DialogContainer/ContentContainer/VBox/Buttons/ClaimXtraButton"));
        Assert.Equal(cash + Mathf.CeilToInt(earned * 0.25f), Game.PlayerInfo.Cash);

        // The free speed-up of an order: an hour off, or delivered with an hour or less left; kept for the next start.
        var order = new PurchaseOrder { DeliveryTimeUTC = DateTime.UtcNow.AddHours(2), Items = new KeyValuePair<string, int>[0] };
        Game.OrderList.AddOrder(order);
        var details = InGameUI.OrderDetailsDialog;
        details.ShowDialog(order, null);
        Assert.True(details.GetNode<ToolboxButton>("DialogContainer/ContentContainer/VBox/Buttons/FreeArriveNowButton").Disabled);
        Game.AdMob.LoadTestRewardedVideo();
        details.Call("OnFreeArrivedNowButton_Pressed"); // the scene linked FreeArriveNowButton's "pressed" to it
        // The 59-minute lower bound allows for the time that passed since DeliveryTimeUTC was set.
        Assert.InRange(order.TimeLeft(), TimeSpan.FromMinutes(59), TimeSpan.FromHours(1));
        Assert.False(order.Delivered);
        host.Game.SaveAllData(); // the autosave
        Game.AdMob.LoadTestRewardedVideo();
        details.Call("OnFreeArrivedNowButton_Pressed");
        Assert.True(order.Delivered);
        host.Game.SaveAllData();
        // Restart reads the order list back from the save, so Delivered must have been written,
        // not only set in memory.
        host.Restart();
        Assert.True(Game.OrderList.Orders.Single().Delivered);
    }

    /// <summary>
    /// Throws from a method that is called through the engine, so the exception is raised inside
    /// the frame loop rather than in the test.
    /// </summary>
    private sealed class Failing : Node
    {
        public void Fail() => throw new InvalidOperationException("callback failed");
    }

    [Fact]
    public void CallbackExceptionReachesTheCrashLog()
    {
        var host = Host.Shop();
        var output = new StringWriter();
        // Both streams go to one writer and are restored in finally, so a failing step leaves
        // later tests writing to the real console.
        var (stdout, stderr) = (Console.Out, Console.Error);
        Console.SetOut(output);
        Console.SetError(output);
        try
        {
            var node = new Failing();
            host.Tree.Root.AddChild(node);
            // Deferred to the next frame, so the exception comes from the frame loop instead of
            // this try block.
            node.CallDeferred(nameof(Failing.Fail));
            host.Frames(1);
        }
        finally
        {
            Console.SetOut(stdout);
            Console.SetError(stderr);
        }

        // Two lines are expected: one with the message, one naming the exception type with it.
        Assert.Contains("[Crashlytics] error_message = callback failed", output.ToString());
        Assert.Contains("[Crashlytics] unhandled exception: InvalidOperationException: callback failed", output.ToString());
    }

    [Fact]
    public void MenuChangesAppliesAndSavesTheSettings()
    {
        var host = Host.Shop();
        var menu = InGameUI.Current.GetNode<GameMenuDialog>("GameMenuDialog");
        InGameUI.StatusBar.Call("OnMenuButton_Pressed");
        // Common path of the menu's setting rows; each row below appends its own name.
        string selectors = "DialogContainer/ContentContainer/VBox/Margin/VBoxContainer/";

        // The selectors' arrow buttons.
        Press(menu.GetNode(selectors + "GraphicsQuality/Selector/ArrowBtnL"));
        Press(menu.GetNode(selectors + "FramesRate/Selector/ArrowBtnL"));
        Press(menu.GetNode(selectors + "AntiAliasing/Selector/ArrowBtnR"));
        Assert.Equal(GameSettings.Quality.Low, Game.Settings.Graphics);
        Assert.False(LevelManager.Current.GetNode<DirectionalLight>("DirectionalLight").ShadowEnabled);
        Assert.Equal(GameSettings.RefreshRate.Fps30, Game.Settings.FrameRate);
        Assert.Equal(30, Engine.TargetFps);
        Assert.True(Game.Settings.AntiAliasing);
        Assert.Equal(Viewport.MSAA.Msaa4x, CameraController.Viewport3D.Msaa);

        // The volume sliders moved.
        menu.GetNode(selectors + "MusicVolume/HSlider").EmitSignal("value_changed", 0.5f);
        menu.GetNode(selectors + "SoundVolume/HSlider").EmitSignal("value_changed", 0.25f);
        host.Frames(1);
        var audio = Game.Current.GetNode("AudioManager");
        // Compared in decibels to 3 decimals; for example, a linear 0.5 is about -6.02 dB.
        Assert.Equal(GD.Linear2Db(0.5f), audio.GetNode<AudioStreamPlayer>("Background").VolumeDb, 3);
        Assert.Equal(GD.Linear2Db(0.25f), audio.GetNode<AudioStreamPlayer>("ButtonPush").VolumeDb, 3);

        string file = Path.Combine(host.UserDir, GameSettings.DefaultName);
        // The settings file doesn't exist until the menu closes; closing is what writes it.
        Assert.False(File.Exists(file));
        menu.Call("OnCloseButton_Pressed");
        Assert.True(File.Exists(file));
    }

    [Fact]
    public void RatingDialogNeverAndRateSaveLaterDoesNot()
    {
        var host = Host.Shop();
        string file = Path.Combine(host.UserDir, GameData.DefaultName);
        var dialog = InGameUI.RatingRequestDialog;

        // Each pair names a rating-dialog handler and whether it should set IsUserRated and
        // rewrite the save: Later does neither, while Never and Rate do both.
        foreach (var (button, rated) in new[] { ("OnLaterButton_Pressed", false), ("OnNeverButton_Pressed", true), ("OnRateButton_Pressed", true) })
        {
            // Reset on every pass, so Never and Rate each have to change it from false.
            Game.Data.IsUserRated = false;
            // The save's bytes before the press; any difference afterwards counts as a save.
            var saved = File.ReadAllBytes(file);
            Press(InGameUI.Current.GetNode("RatingButton"));
            dialog.Call(button);
            Assert.Equal(rated, Game.Data.IsUserRated);
            Assert.Equal(rated, !File.ReadAllBytes(file).AsSpan().SequenceEqual(saved));
        }
    }
}
