/*
 * Lets the player choose how many units of a recipe to craft from up to three ingredients, then
 * crafts them. itemsAmount holds, for each distinct ingredient, what would remain in stock after
 * the chosen units. Plus takes one of each ingredient from it and minus gives one back, and a hold
 * timer repeats these steps while a button is held. Confirming subtracts unit of each ingredient
 * from the inventory and adds unit times baseAmount of the result.
 */
using Godot;
using System.Collections.Generic;

public sealed class CraftingDialog : BaseDialog
{
  private int unit = 1;
  private int baseAmount;
  private int holdCounter;
  private Item item1;
  private Item item2;
  private Item item3;
  private Item result;
  private bool dialogEnded = true;
  private Timer holdTimer;
  /// <summary>
  /// Keyed by item, so an ingredient listed in two slots shares one count and loses two per unit.
  /// </summary>
  private Dictionary<Item, int> itemsAmount;
  private Label lblItem1;
  private Label lblItem2;
  private Label lblItem3;
  private Label lblResult;
  private Label lblResultName;
  private Label lblUnit;
  private TextureRect item1Icon;
  private TextureRect item2Icon;
  private TextureRect item3Icon;
  private TextureRect itemResultIcon;
  private ToolboxButton btnConfirm;

  private bool minusBtnDown;
  private bool plusBtnDown;

  public override void _Ready()
  {
    base._Ready();
    itemsAmount = new Dictionary<Item, int>();
    lblUnit = ContentGetNode<Label>("VBox/ItemCount/HBox/Frame/LabelQuantity");
    lblItem1 = ContentGetNode<Label>("VBox/ContentMargin/Content/Materials/Item1/Count");
    lblItem2 = ContentGetNode<Label>("VBox/ContentMargin/Content/Materials/Item2/Count");
    lblItem3 = ContentGetNode<Label>("VBox/ContentMargin/Content/Materials/Item3/Count");
    lblResult = ContentGetNode<Label>("VBox/ContentMargin/Content/Result/Count");
    lblResultName = ContentGetNode<Label>("VBox/ContentMargin/Content/ItemName");
    item1Icon = ContentGetNode<TextureRect>("VBox/ContentMargin/Content/Materials/Item1/Icon");
    item2Icon = ContentGetNode<TextureRect>("VBox/ContentMargin/Content/Materials/Item2/Icon");
    item3Icon = ContentGetNode<TextureRect>("VBox/ContentMargin/Content/Materials/Item3/Icon");
    itemResultIcon = ContentGetNode<TextureRect>("VBox/ContentMargin/Content/Result/Icon");
    btnConfirm = ContentGetNode<ToolboxButton>("VBox/CraftButton");
    holdTimer = GetNode<Timer>("HoldTimer");
  }

  public void ShowDialog(Item item1, Item item2, Item item3, Item result, int baseAmount)
  {
    this.item1 = item1;
    this.item2 = item2;
    this.item3 = item3;
    this.result = result;
    this.baseAmount = baseAmount;
    item1Icon.Texture = item1.Icon;
    item2Icon.Texture = item2.Icon;
    item3Icon.Texture = item3.Icon;
    itemResultIcon.Texture = result.Icon;
    lblResultName.Text = result.Name;
    lblItem2.Visible = item2 != Item.NoItem;
    lblItem3.Visible = item3 != Item.NoItem;
    itemsAmount.Clear();
    // TryAdd keeps the first entry when two slots name the same item.
    itemsAmount.TryAdd(item1, GetItemCount(item1));
    itemsAmount.TryAdd(item2, GetItemCount(item2));
    itemsAmount.TryAdd(item3, GetItemCount(item3));
    // Starting at zero and then calling the plus handler selects 1 unit when stock allows it.
    // Otherwise unit stays at 0, which leaves the craft button disabled.
    unit = 0;
    dialogEnded = false;
    OnPlusButton_Pressed();
    UpdateContent();
    base.ShowDialog();
  }

  private void UpdateContent()
  {
    lblResult.Text = "x" + (baseAmount * unit).ToString();
    lblItem1.Text = "x" + TryGetItemAmount(item1).ToString();
    lblItem2.Text = "x" + TryGetItemAmount(item2).ToString();
    lblItem3.Text = "x" + TryGetItemAmount(item3).ToString();
    lblUnit.Text = unit.ToString();
    btnConfirm.Disabled = unit <= 0;
  }

  private int GetItemCount(Item item)
  {
    // Crops are counted in the material stock and everything else in the item stock. UseItem takes
    // them from the same two places.
    if (item.Tag.HasFlag(Item.Tags.Crops))
    {
      return Game.Inventory.GetMaterialQuantity(item.Name);
    }
    return Game.Inventory.GetItemQuantity(item.Name);
  }

  private int TryGetItemAmount(Item item)
  {
    return itemsAmount.TryGetValue(item, out int count) ? count : 0;
  }

  private void OnCloseButton_Pressed()
  {
    itemsAmount.Clear();
    HideDialog();
  }

  private void OnMinusButton_Pressed()
  {
    if (unit > 0)
    {
      unit--;
      AddItem(item1);
      AddItem(item2);
      AddItem(item3);
      UpdateContent();
    }
  }

  private void OnMinusButton_Up()
  {
    holdCounter = 0;
    minusBtnDown = false;
    holdTimer.Stop();
  }

  private void OnMinusButton_Down()
  {
    minusBtnDown = true;
    holdTimer.Start();
  }

  private void OnPlusButton_Pressed()
  {
    if (TryCraft())
    {
      unit++;
      MinusItemAmount(item1, itemsAmount);
      MinusItemAmount(item2, itemsAmount);
      MinusItemAmount(item3, itemsAmount);
      UpdateContent();
    }
  }

  private void OnPlusButton_Up()
  {
    holdCounter = 0;
    plusBtnDown = false;
    holdTimer.Stop();
  }

  private void OnPlusButton_Down()
  {
    plusBtnDown = true;
    holdTimer.Start();
  }

  private bool TryCraft()
  {
    // One more unit is tried on a copy, so itemsAmount is left untouched when stock falls short.
    // For example, with flour 3 and sugar 1 remaining, the copy goes to 2 and -1, so this returns
    // false.
    Dictionary<Item, int> remaining = new Dictionary<Item, int>(itemsAmount);
    MinusItemAmount(item1, remaining);
    MinusItemAmount(item2, remaining);
    MinusItemAmount(item3, remaining);
    foreach (var count in remaining.Values)
    {
      if (count < 0)
      {
        return false;
      }
    }
    return true;
  }

  private void MinusItemAmount(Item item, Dictionary<Item, int> dict)
  {
    // NoItem slots are skipped and cost nothing.
    if (item != null && item != Item.NoItem && dict.ContainsKey(item))
    {
      dict[item] -= 1;
    }
  }

  private void AddItem(Item item)
  {
    if (item != null && itemsAmount.ContainsKey(item))
    {
      itemsAmount[item] += 1;
    }
  }

  private void OnHoldTimer_Timeout()
  {
    // The first three timeouts only count up, so a short press does not repeat. From the fourth
    // timeout on, each one steps once and plays the click, until button release resets the
    // counter.
    if (holdCounter++ < 3) return;
    if (minusBtnDown)
    {
      OnMinusButton_Pressed();
    }
    else if (plusBtnDown)
    {
      OnPlusButton_Pressed();
    }
    Audio.AudioManager.Play("ButtonPop");
  }

  private void OnCraftButton_Pressed()
  {
    // dialogEnded is cleared only by ShowDialog, so a second press before the dialog closes crafts
    // nothing.
    if (!dialogEnded)
    {
      dialogEnded = true;
      UseItem(item1, unit);
      UseItem(item2, unit);
      UseItem(item3, unit);
      int addAmount = unit * baseAmount;
      Game.Inventory.AddItemQuantity(result.Name, addAmount);
      // The effect shows at most 20 icons, however much is made.
      InGameUI.Current.ShowHarvestEffect(
        amount: Mathf.Min(addAmount, 20),
        icon: result.Icon,
        startPos: itemResultIcon.RectGlobalPosition,
        isIngredient: false,
        offset: Vector2.Zero
      );
      HideDialog();
    }
  }

  private void UseItem(Item item, int amount)
  {
    if(item.Tag.HasFlag(Item.Tags.Crops))
    {
      Game.Inventory.AddMaterialQuantity(item.Name, -amount);
    }
    else if (item != Item.NoItem)
    {
      Game.Inventory.AddItemQuantity(item.Name, -amount);
    }
  }
}
