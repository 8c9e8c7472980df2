/*
 * Shows one price tile per entry of ItemList.Items in a grid, with a footer counting down to the
 * next price refresh. _Ready fills the grid once, Refresh clears and rebuilds it, and SetTime only
 * rewrites the footer from a TimeSpan the caller supplies.
 */
using Godot;
using System;

public sealed class MarketDialog : BaseDialog
{
    private Label lblTime;
    private GridContainer items;

    public override void _Ready()
    {
        base._Ready();

        lblTime = this.ContentGetNode<Label>("VBox/Footer/HBox/LabelTime");
        items = this.ContentGetNode<GridContainer>("VBox/ItemContainer/Scroll/Items");

        LoadItems();
    }

    public void Refresh()
    {
        items.RemoveAllChild();
        LoadItems();
    }

    public void SetTime(TimeSpan timeLeft)
    {
        lblTime.Text = String.Format(TranslationServer.Translate("PRICES_REFRESH_TIMER"), timeLeft.FormattedTimeSpan());
    }

    private void LoadItems()
    {
        foreach(var item in ItemList.Items)
        {
            ItemPriceRect rect = ItemPriceRect.New();
            items.AddChild(rect);
            rect.SetItem(item);
        }
    }

    private void OnCloseButton_Pressed()
    {
        HideDialog();
    }
}
