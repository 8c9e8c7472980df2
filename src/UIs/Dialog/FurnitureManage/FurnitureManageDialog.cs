/*
 * Lists the furniture held in the inventory as a grid of FurnitureManageRect cells, rebuilding the
 * grid on every ShowDialog.
 */
using Godot;

public sealed class FurnitureManageDialog : BaseDialog
{
  private Label emptyHint;
  private GridContainer gridContainer;

  public override void _Ready()
  {
    base._Ready();
    emptyHint = ContentGetNode<Label>("VBox/ItemContainer/Scroll/Margin/EmptyHint");
    gridContainer = ContentGetNode<GridContainer>("VBox/ItemContainer/Scroll/Margin/Furnitures");
  }

  public void ShowDialog()
  {
    LoadItems();
    base.ShowDialog();
  }

  public void LoadItems()
  {
    gridContainer.RemoveAllChild();

    foreach (var kvp in Game.Inventory.Furniture)
    {
      string type = kvp.Key;
      // Adds one cell per type and level pair, showing that pair's quantity.
      foreach (var (level, quantity) in kvp.Value)
      {
        var rect = FurnitureManageRect.New();
        gridContainer.AddChild(rect);
        rect.SetFurniture(type, level, quantity);
      }
    }

    // The empty hint shows only when the loops added no cell.
    emptyHint.Visible = gridContainer.GetChildCount() <= 0;
  }

  private void OnCloseButton_Pressed()
  {
    HideDialog();
  }
}
