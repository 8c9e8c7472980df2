/*
 * The Tasks tab page. It lists the daily tasks and up to three beginner tasks, and runs a bonus
 * reward box that opens once three daily tasks are complete. The page tracks task progress through
 * the TaskTracker's TaskUpdated event. It also tracks the purchase dialog's ItemPurchased event,
 * which it subscribes to only in the deferred AfterReady step. Opening the bonus box rolls random
 * items, cash and tickets. These are credited to the player and shown on the received screen. A
 * timer compares the stored task deadline with the current UTC time. It refreshes the countdown,
 * and once the deadline has passed it resets the box and reloads the tasks.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class TabPageTasks : VBoxContainer, ITabPage
{
    /// <summary>
    /// Placeholder items used only to show cash and ticket amounts in the reward list passed to
    /// ReceivedScreen.
    /// </summary>
    public static readonly Item CashItem = Item.CustomItem("Cash",
    GD.Load<Texture>("res://UIs/TabPages/Cash/Textures/CashHalfStackIcon.png"));

    public static readonly Item TicketItem = Item.CustomItem("Golden Tickets",
    GD.Load<Texture>("res://UIs/TabPages/Cash/Textures/GoldenTicketsX3.png"));

    public static readonly Texture BoxClosed = GD.Load<Texture>("res://UIs/ReceivedScreen/Textures/BoxOpen_0.png");
    public static readonly Texture BoxOpened = GD.Load<Texture>("res://UIs/ReceivedScreen/Textures/BoxOpen_12.png");

    /// <summary>
    /// Set once every beginner reward is collected, after which the page may no longer open to full
    /// height.
    /// </summary>
    private bool _fullStateLocked;
    private Label lblTime;
    private Label lblOpen;

    /// <summary>
    /// Task Containers
    /// </summary>
    private VBoxContainer tasksContainer;

    private VBoxContainer beginnerTaskContainer;
    private ToolboxButton btnBonusReward;
    private TextureRect bonusRewardIcon;
    private TextureRect bonusTick;
    private Control beginnerTaskTitle; // Beginner Task Title

    /// <summary>
    /// The most recently readied instance, set in _Ready.
    /// </summary>
    public static TabPageTasks Current { get; private set; }
    public Toolbar.Tabs Tab => Toolbar.Tabs.Tasks;
    public float HalfSizeY => 435f;
    public float FullSizeY => 740f;

    public bool FullStateLocked => _fullStateLocked;

    public override void _Ready()
    {
        Current = this;
        lblTime = GetNode<Label>("Topbar/HBox/TaskTitle/Margin/HBox/ResetButton/HBox/Label");
        tasksContainer = GetNode<VBoxContainer>("HBox/Tasks");
        beginnerTaskTitle = GetNode<Control>("Beginner");
        beginnerTaskContainer = GetNode<VBoxContainer>("BeginnerTasks");
        btnBonusReward = GetNode<ToolboxButton>("HBox/BonusReward/Background/HBox/RewardButton");
        bonusRewardIcon = GetNode<TextureRect>("HBox/BonusReward/Background/HBox/Icon");
        lblOpen = GetNode<Label>("HBox/BonusReward/Background/HBox/RewardButton/Text");
        bonusTick = GetNode<TextureRect>("HBox/BonusReward/Background/HBox/RewardButton/TickIcon");

        Game.TaskTracker.TaskUpdated += OnTaskTracker_TaskUpdated;

        // CallDeferred runs AfterReady at idle time, after the current frame's _Ready callbacks.
        // That lets it subscribe to the purchase dialog and read tracker state once the rest of
        // the UI is set up.
        CallDeferred("AfterReady");
    }

    private void AfterReady()
    {
        InGameUI.PurchaseConfirmDialog.ItemPurchased += OnPurchaseConfirmDialog_ItemPurchased;

        LoadTask();
        LoadBeginnerTask();
        int count = Game.TaskTracker.GetCompletedTaskCount();
        // With 2 completed tasks the label reads "2/3". At 3 it reads "OPEN".
        lblOpen.Text = count == 3 ? "OPEN" : $"{count}/3";
        if (Game.TaskTracker.BonusRewardCollected)
        {
            btnBonusReward.Disabled = true;
            bonusRewardIcon.Texture = BoxOpened;
            lblOpen.Hide();
            bonusTick.Show();
        }
        else
        {
            // The button is only enabled here. A disabled button stays as the scene set it.
            if (count >= 3)
            {
                btnBonusReward.Disabled = false;
            }
        }
    }

    private void OnPurchaseConfirmDialog_ItemPurchased(string tag, object arg)
    {
        // Matches the tag passed to ShowDialog in OnResetButton_Pressed. Other purchases are
        // ignored.
        if (tag == "ResetTask")
        {
            Game.TaskTracker.TaskReset = true;
            Game.TaskTracker.ResetTask();
            LoadTask();
            bonusRewardIcon.Texture = BoxClosed;
            lblOpen.Text = "0/3";
            lblOpen.Show();
            bonusTick.Hide();
        }
    }

    private void OnTaskTracker_TaskUpdated(int completed)
    {
        lblOpen.Text = completed == 3 ? "OPEN" : $"{completed}/3";
        // The box can be opened only with three completed tasks and no reward collected yet.
        btnBonusReward.Disabled = completed < 3 || Game.TaskTracker.BonusRewardCollected;
        bonusRewardIcon.Texture = Game.TaskTracker.BonusRewardCollected ? BoxOpened : BoxClosed;
    }

    public void LoadTask()
    {
        // CheckTask runs before the rows are rebuilt, so the list reflects the tracker's latest
        // task set.
        Game.TaskTracker.CheckTask();
        tasksContainer.RemoveAllChild();
        foreach (var task in Game.TaskTracker.Tasks)
        {
            var taskItem = TaskItemRect.New(task);
            tasksContainer.AddChild(taskItem);
        }
    }

    public void LoadBeginnerTask()
    {
        beginnerTaskContainer.RemoveAllChild();
        var uncollectedCount = Game.TaskTracker.BeginnerTaskStatus.Values.Count(s => !s.RewardCollected);
        // When no beginner rewards remain, the section is hidden and the page is locked out of
        // full height. If the toolbar is showing this tab at full height, it is dropped back to
        // half.
        if(uncollectedCount <= 0)
        {
            _fullStateLocked = true;
            beginnerTaskTitle.Hide();
            beginnerTaskContainer.Hide();
            if (InGameUI.Toolbar.CurrentTab == Toolbar.Tabs.Tasks && InGameUI.Toolbar.State == Toolbar.States.Full)
            {
                InGameUI.Toolbar.ShowHalf();
            }
            return;
        }

        // Shows at most three uncollected beginner tasks in the tracker's order. Collected ones
        // are skipped without counting.
        int count = 0;
        foreach (var task in Game.TaskTracker.GetBeginnerTasks())
        {
            if (count >= 3) break;
            if (!Game.TaskTracker.BeginnerTaskStatus[task.Id].RewardCollected)
            {
                var taskItem = BeginnerTaskRect.New(task);
                beginnerTaskContainer.AddChild(taskItem);
                count++;
            }
        }
        // Fill with empty items
        while (count < 3)
        {
            // A null task makes an empty row, so the section always has exactly three rows.
            var taskEmptyItem = BeginnerTaskRect.New(null);
            beginnerTaskContainer.AddChild(taskEmptyItem);
            count++;
        }
    }

    private void OnTabPageTasks_GUI_Input(InputEvent @event)
    {
        Toolbar.Current.ApplyInput(@event);
    }

    private void OnResetButton_Pressed()
    {
        InGameUI.PurchaseConfirmDialog.ShowDialog("TASK_RESET_MSG", "TASK_RESET_DESC", "RESET",
            30, Game.Currencies.GoldenTicket, GD.Load<Texture>("res://UIs/Toolbar/Textures/TaskIcon.png"), "ResetTask");
    }

    private void OnRewardButton_Pressed()
    {
        // Guards against a second collection. The flags are set before the rewards are rolled.
        if (Game.TaskTracker.BonusRewardCollected) return;

        btnBonusReward.Disabled = true;
        Game.TaskTracker.IsModified = true;
        Game.TaskTracker.BonusRewardCollected = true;
        lblOpen.Hide();
        bonusTick.Show();

        // Each helper both appends to this display list and credits the player's inventory, cash
        // or tickets.
        var items = new List<(Item item, int quantity)>();
        RandomItem(items);
        RandomRewardCash(items);
        RandomRewardTickets(items);
        Game.PlayerInfo.Xp += 5;
        InGameUI.ReceivedScreen.DisplayRewarded(items, 5); // Xp amount 5 level
        bonusRewardIcon.Texture = BoxOpened;
    }

    private void RandomItem(List<(Item item, int quantity)> items)
    {
        (int, int) GetRange()
        {
            int level = Game.PlayerInfo.Level;
            if (level < 3)
            {
                return (0, 1);
            }
            else if (level < 5)
            {
                return (0, 2);
            }
            else if (level < 7)
            {
                return (0, 3);
            }
            else if (level < 9)
            {
                return (1, 3);
            }
            else
            {
                return (2, 3);
            }
        }

        var (min, max) = GetRange();
        int randAmount = Utils.NextRandInt(min, max);
        for (int i = 0; i < randAmount; i++)
        {
            int index = Utils.NextRandInt(0, ItemList.Items.Count - 1);
            var randItem = ItemList.Items[index];
            var item = Item.CustomItem(randItem.Name, null);
            // The upper bound shrinks as more item types are rolled and grows with half the level,
            // rounded down. At level 6 with two types: (6 − 2) × 3 = 12, so amounts fall between 5
            // and 12. At level 1 the product is 0, and Max keeps the bound at 5.
            var amount = Utils.NextRandInt(5, Mathf.Max(5, (6 - randAmount) * (Game.PlayerInfo.Level / 2)));
            items.Add((item, amount));
            Game.Inventory.AddItemQuantity(randItem.Name, amount);
        }
    }

    private void RandomRewardCash(List<(Item item, int quantity)> items)
    {
        // Cash bounds scale with level. At level 3 they are 40 and 80.
        var minCash = 10 + Game.PlayerInfo.Level * 10;
        var maxCash = 20 + Game.PlayerInfo.Level * 20;
        var cash = Utils.NextRandInt(minCash, maxCash);
        items.Add((CashItem, cash));
        Game.PlayerInfo.AddCash(cash);
    }

    private void RandomRewardTickets(List<(Item item, int quantity)> items)
    {
        var minTickets = 0;
        // At level 3 the bounds are 0 and 7. A roll of 0 adds no ticket entry.
        var maxTickets = 1 + Game.PlayerInfo.Level * 2;
        var tickets = Utils.NextRandInt(minTickets, maxTickets);
        if (tickets > 0)
        {
            items.Add((TicketItem, tickets));
            Game.PlayerInfo.AddTicket(tickets);
        }
    }

    private void OnTimer_Timeout()
    {
        var span = Game.Data.TaskDate - Utils.GetCurrentDateTimeUTC();
        // A span at or below zero means the task deadline has passed. The box UI is reset and
        // LoadTask lets the tracker renew the tasks.
        if (span <= TimeSpan.Zero)
        {
            lblOpen.Show();
            bonusTick.Hide();
            lblOpen.Text = "0/3";
            bonusRewardIcon.Texture = BoxClosed;
            LoadTask();
        }
        // The countdown is formatted even when the span is not positive.
        lblTime.Text = Utils.FormattedTimeSpanShort(span);
    }
}
