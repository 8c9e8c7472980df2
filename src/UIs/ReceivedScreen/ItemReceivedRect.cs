/*
 * Shows one received item's icon and count in the Icon and Count children, which _Ready caches and
 * SetItem then fills.
 */
using Godot;

public sealed class ItemReceivedRect : TextureRect
{
    private Label lblCount;
    private TextureRect icon;

    public override void _Ready()
    {
        lblCount = GetNode<Label>("Count");
        icon = GetNode<TextureRect>("Icon");
    }

    public void SetItem(Item item, int count)
    {
        // Custom-tagged items show the bare count; all others show "x" followed by count times
        // Item.MinPurchase.
        lblCount.Text = item.Tag.HasFlag(Item.Tags.Custom) ? count.ToString() : "x" + (count * Item.MinPurchase);
        icon.Texture = item.Icon;
    }
}
