/*
 * One daily-task row. It shows the task's icon, name, progress and reward, and a button to collect
 * the reward. New binds the task before the row enters the tree, so _Ready's UpdateContent can
 * fill the row right away. An unfinished task gets its completion and progress events subscribed.
 * The completion handler removes both subscriptions, enables the collect button and flags the
 * Tasks tab when the player is on another tab. Pressing the button plays a reward effect, collects
 * the reward and switches the row to its completed look.
 */
using Godot;

public sealed class TaskItemRect : MarginContainer
{
    public static readonly Texture LevelIcon = GD.Load<Texture>("res://UIs/TabPages/Tasks/TaskItemRect/Level.png");
    public static readonly Texture CashIcon = GD.Load<Texture>("res://UIs/StatusBar/Textures/CashIcon.png");
    public static readonly Texture TicketIcon = GD.Load<Texture>("res://UIs/StatusBar/Textures/GoldenTicket.png");
    public static readonly Texture StackCashIcon = GD.Load<Texture>("res://UIs/TabPages/Cash/Textures/CashHalfStackIcon.png");

    public static readonly string Path = "res://UIs/TabPages/Tasks/TaskItemRect/TaskItemRect.tscn";
    public static readonly PackedScene Scene = GD.Load<PackedScene>(Path);

    private Label lblReward;
    private Label lblName;
    private Label lblProgress;
    private Label lblHint;

    private TextureRect rewardIcon;
    private TextureRect tickIcon;
    private TextureRect taskIcon;

    private ToolboxButton rewardButton;
    private HBoxContainer rewardDetails;
    private ProgressBar progressBar;

    private GameTasks.Task task;

    public override void _Ready()
    {
        lblName = GetNode<Label>("Background/HBox/Details/Name");
        lblProgress = GetNode<Label>("Background/HBox/Details/ProgressBar/Progress");
        lblReward = GetNode<Label>("Background/HBox/RewardButton/Reward/Text");
        lblHint = GetNode<Label>("Background/HBox/RewardButton/Hint");

        progressBar = GetNode<ProgressBar>("Background/HBox/Details/ProgressBar");
        rewardIcon = GetNode<TextureRect>("Background/HBox/RewardButton/Reward/Icon");
        rewardButton = GetNode<ToolboxButton>("Background/HBox/RewardButton");
        rewardDetails = GetNode<HBoxContainer>("Background/HBox/RewardButton/Reward");
        tickIcon = GetNode<TextureRect>("Background/HBox/RewardButton/TickIcon");
        taskIcon = GetNode<TextureRect>("Background/HBox/Frame/Icon");

        UpdateContent();
    }

    private void UpdateContent()
    {
        // A null task leaves the row as the scene defines it.
        if (task == null) return;
        if (task is GameTasks.ItemTask itemTask)
        {
            // Item tasks use the item's own icon. Every other task type shows the cash stack.
            taskIcon.Texture = ItemList.Get(itemTask.ItemName).Icon;
        }
        else
        {
            taskIcon.Texture = StackCashIcon;
        }

        // Already collected rows skip the progress and reward fields and go straight to the
        // completed look.
        if (task.RewardCollected)
        {
            RewardCollected();
            return;
        }
        lblName.Text = task.Name;
        lblReward.Text = $"{task.Reward}";
        lblProgress.Text = task.GetProgressString();
        progressBar.Value = task.GetProgressPercent();
        // Reward types with no match get no texture.
        rewardIcon.Texture = task.RewardType switch
        {
            GameTasks.RewardType.Cash => CashIcon,
            GameTasks.RewardType.Tickets => TicketIcon,
            GameTasks.RewardType.Xp => LevelIcon,
            _ => default,
        };

        if (task.IsCompleted())
        {
            rewardButton.Disabled = false;
        }
        else
        {
            // Subscribed only while the task is unfinished. OnTask_Completed removes both
            // handlers.
            task.TaskCompleted += OnTask_Completed;
            task.ProgressUpdated += OnTask_ProgressUpdated;
        }
    }

    private void OnTask_Completed()
    {
        // The task can outlive this row once the list is rebuilt. IsInstanceValid stops a freed
        // row from being touched.
        if (task != null && IsInstanceValid(this))
        {
            task.TaskCompleted -= OnTask_Completed;
            task.ProgressUpdated -= OnTask_ProgressUpdated;
            rewardButton.Disabled = false;
            var toolbar = Toolbar.Current;
            // If the player is on another tab, an indicator dot on the Tasks tab points to the
            // newly finished task.
            if (toolbar != null && toolbar.CurrentTab != Toolbar.Tabs.Tasks)
            {
                toolbar.TabBar.GetTabButton(Toolbar.Tabs.Tasks).ShowIndicator();
            }
        }
    }

    private void OnTask_ProgressUpdated()
    {
        if (task != null && IsInstanceValid(this))
        {
            lblProgress.Text = task.GetProgressString();
            progressBar.Value = task.GetProgressPercent();
        }
    }

    private void OnRewardButton_Pressed()
    {
        // The effect is shown before CollectReward, at the button's global position, using the
        // task's reward type and amount.
        InGameUI.Current.ShowRewardEffect(task.RewardType, task.Reward, rewardButton.RectGlobalPosition);
        task.CollectReward();
        RewardCollected();
    }

    private void RewardCollected()
    {
        lblName.Text = "TASK_COMPLETED";
        tickIcon.Show();
        lblHint.Hide();
        progressBar.Hide();
        rewardDetails.Hide();
        rewardButton.Disabled = true;
    }

    public static TaskItemRect New(GameTasks.Task task)
    {
        // The task is set before the instance is added to the tree, so it is already there when
        // _Ready runs.
        var instance = Scene.Instance<TaskItemRect>();
        instance.task = task;
        return instance;
    }
}
