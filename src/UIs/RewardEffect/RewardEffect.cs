/*
 * Flying reward animation: five icons burst from a start point, arc to the matching status-bar
 * icon, fade out and pulse that icon, and for cash or tickets the amount is added to the status
 * bar display. It is created with New and must enter the tree so _Ready finds its icons and the
 * status bar targets. ShowEffect then queues the whole sequence on one tween.
 */
using Audio;
using Godot;

public sealed class RewardEffect : Control
{
    public static readonly string Path = "res://UIs/RewardEffect/RewardEffect.tscn";
    public static readonly PackedScene Scene = GD.Load<PackedScene>(Path);

    private static readonly Texture XpIconTexture = GD.Load<Texture>("res://UIs/TabPages/Tasks/TaskItemRect/Level.png");
    private static readonly Texture CashIconTexture = GD.Load<Texture>("res://UIs/StatusBar/Textures/CashIcon.png");
    private static readonly Texture TicketIconTexture = GD.Load<Texture>("res://UIs/StatusBar/Textures/GoldenTicket.png");

    private Tween tween;
    private TextureRect[] rewardIcons;
    private Control cashIcon, ticketIcon, xpIcon;

    /// <summary>
    /// Kept for UpdateValue, which runs later from a tween callback.
    /// </summary>
    int amount;
    GameTasks.RewardType type;

    public override void _Ready()
    {
        tween = GetNode<Tween>("Tween");
        rewardIcons = new[] {
            GetNode<TextureRect>("Reward1"),
            GetNode<TextureRect>("Reward2"),
            GetNode<TextureRect>("Reward3"),
            GetNode<TextureRect>("Reward4"),
            GetNode<TextureRect>("Reward5")
        };

        cashIcon = InGameUI.StatusBar.GetNode<Control>("HBox/CashDisplay/HBox/IconOffset/Icon");
        ticketIcon = InGameUI.StatusBar.GetNode<Control>("HBox/TicketDisplay/HBox/IconOffset/Icon");
        xpIcon = InGameUI.StatusBar.GetNode<Control>("HBox/LevelDisplay/HBox/IconOffset/Icon");

        VisualServer.CanvasItemSetZIndex(GetCanvasItem(), 1);
    }

    public void ShowEffect(GameTasks.RewardType type, int amount, in Vector2 startPos, float delay = 0f)
    {
        this.type = type;
        this.amount = amount;

        Control toIcon;
        switch (type)
        {
            case GameTasks.RewardType.Cash:
                toIcon = cashIcon;
                SetIcon(CashIconTexture);
                break;

            case GameTasks.RewardType.Tickets:
                toIcon = ticketIcon;
                SetIcon(TicketIconTexture);
                break;

            // Any reward type other than cash or tickets flies to the level icon with the XP
            // texture.
            default:
                toIcon = xpIcon;
                SetIcon(XpIconTexture);
                break;
        }

        Vector2 toPos = toIcon.RectGlobalPosition;
        // Scheduled once with the first icon's delay, so the value changes when the first icon
        // lands.
        tween.InterpolateCallback(this, 1f + delay, nameof(UpdateValue));
        foreach (TextureRect icon in rewardIcons)
        {
            icon.Modulate = Colors.White;
            // The burst point is up to 40 px left or right of the start and up to 40 px below it.
            Vector2 midPos = new Vector2(startPos.x + Utils.NextRandFloat(-40, 40), startPos.y + Utils.NextRandFloat(0, 40));
            tween.InterpolateProperty(icon, "rect_global_position", startPos, midPos, 0.3f, Tween.TransitionType.Sine, Tween.EaseType.Out, delay);
            // X takes 0.8 s and Y takes 1.0 s, so the icon curves instead of flying straight.
            tween.InterpolateProperty(icon, "rect_global_position:x", midPos.x, toPos.x, 0.8f, Tween.TransitionType.Cubic, Tween.EaseType.InOut, 0.30f + delay);
            tween.InterpolateProperty(icon, "rect_global_position:y", midPos.y, toPos.y, 1.0f, Tween.TransitionType.Cubic, Tween.EaseType.InOut, 0.30f + delay);
            // The fade starts at 0.95 s, just before the pulse on the target icon at 1.0 s.
            tween.InterpolateProperty(icon, "modulate", Colors.White, Colors.Transparent, 0.20f, Tween.TransitionType.Linear, Tween.EaseType.InOut, 0.95f + delay);
            tween.InterpolateProperty(toIcon, "rect_scale", new Vector2(1f, 1f), new Vector2(1.1f, 1.1f), 0.1f,
                Tween.TransitionType.Linear, Tween.EaseType.InOut, 1f + delay);
            tween.InterpolateProperty(toIcon, "rect_scale", new Vector2(1.1f, 1.1f), new Vector2(1f, 1f), 0.1f,
                Tween.TransitionType.Linear, Tween.EaseType.InOut, 1.1f + delay);

            tween.InterpolateCallback(this, 2f + delay, nameof(RemoveEffect));

            // Staggers the icons: with delay 0 they start at 0, 0.05, 0.1, 0.15 and 0.2 s.
            delay += 0.05f;
        }

        AudioManager.Play("Upgrade");

        tween.Start();
    }

    private void SetIcon(Texture icon)
    {
        foreach (TextureRect rect in rewardIcons)
        {
            rect.Texture = icon;
        }
    }

    private void UpdateValue()
    {
        // XP has no case, so only cash and tickets change the status bar here.
        switch (type)
        {
            case GameTasks.RewardType.Cash:
                InGameUI.StatusBar.UpdateCashBy(amount);
                break;

            case GameTasks.RewardType.Tickets:
                InGameUI.StatusBar.UpdateTicketBy(amount);
                break;
        }
    }

    #region Methods

    public void RemoveEffect()
    {
        // Detaches first so the effect leaves its parent at once instead of at the end of the
        // frame.
        GetParent()?.RemoveChild(this);
        QueueFree();
    }

    #endregion Methods

    #region StaticMethods

    public static RewardEffect New()
    {
        return Scene.Instance<RewardEffect>();
    }

    #endregion StaticMethods
}
