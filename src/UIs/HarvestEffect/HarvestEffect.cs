/*
 * Runs a one-shot animation of harvested item icons flying from a start point to the Stock or
 * Craft tab of the toolbar. `New` instances the scene and the caller adds it to the tree, so
 * `_Ready` fetches the tween and tab buttons before `ShowEffect` queues the flights. Each icon
 * drifts sideways, arcs to the tab and fades out, and the tab pulses in scale. A queued callback
 * then detaches and frees the effect.
 */
using Godot;

public class HarvestEffect : Control
{
    /// <summary>
    /// `Scene` is loaded from this path once, when the class is first used, and is shared by every
    /// instance.
    /// </summary>
    public static readonly string Path = "res://UIs/HarvestEffect/HarvestEffect.tscn";
    public static readonly PackedScene Scene = (PackedScene)GD.Load(Path);

    Control target;
    Control tabCraft;
    Control tabStock;
    Tween tween;
    TextureRect[] icons;

    public override void _Ready() 
    {
        tween = GetNode("Tween") as Tween;

        if(target == null)
            tabStock = Toolbar.Current.TabBar.GetTabButton(Toolbar.Tabs.Stock);

        if(tabCraft == null)
            tabCraft = Toolbar.Current.TabBar.GetTabButton(Toolbar.Tabs.Craft);

        // A z-index of 1 set through the visual server draws the effect above sibling canvas items
        // left at the default of 0.
        VisualServer.CanvasItemSetZIndex(GetCanvasItem(), 1);
    }

    /// <summary>
    /// Needs `_Ready` to have run. For icon i the start delay is `delay + 0.05 * i`: with `amount`
    /// 3 and `delay` 0 the icons start at 0, 0.05 and 0.10 s. An `amount` of 0 queues no tweens and
    /// no `RemoveEffect` callback.
    /// </summary>
    public void ShowEffect(int amount, Texture itemIcon, Vector2 startPos, bool isIngredient, Vector2 offset, float delay = 0)
    {
        icons = new TextureRect[amount];

        for(int i = 0; i < amount; i++)
        {
            NewIcon(itemIcon, i);
        }

        target = isIngredient ? tabCraft : tabStock;
        // The 15-pixel offset is applied to the icon's top-left corner; icons are 36 by 36, so the
        // icon's centre lands at the tab position plus 33.
        Vector2 targetPos = target.RectGlobalPosition + new Vector2(15, 15);
        startPos -= offset;

        foreach(var icon in icons)
        {
            icon.Modulate = Colors.White;
            // Only x is jittered, by up to 20 pixels either way, so the first 0.3 s tween moves
            // the icon sideways at the start height.
            Vector2 pos = new Vector2(startPos.x + Utils.NextRandFloat(-20, 20), startPos.y);

            tween.InterpolateProperty(
                icon,
                "rect_global_position",
                startPos,
                pos,
                0.3f,
                Tween.TransitionType.Sine,
                Tween.EaseType.Out,
                delay
                );

            // X and y run on separate tweens with different lengths (0.8 s and 1 s), which bends
            // the path into a curve instead of a straight line.
            tween.InterpolateProperty(
                icon,
                "rect_global_position:x",
                pos.x,
                targetPos.x,
                0.8f,
                Tween.TransitionType.Cubic,
                Tween.EaseType.InOut,
                0.15f + delay
                );

            tween.InterpolateProperty(
                icon,
                "rect_global_position:y",
                pos.y,
                targetPos.y,
                1f,
                Tween.TransitionType.Cubic,
                Tween.EaseType.InOut,
                0.15f + delay
                );

            tween.InterpolateProperty(
                icon,
                "modulate",
                Colors.White,
                Colors.Transparent,
                0.2f,
                Tween.TransitionType.Linear,
                Tween.EaseType.InOut,
                0.8f + delay
                );

            // The tab grows to 1.1 and shrinks back to 1.0 over 0.1 s each, timed to the icon's
            // fade, so each icon's arrival gives the tab one pulse.
            tween.InterpolateProperty(
                target,
                "rect_scale",
                new Vector2(1.0f, 1.0f),
                new Vector2(1.1f, 1.1f),
                0.1f,
                Tween.TransitionType.Linear,
                Tween.EaseType.InOut,
                0.85f + delay
                );

            tween.InterpolateProperty(
                target,
                "rect_scale",
                new Vector2(1.1f, 1.1f),
                new Vector2(1.0f, 1.0f),
                0.1f,
                Tween.TransitionType.Linear,
                Tween.EaseType.InOut,
                0.95f + delay
                );

            // One callback is queued for each icon. The first fires at `2.0 + delay`, well after
            // the last fade ends; with 3 icons that fade ends at 1.1 s.
            tween.InterpolateCallback(
                this,
                2.0f + delay,
                "RemoveEffect"
            );

            delay += 0.05f;
        }

        Audio.AudioManager.Play("Upgrade");
        tween.Start();
    }

    void NewIcon(Texture texture, int index)
    {
        var trect = new TextureRect
        {
            Texture = texture,
            Expand = true,
            RectSize = new Vector2(36, 36),
            RectPivotOffset = new Vector2(18, 18),
            StretchMode = TextureRect.StretchModeEnum.KeepAspectCentered
        };
        // Icons start transparent and off to the top-left; `ShowEffect` sets them to white before
        // queuing their tweens.
        trect.Modulate = Colors.Transparent;

        AddChild(trect);
        trect.RectPosition = new Vector2(-50, -50);
        icons[index] = trect;
    }

    public void RemoveEffect()
    {
        GetParent()?.RemoveChild(this);
        QueueFree();
    }

    public static HarvestEffect New()
    {
        return Scene.Instance<HarvestEffect>();
    }
}
