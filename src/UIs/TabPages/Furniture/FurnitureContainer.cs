/*
 * Lists the inventory's furniture as one FurnitureDisplay card per type and level, and wires each
 * card's hold and release events to the owning TabPageFurniture. Cards are rebuilt on each
 * inventory change, but only while the level status is Closed. When the shop opens, Closed clears
 * the cards and shows the close-shop panel instead.
 */
using Godot;

public sealed class FurnitureContainer : HBoxContainer
{
    private static readonly PackedScene FurnitureDisplayScene = GD.Load<PackedScene>(FurnitureDisplay.Path);

    private TabPageFurniture tabPageFurniture;

    private MarginContainer panelNoItem;

    private MarginContainer panelCloseShop;

    private LevelManager.Status State => LevelManager.Current.State;

    public override void _Ready()
    {
        panelNoItem = GetNode<MarginContainer>("NoItemPanel");
        panelCloseShop = GetNode<MarginContainer>("CloseShopPanel");

        tabPageFurniture = GetOwner<TabPageFurniture>();
        Game.Inventory.FurnitureChanged += OnFurnitureChanged;
        if (State == LevelManager.Status.Closed)
        {
            LoadFurnitures();
            panelCloseShop.Hide();
        }
    }

    public void Closed()
    {
        ClearChild();
        panelNoItem.Hide();
        panelCloseShop.Show();
    }

    public void ReloadFurnitures()
    {
        panelCloseShop.Hide();

        OnFurnitureChanged();
    }

    private void OnFurnitureChanged()
    {
        if (State == LevelManager.Status.Closed)
        {
            ClearChild();
            LoadFurnitures();
        }
    }

    private void ClearChild()
    {
        // Starts at index 2 so the first two children are kept. QueueFree removes nodes only at
        // frame end, so the count does not shrink during the loop.
        for (var c = 2; c < GetChildCount(); c++) GetChild(c).QueueFree();
    }

    public void LoadFurnitures()
    {
        foreach (var (typeName, value) in Game.Inventory.Furniture)
        {
            // Each level of a type gets its own card; for example, a type held at levels 1 and 3
            // yields two cards.
            foreach (var (level, furnitureQty) in value)
            {
                var display = FurnitureDisplayScene.Instance<FurnitureDisplay>();
                // AddChild comes before SetFurniture because the card finds its labels in _Ready.
                AddChild(display);
                display.Holding += tabPageFurniture.OnFurniture_Holding;
                display.Released += tabPageFurniture.OnFurniture_Released;
                display.SetFurniture(FurnitureList.Get(typeName), level, furnitureQty);
            }
        }

        panelNoItem.Visible = GetChildCount() < 3;
    }

    public void OnItem_Remove()
    {
        // Runs after a card has left the tree, so a count under three means only the two kept
        // children remain.
        if (State == LevelManager.Status.Closed && GetChildCount() < 3)
        {
            panelNoItem.Show();
        }
    }
}
