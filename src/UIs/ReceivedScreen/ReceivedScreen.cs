/*
 * Full-screen panel that shows the items and XP from a received order or a reward. Display fills
 * the item slots across two rows, then plays a chain of animations (Display, BoxOpen, ListItems,
 * ShowButton), each started when the previous one finishes. Tapping the screen skips ahead within
 * the current animation, and OK hides the panel.
 */
using Godot;
using System;
using System.Linq;
using System.Collections.Generic;

public sealed class ReceivedScreen : Panel
{
    /// <summary>
    /// itemCount is the number of items listed; count is the next item to reveal and is reset to 1
    /// by Display.
    /// </summary>
    private int itemCount;
    private int count;

    private Label lblOverCount;
    private Label lblTitle;
    private Label lblXp;

    private HBoxContainer row1;
    private HBoxContainer row2;

    private Control itemsRect;
    private Control item10Rect;

    private AnimationPlayer animationPlayer;
    private AudioStreamPlayer itemPop;

    public override void _Ready()
    {
        row1 = GetNode<HBoxContainer>("Content/Row1");
        row2 = GetNode<HBoxContainer>("Content/Row2");

        itemsRect = GetNode<Control>("Content/Row2/Items");
        item10Rect = GetNode<Control>("Content/Row2/Item10");

        lblXp = GetNode<Label>("Content/XpReward/Text");
        lblTitle = GetNode<Label>("Content/TitleBar/Title");
        lblOverCount = GetNode<Label>("Content/Row2/Items/Count");

        animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer");
        itemPop = GetNode<AudioStreamPlayer>("ItemPop");

        VisualServer.CanvasItemSetZIndex(GetCanvasItem(), 1);
    }

    /// <summary>
    /// Plays the pop sound once per item: with 3 items, the calls at count 1, 2 and 3 pop and move
    /// count to 4, and the next call jumps the animation forward 1.1 s.
    /// </summary>
    public void ItemDisplayed()
    {
        if (count <= itemCount)
        {
            ++count;
            itemPop.Play(0.026f);
        }
        else
        {
            animationPlayer.Advance(1.1f);
        }
    }

    #region Methods

    public void Display(KeyValuePair<string, int>[] items, int exp)
    {
        lblTitle.Text = "RECEIVED";
        lblXp.Text = exp.ToString();

        ListItem(QueryItems(items).ToList());
        Display();
    }

    public void DisplayRewarded(List<(Item item, int quantity)> items, int exp)
    {
        lblTitle.Text = "REWARD";
        lblXp.Text = exp.ToString();

        ListItem(items);
        Display();
    }

    private void Display()
    {
        Show();
        count = 1;

        animationPlayer.Play("Display");
    }

    private IEnumerable<(Item item, int quantity)> QueryItems(KeyValuePair<string, int>[] items)
    {
        foreach (var kv in items)
        {
            // Each name is looked up through ItemList.Get to build the same pairs that
            // DisplayRewarded receives.
            yield return (ItemList.Get(kv.Key), kv.Value);
        }
    }

    private void ListItem(List<(Item item, int quantity)> items)
    {
        itemCount = items.Count;

        // Counts slots over both rows in order; this local shadows the count field.
        int count = 0;
        foreach (var list in new[] { row1.GetChildren(), row2.GetChildren() })
        {
            foreach (Control child in list)
            {
                count++;
                child.Modulate = Colors.Transparent;
                // Slot n gets item n when it is an ItemReceivedRect; any other child, or any
                // unused slot, is hidden.
                if (count <= items.Count)
                {
                    if (child is ItemReceivedRect rect)
                    {
                        child.Show();
                        var (item, quantity) = items[count - 1];
                        rect.SetItem(item, quantity);
                        continue;
                    }
                }
                child.Hide();
            }
        }

        // With more than ten items, the tenth slot becomes a "+N" tile for the rest: 14 items give
        // "+5", covering items 10 to 14.
        if (items.Count > 10)
        {
            int overItem = items.Count - 9;
            lblOverCount.Text = "+" + overItem;

            itemsRect.Show();
            item10Rect.Hide();
        }
    }

    #endregion Methods

    #region Signals

    private void OnScreenButton_Pressed()
    {
        // Advance moves forward by the given seconds from the current position, so each case jumps
        // ahead to or past a reveal point.
        switch (animationPlayer.CurrentAnimation)
        {
            case "BoxOpen":
                animationPlayer.Advance(0.9231f);
                break;

            case "ListItems":
                if (animationPlayer.CurrentAnimationPosition < 0.6f)
                    animationPlayer.Advance(0.6f);
                else if (animationPlayer.CurrentAnimationPosition < 1.1f)
                    animationPlayer.Advance(1.1f);
                break;

            case "ShowButton":
                if (animationPlayer.CurrentAnimationPosition < 0.25f)
                    animationPlayer.Advance(0.25f);
                break;
        }
    }

    private void OnOkButton_Pressed()
    {
        Hide();
    }

    private void OnAnimationPlayer_AnimationFinished(string animName)
    {
        switch (animName)
        {
            case "Display":
                animationPlayer.Play("BoxOpen");
                break;

            case "BoxOpen":
                animationPlayer.Play("ListItems");
                break;

            case "ListItems":
                animationPlayer.Play("ShowButton");
                break;
        }
    }

    #endregion Signals
}
