using System;
using System.Collections.Generic;
using System.Linq;
using GameTasks;
using Godot;
using Xunit;
using Task = GameTasks.Task;

// Daily tasks, bonus box and reset, beginner tasks, rewards, XP and levels.
public class TaskTests
{
    private static TabPageTasks Page => TabPageTasks.Current;

    /// <summary>
    /// The index follows the order of the task rows on the page.
    /// </summary>
    private static ToolboxButton CollectButton(int index) =>
        Page.GetNode("HBox/Tasks").GetChild(index).GetNode<ToolboxButton>("Background/HBox/RewardButton");

    private static Label StatusLabel(string path) => InGameUI.StatusBar.GetNode<Label>(path);

    // Sets the day's tasks before the save that Host.Shop reads back, with the next day an hour away.
    private static void DailyTasks(params Task[] tasks)
    {
        Game.TaskTracker.Tasks = tasks.ToList();
        // With the next day an hour ahead, the start keeps these tasks instead of drawing new
        // ones.
        Game.Data.TaskDate = DateTime.UtcNow.AddHours(1);
    }

    [Fact]
    public void SellTaskCountsOfflineAndCustomerSalesAndPaysItsRewardOnce()
    {
        var bread = ItemList.Get("Bread");
        var host = Host.Shop(h =>
        {
            DailyTasks(new SellTask { ItemName = "Bread", Goal = 3, Reward = 100, RewardType = RewardType.Cash });
            // The game quit with the shop open, Bread on a shelf and a customer's basket kept (LevelManager.MoveToTempCart).
            Game.UserLayout.Add(new UserLayout.FurnitureInfo("Shelf", 1, 0f, Vector3.Zero,
                new[] { new UserLayout.ItemInfo("Bread", 6), new UserLayout.ItemInfo("No Item", 0), new UserLayout.ItemInfo("No Item", 0) }));
            Game.Data.LevelStatus = LevelManager.Status.Open;
            Game.Data.TempCart.AddItem(bread, 1);
        });
        // The start's sales already count toward the goal before any customer pays.
        var task = Assert.IsType<SellTask>(Game.TaskTracker.Tasks.Single());
        Assert.Equal("1/3", task.GetProgressString()); // the offline sales at the start

        // Customers pick Bread from the shelf and pay for it at the counter.
        host.Until(() => task.IsCompleted(), 240 * 60);
        Assert.False(CollectButton(0).Disabled);

        int cash = Game.PlayerInfo.Cash;
        CollectButton(0).EmitSignal("pressed");
        Assert.True(CollectButton(0).Disabled);
        task.CollectReward(); // a second Collect pays nothing
        Assert.Equal(cash + 100, Game.PlayerInfo.Cash);
        host.Frames(150); // the reward flies to the status bar
        Assert.Equal(Game.PlayerInfo.Cash.ToString("N0"), StatusLabel("HBox/CashDisplay/HBox/Cash").Text);

        // Collected stays collected after a save and a load.
        host.Game.SaveAllData();
        host = host.Restart();
        host.Frames(2);
        // RewardCollected survives the save, so the task cannot pay again after a restart.
        Assert.True(Game.TaskTracker.Tasks.Single().RewardCollected);
        Assert.Equal("TASK_COMPLETED", Page.GetNode("HBox/Tasks").GetChild(0).GetNode<Label>("Background/HBox/Details/Name").Text);
    }

    [Fact]
    public void BonusBoxOpensOnceResetCostsThirtyTicketsAndNextDayBringsNewTasks()
    {
        var host = Host.Shop(h => DailyTasks(
            new SpeedUpTask { Goal = 1, Reward = 3, RewardType = RewardType.Tickets },
            new UpgradeTask { Goal = 1, Reward = 5, RewardType = RewardType.Xp },
            new SpendCashTask { Goal = 100, Reward = 100, RewardType = RewardType.Cash }));
        var bonus = Page.GetNode<ToolboxButton>("HBox/BonusReward/Background/HBox/RewardButton");
        var lblOpen = bonus.GetNode<Label>("Text");
        host.Frames(70); // the page's timer counts down to the next day's tasks
        // The countdown starts from the hour set in DailyTasks, less the frames just run.
        Assert.StartsWith("59m ", Page.GetNode<Label>("Topbar/HBox/TaskTitle/Margin/HBox/ResetButton/HBox/Label").Text);

        // The hooks that OrderDetailsDialog and UpgradeDialog call; the cash is spent through PlayerInfo.
        Game.TaskTracker.OrderSpeedUp();
        Game.TaskTracker.FurnitureUpgrade();
        // Two of three tasks are done, and the box stays disabled until all three are.
        Assert.Equal("2/3", lblOpen.Text);
        Assert.True(bonus.Disabled);
        // Paying 100 meets the SpendCash goal of 100.
        Game.PlayerInfo.TryPay(100);
        Assert.Equal(3, Game.TaskTracker.GetCompletedTaskCount());
        Assert.Equal("OPEN", lblOpen.Text);
        Assert.False(bonus.Disabled);

        int cash = Game.PlayerInfo.Cash, xp = Game.PlayerInfo.Xp;
        bonus.EmitSignal("pressed");
        Assert.True(Game.TaskTracker.BonusRewardCollected);
        Assert.True(Game.PlayerInfo.Cash > cash);
        // Opening the box adds some cash and exactly 5 XP.
        Assert.Equal(xp + 5, Game.PlayerInfo.Xp);
        Assert.True(bonus.Disabled); // opened once
        Assert.Same(TabPageTasks.BoxOpened, bonus.GetParent().GetNode<TextureRect>("Icon").Texture);

        // At level 1 the box's random items still come at least 5 at a time (opened again as on other days).
        for (int i = 0; i < 30; i++)
        {
            var stock = new Dictionary<string, int>(Game.Inventory.Stock);
            // Each opening adds XP, so the level is put back to 1, and the flag is cleared so the
            // box opens again.
            Game.PlayerInfo.Level = 1;
            Game.TaskTracker.BonusRewardCollected = false;
            bonus.EmitSignal("pressed");
            // Every stock entry either stays the same or grows by 5 or more, and an item that is
            // new to the stock counts from 0.
            Assert.All(Game.Inventory.Stock, s => Assert.True(s.Value - stock.GetValueOrDefault(s.Key) is 0 or >= 5, s.Key));
        }

        // Reset: not payable with fewer than 30 tickets, then paid through PurchaseConfirmDialog.
        var reset = Page.GetNode("Topbar/HBox/TaskTitle/Margin/HBox/ResetButton");
        var confirm = InGameUI.PurchaseConfirmDialog.GetNode<ToolboxButton>("DialogContainer/ContentContainer/VBox/BuyButton");
        var done = Game.TaskTracker.Tasks;
        // This is one ticket short of the reset's price of 30.
        Game.PlayerInfo.GoldenTicket = 29;
        reset.EmitSignal("pressed");
        Assert.True(confirm.Disabled);

        Game.PlayerInfo.GoldenTicket = 40;
        reset.EmitSignal("pressed");
        confirm.EmitSignal("pressed");
        // 40 - 30 = 10.
        Assert.Equal(10, Game.PlayerInfo.GoldenTicket);
        Assert.Equal(3, Game.TaskTracker.Tasks.Count);
        // None of the old task objects survive the reset.
        Assert.Empty(Game.TaskTracker.Tasks.Intersect(done));
        Assert.Equal(0, Game.TaskTracker.GetCompletedTaskCount());
        Assert.False(Game.TaskTracker.BonusRewardCollected);
        Assert.Equal("0/3", lblOpen.Text);
        Assert.True(bonus.Disabled);
        Assert.Equal(3, Page.GetNode("HBox/Tasks").GetChildCount());

        // The next day: the page's countdown timer finds the date passed and the tracker gives new tasks.
        var reseted = Game.TaskTracker.Tasks;
        Game.Data.TaskDate = DateTime.UtcNow.AddSeconds(-1);
        host.Frames(70);
        Assert.NotSame(reseted, Game.TaskTracker.Tasks);
        Assert.Equal(3, Game.TaskTracker.Tasks.Count);
        // The new date is the next UTC midnight, and the reset flag is cleared for the new day.
        Assert.Equal(DateTime.UtcNow.Date.AddDays(1), Game.Data.TaskDate);
        Assert.False(Game.TaskTracker.TaskReset);
    }

    // Puts 2 Bread, 2 Biscuit and 2 Cake in the cart and buys them through CartDialog and the confirm dialog.
    private static void BuyBreadBiscuitCake(Host host)
    {
        foreach (var name in new[] { "Bread", "Biscuit", "Cake" })
            Game.Inventory.AddCartItemQuantity(ItemList.Get(name), 2);
        InGameUI.CartDialog.ShowDialog();
        InGameUI.CartDialog.GetNode("DialogContainer/ContentContainer/VBox/Footer/HBox/BuyButton").EmitSignal("pressed");
        host.Frames(1);
        InGameUI.Dialog.GetNode("DialogContainer/ContentContainer/VBox/Buttons/AcceptButton").EmitSignal("pressed");
        host.Frames(1);
        // An empty cart shows that the purchase went through.
        Assert.Equal(0, Game.Inventory.Cart.TotalItem);
    }

    [Fact]
    public void BeginnerTaskTwoCompletesAfterTheTutorialAndPaysItsRewards()
    {
        var host = Host.NewGame();
        host.Until(() => host.Game.GetNodeOrNull("Profile") != null);
        host.Game.GetNode<Profile>("Profile").Call("OnStartButton_Pressed");
        host.Until(() => host.Game.GameStarted);
        host.Frames(2);

        // While BeginnerTaskEnd is true, purchases do not count toward beginner task 2.
        Assert.True(Game.TaskTracker.BeginnerTaskEnd);
        BuyBreadBiscuitCake(host);
        Assert.False(Game.TaskTracker.BeginnerTaskStatus[2].Completed);

        Game.TaskTracker.BeginnerTaskEnd = false; // as the tutorial's last step does (TutorialOverlay.NextStep)
        BuyBreadBiscuitCake(host);
        Assert.True(Game.TaskTracker.BeginnerTaskStatus[2].Completed);

        // The tab lists the first three beginner tasks not collected: 1, 2, 3.
        var rect = Page.GetNode("BeginnerTasks").GetChild<BeginnerTaskRect>(1);
        Assert.Equal(Game.TaskTracker.GetBeginnerTask(2).Description, rect.GetNode<Label>("Background/HBox/Details/Description").Text);
        var collect = rect.GetNode<ToolboxButton>("Background/HBox/RewardButton");
        Assert.False(collect.Disabled);
        int cash = Game.PlayerInfo.Cash, tickets = Game.PlayerInfo.GoldenTicket, xp = Game.PlayerInfo.Xp;
        collect.EmitSignal("pressed");
        // Task 2 pays 300 cash, 5 tickets and 5 XP in one press.
        Assert.Equal((cash + 300, tickets + 5, xp + 5), (Game.PlayerInfo.Cash, Game.PlayerInfo.GoldenTicket, Game.PlayerInfo.Xp));
        Assert.True(Game.TaskTracker.BeginnerTaskStatus[2].RewardCollected);

        host.Frames(150); // the rewards fly to the status bar; the rect slides out and the list is loaded again without task 2
        Assert.Equal(Game.PlayerInfo.Cash.ToString("N0"), StatusLabel("HBox/CashDisplay/HBox/Cash").Text);
        Assert.Equal(Game.PlayerInfo.GoldenTicket.ToString("N0"), StatusLabel("HBox/TicketDisplay/HBox/Ticket").Text);
        var shown = Page.GetNode("BeginnerTasks").GetChildren().Cast<Node>()
            .Select(r => r.GetNode<Label>("Background/HBox/Details/Description").Text);
        Assert.DoesNotContain(Game.TaskTracker.GetBeginnerTask(2).Description, shown);
    }

    [Fact]
    public void XpRaisesTheLevelUnlocksFurnitureAndStopsAtTwenty()
    {
        var host = Host.Shop(h => DailyTasks(
            new EarnCashTask { Goal = 1, Progress = 1, Reward = 15, RewardType = RewardType.Xp }));
        var shop = InGameUI.Toolbar.GetNode("BackPanel/FrontPanel/ToolbarPages/TabPageFurniture/FurnitureShop/VBox/Unlocked");
        ItemRectFurniture Plant() => shop.GetChildren().Cast<ItemRectFurniture>().Single(r => r.FurnitureType == "Plant");
        Assert.True(Plant().IsLocked); // unlocked at level 2

        CollectButton(0).EmitSignal("pressed"); // 15 XP at level 1 (max 10)
        // 15 XP at level 1 reaches the 10 needed, carries the extra 5 into level 2 and needs 20
        // for level 3.
        Assert.Equal((2, 5), (Game.PlayerInfo.Level, Game.PlayerInfo.Xp));
        Assert.Equal("2", StatusLabel("HBox/LevelDisplay/HBox/IconOffset/Icon/Level").Text);
        Assert.Equal("5/20", StatusLabel("HBox/LevelDisplay/HBox/Exp").Text);
        Assert.False(Plant().IsLocked);

        // From level 19, 2000 XP stops at level 20 with 0 XP left over.
        Game.PlayerInfo.Level = 19;
        Game.PlayerInfo.Xp += 2000;
        Assert.Equal((20, 0), (Game.PlayerInfo.Level, Game.PlayerInfo.Xp));
        Assert.Equal("MAX", StatusLabel("HBox/LevelDisplay/HBox/Exp").Text);
        // At level 20, further XP is dropped.
        Game.PlayerInfo.Xp += 50;
        Assert.Equal((20, 0), (Game.PlayerInfo.Level, Game.PlayerInfo.Xp));
    }
}
