/*
 * Shop list of every furniture type, each shown as an ItemRectFurniture. An item is locked while
 * its unlock level is above the player's level, and a header counts the unlocked items. The list
 * is rebuilt whenever the player's level changes. A buy button opens the furniture purchase
 * dialog. After a purchase, an icon flies from the dialog to the toolbar's Furniture tab button,
 * which then pulses.
 */
using Godot;

public sealed class FurnitureShop : ScrollContainer
{
    private GridContainer unlockedList;
    private TextureRect itemIcon;

    private Tween tween;
    private TabButton target;
    private Label lblUnlocked;

    public override void _Ready()
    {
        lblUnlocked = GetNode<Label>("VBox/UnlockedSection/Margin/Content/Label");
        unlockedList = GetNode<GridContainer>("VBox/Unlocked");

        tween = GetParent().GetNode<Tween>("Tween");

        itemIcon = GetParent().GetNode<TextureRect>("IconPreview/Item");
        // Top-level lets the icon be placed in global coordinates regardless of its parent's
        // layout, and z index 1 draws it above sibling controls.
        itemIcon.SetAsToplevel(true);
        VisualServer.CanvasItemSetZIndex(itemIcon.GetCanvasItem(), 1);

        Game.PlayerInfo.LevelChanged += OnLevelChanged;

        // Deferred so the tab button and the purchase dialog are looked up only after the current
        // ready pass finishes.
        CallDeferred(nameof(AfterReady));
    }

    private void LoadFurnitures()
    {
        var qty = 0;

        unlockedList.RemoveAllChild();

        foreach (var furniture in FurnitureList.FurnitureDict.Values)
        {
            var item = ItemRectFurniture.New(furniture.TypeName);
            item.IsLocked = furniture.UnlockLevel > Game.PlayerInfo.Level;
            qty += item.IsLocked ? 0 : 1;
            unlockedList.AddChild(item);
            item.BuyButtonPressed += OnItemRect_BuyButtonPressed;
        }

        // For example, 4 of 12 types unlocked shows the translated word followed by (4/12).
        lblUnlocked.Text = $"{TranslationServer.Translate("UNLOCKED")} ({qty}/{FurnitureList.Count})";
    }

    private void AfterReady()
    {
        target = Toolbar.Current.TabBar.GetTabButton(Toolbar.Tabs.Furniture);
        InGameUI.FurniturePurchaseDialog.Purchased += OnFurniturePurchaseDialog_Purchased;
    }

    private void OnFurniturePurchaseDialog_Purchased(Texture icon, Vector2 iconPosition)
    {
        itemIcon.RectScale = Vector2.One;
        itemIcon.Texture = icon;
        itemIcon.Show();

        TweenItemIcon(iconPosition + new Vector2(50, 50));
    }

    private void OnLevelChanged(float level)
    {
        LoadFurnitures();
    }

    private void OnItemRect_BuyButtonPressed(string furnitureType, ItemRectFurniture rect)
    {
        var metaData = FurnitureList.Get(furnitureType);
        if (metaData.TypeName == "ERROR") return;
        InGameUI.FurniturePurchaseDialog.ShowDialog(metaData);
    }

    private void OnBackButton_Pressed()
    {
        Toolbar.Current.ShowHalf();
    }

    private void TweenItemIcon(Vector2 startPos)
    {
        tween.InterpolateProperty(itemIcon, "rect_global_position:x",
            startPos.x, target.RectGlobalPosition.x + 20, 0.4f,
            Tween.TransitionType.Sine, Tween.EaseType.Out);
        tween.InterpolateProperty(itemIcon, "rect_global_position:y",
            startPos.y, target.RectGlobalPosition.y + 20, 0.4f,
            Tween.TransitionType.Back, Tween.EaseType.In);
        tween.InterpolateProperty(itemIcon, "rect_scale",
            Vector2.One, new Vector2(0.4f, 0.4f), 0.2f,
            Tween.TransitionType.Linear, Tween.EaseType.InOut, 0.2f);
        tween.InterpolateCallback(itemIcon, 0.41f, "hide");

        tween.InterpolateProperty(target.IconRect, "rect_scale",
            null, new Vector2(1.1f, 1.1f), 0.2f,
            Tween.TransitionType.Sine, Tween.EaseType.Out, 0.35f);
        tween.InterpolateProperty(target.IconRect, "rect_scale",
            null, Vector2.One, 0.2f,
            Tween.TransitionType.Sine, Tween.EaseType.In, 0.55f);

        tween.Start();
    }
}
