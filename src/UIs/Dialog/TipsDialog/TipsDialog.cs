/*
 * Steps through short tip texts for one of four tutorial sections while a horizontal strip scrolls
 * in step. ShowDialog(section) shows only that section's node, picks its text list and resets to
 * the first tip. Each Next press advances the text and the scroll, and the press after the last
 * tip sets IsCompleted and closes the dialog.
 */
using Godot;

public sealed class TipsDialog : BaseDialog
{
    public bool IsCompleted { get; private set; }

    private Tween tween;
    private Label lblDesc;
    private Label lblTitle;
    private ScrollContainer tipsScroll;
    private Control secControl;
    private Control secRestock;
    private Control secFurniture;
    private Control secBuyItem;
    private string[] currentDesc;

    /// <summary>
    /// Each array holds one text per tip page, so its length sets how many Next presses a section
    /// takes.
    /// </summary>
    private readonly string[] controlDescription = new string[]
    {
            "ROTATE_VIEW",
            "PINCH_ZOOM"
    };
    private readonly string[] furnitureDescription = new string[]
    {
            "DRAG_FURNITURE",
            "DRAG_SHELF"
    };

    private readonly string[] buyItemDescription = new string[]
    {
            "Tap once on the item icon, then tap the Buy button.",
            "Tap Add to Cart.\n[1] Increase quantity. [2] Decrease quantity.",
            "[1] Tap the Cart button. [2] Buy it."
    };

    private readonly string[] restockDescription = new string[]
    {
        "RESTOCK_SLOT"
    };

    public override void _Ready()
    {
        base._Ready();

        tween = GetNode<Tween>("Tween");

        lblDesc = this.ContentGetNode<Label>("VBox/Description/Label");
        lblTitle = this.ContentGetNode<Label>("VBox/TitleBar/Label");
        tipsScroll = this.ContentGetNode<ScrollContainer>("VBox/Tips");
        secControl = this.ContentGetNode<Control>("VBox/Tips/Section/Control");
        secRestock = this.ContentGetNode<Control>("VBox/Tips/Section/Restock");
        secFurniture = this.ContentGetNode<Control>("VBox/Tips/Section/Furniture");
        secBuyItem = this.ContentGetNode<Control>("VBox/Tips/Section/BuyItem");
    }

    public void ShowDialog(string section)
    {
        IsCompleted = false;

        // An unrecognised section changes no visibility and keeps the text list from the previous
        // call.
        switch (section)
        {
            case "Control":
                secRestock.Hide();
                secFurniture.Hide();
                secBuyItem.Hide();
                secControl.Show();
                currentDesc = controlDescription;
                break;

            case "Furniture":
                secControl.Hide();
                secRestock.Hide();
                secBuyItem.Hide();
                secFurniture.Show();
                currentDesc = furnitureDescription;
                break;

            case "BuyItem":
                secControl.Hide();
                secRestock.Hide();
                secFurniture.Hide();
                secBuyItem.Show();
                currentDesc = buyItemDescription;
                break;

            case "Restock":
                secControl.Hide();
                secFurniture.Hide();
                secBuyItem.Hide();
                secRestock.Show();
                currentDesc = restockDescription;
                break;
        }

        // The index, scroll and text restart at the first tip on every showing.
        tipIndex = 0;
        tipsScroll.ScrollHorizontal = 0;
        lblDesc.Text = currentDesc[0];
        ShowDialog();
    }

    private int tipIndex;

    private void OnNextButton_Pressed()
    {
        // With 3 tips, presses move the index from 0 to 1 to 2, and the third press sets
        // IsCompleted and hides the dialog.
        if (tipIndex < currentDesc.Length - 1)
        {
            tipIndex++;
            lblDesc.Text = currentDesc[tipIndex];
            TweenNext();
        }
        else
        {
            IsCompleted = true;
            HideDialog();
        }
    }

    private void TweenNext()
    {
        // Each tip page is 386 px wide, so tip 2 scrolls to 772 over 0.35 s, starting from the
        // current position because the start value is null.
        tween.InterpolateProperty(tipsScroll, "scroll_horizontal", null, tipIndex * 386f, 0.35f, Tween.TransitionType.Cubic, Tween.EaseType.InOut, 0);
        tween.Start();
    }
}
