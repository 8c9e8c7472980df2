/*
 * Displays one beginner task as a card with its description and its nonzero cash, ticket and XP
 * rewards. The reward button is enabled once the task is complete, either immediately if the
 * tracker already marks it done or later through the task's TaskCompleted event. Pressing it
 * records the collection, credits each positive reward with an effect, then slides the card out
 * and asks TabPageTasks to load the next task. The task must be set through New before _Ready
 * runs; a null task shows the completed message.
 */
using Godot;
using Object = Godot.Object;

public sealed class BeginnerTaskRect : MarginContainer
{
    public static readonly string Path = "res://UIs/TabPages/Tasks/BeginnerTaskRect/BeginnerTaskRect.tscn";
    public static readonly PackedScene Scene = GD.Load<PackedScene>(Path);

    private Label lblDesc;
    private Label lblCash;
    private Label lblTickets;
    private Label lblXp;
    private TextureRect cashIcon;
    private TextureRect ticketIcon;
    private TextureRect xpIcon;

    /// <summary>
    /// Assigned only by New; null means no beginner task remains.
    /// </summary>
    private GameTasks.BeginnerTask task;
    private ToolboxButton rewardBtn;
    private HBoxContainer rewards;
    private Tween tween;

    public override void _Ready()
    {
        lblDesc = GetNode<Label>("Background/HBox/Details/Description");
        lblCash = GetNode<Label>("Background/HBox/Details/Rewards/Cash");
        lblTickets = GetNode<Label>("Background/HBox/Details/Rewards/Tickets");
        lblXp = GetNode<Label>("Background/HBox/Details/Rewards/Xp");
        cashIcon = GetNode<TextureRect>("Background/HBox/Details/Rewards/CashIcon");
        ticketIcon = GetNode<TextureRect>("Background/HBox/Details/Rewards/TicketIcon");
        xpIcon = GetNode<TextureRect>("Background/HBox/Details/Rewards/XpIcon");
        
        rewardBtn = GetNode<ToolboxButton>("Background/HBox/RewardButton");
        rewards = GetNode<HBoxContainer>("Background/HBox/Details/Rewards");
        tween = GetNode<Tween>("Tween");

        UpdateContent();
    }
    private void UpdateContent()
    {
        // A label and icon are visible only for a positive reward, and only the first listed
        // reward omits the leading comma; with cash 0, tickets 5 and XP 20 the labels read "5" and
        // ", 20".
        void SetRewardText(Label label, int reward, TextureRect icon, bool first)
        {
            icon.Visible = label.Visible = reward > 0;
            label.Text = first ? reward.ToString("N0") : $", {reward:N0}";
        }

        if (task == null)
        {
            lblDesc.Text = "TASK_COMPLETED";
            rewards.Hide();
            rewardBtn.Hide();
            return;
        }

        // A task already completed enables the button now; otherwise the card waits for the event.
        if (Game.TaskTracker.BeginnerTaskStatus[task.Id].Completed)
            rewardBtn.Disabled = false;
        else
            task.TaskCompleted += OnTaskCompleted;

        lblDesc.Text = task.Description;
        int cash = task.TaskRewards.Cash;
        int ticket = task.TaskRewards.GoldenTicket;
        int xp = task.TaskRewards.Xp;

        SetRewardText(lblCash, cash, cashIcon, true);
        SetRewardText(lblTickets, ticket, ticketIcon, cash <= 0);
        SetRewardText(lblXp, xp, xpIcon, cash <= 0 && ticket <= 0);
    }

    private void OnTaskCompleted()
    {
        // The handler unsubscribes after its first run; it also checks that the card still exists,
        // and lights the Tasks tab indicator when another tab is showing.
        if (IsInstanceValid(this) && task != null)
        {
            task.TaskCompleted -= OnTaskCompleted;
            rewardBtn.Disabled = false;

            var toolbar = Toolbar.Current;
            if (toolbar != null && toolbar.CurrentTab != Toolbar.Tabs.Tasks)
                toolbar.TabBar.GetTabButton(Toolbar.Tabs.Tasks).ShowIndicator();
        }
    }

    private void OnRewardButton_Pressed()
    {
        // Disabled first so a second press cannot collect the rewards twice.
        rewardBtn.Disabled = true;

        Game.TaskTracker.BeginnerTaskRewardCollected(task.Id);
        var inGameUI = InGameUI.Current;

        int cash = task.TaskRewards.Cash;
        if (cash > 0)
        {
            Game.PlayerInfo.Cash += cash;
            inGameUI.ShowRewardEffect(GameTasks.RewardType.Cash, cash, rewardBtn.RectGlobalPosition);
        }

        int ticket = task.TaskRewards.GoldenTicket;
        if (ticket > 0)
        {
            Game.PlayerInfo.GoldenTicket += ticket;
            inGameUI.ShowRewardEffect(GameTasks.RewardType.Tickets, ticket, rewardBtn.RectGlobalPosition);
        }

        int xp = task.TaskRewards.Xp;
        if (xp > 0)
        {
            Game.PlayerInfo.Xp += xp;
            inGameUI.ShowRewardEffect(GameTasks.RewardType.Xp, xp, rewardBtn.RectGlobalPosition);
        }

        SlideOut();
    }

    private void SlideOut()
    {
        // The card moves 500 px right over 0.4 s after a 0.1 s delay and fades from 0.25 s; at 0.5
        // s the next beginner task is loaded.
        tween.InterpolateProperty(this, "rect_position", null, new Vector2(RectPosition.x + 500f, RectPosition.y), 0.4f, Tween.TransitionType.Cubic, Tween.EaseType.Out, 0.1f);
        tween.InterpolateProperty(this, "modulate", null, Colors.Transparent, 0.15f, Tween.TransitionType.Cubic, Tween.EaseType.Out, 0.25f);
        tween.InterpolateCallback(TabPageTasks.Current, 0.5f, nameof(TabPageTasks.LoadBeginnerTask));
        tween.Start();
    }

    /// <summary>
    /// Sets task before the node enters the tree, so _Ready sees it.
    /// </summary>
    public static BeginnerTaskRect New(GameTasks.BeginnerTask task)
    {
        var rect = Scene.Instance<BeginnerTaskRect>();
        rect.task = task;
        return rect;
    }
}
