/*
 * Offers a cash upgrade of one furniture piece by one level. It shows the name, level, cost and
 * each item slot's current size alongside the size the upgrade would add. ShowDialog enables the
 * button only when the player can pay and the furniture is below max level. Pressing the button
 * pays, raises the level, raises Upgraded and closes the dialog, then records the task, shows a
 * flyout and plays a sound.
 */
using System;
using Godot;

public sealed class UpgradeDialog : BaseDialog
{
    public event Action Upgraded;

    private Label labelName;
    private Label labelCost;
    private TextureRect icon;
    private Furniture furniture;
    private ToolboxButton upgradeButton;
    private NinePatchRect slotEmpty;
    /// <summary>
    /// Four slot rows; furniture with more than four slots shows only the first four.
    /// </summary>
    private NinePatchRect[] slotUpdateInfos = new NinePatchRect[4];
    private int upgradeCost;

    public override void _Ready()
    {
        base._Ready();

        labelName = this.ContentGetNode<Label>("VBox/Title/LabelName");
        labelCost = this.ContentGetNode<Label>("VBox/UpgradeButton/Cost/Label");
        icon = this.ContentGetNode<TextureRect>("VBox/Title/Frame/ItemIcon");
        upgradeButton = this.ContentGetNode<ToolboxButton>("VBox/UpgradeButton");

        slotUpdateInfos[0] = this.ContentGetNode<NinePatchRect>("VBox/Slot1");
        slotUpdateInfos[1] = this.ContentGetNode<NinePatchRect>("VBox/Slot2");
        slotUpdateInfos[2] = this.ContentGetNode<NinePatchRect>("VBox/Slot3");
        slotUpdateInfos[3] = this.ContentGetNode<NinePatchRect>("VBox/Slot4");
        slotEmpty = this.ContentGetNode<NinePatchRect>("VBox/SlotEmpty");
    }

    public void ShowDialog(Furniture furniture)
    {
        string NextLevel()
        {
            if (!furniture.IsMaxLevel)
                return " (+1)";
            else 
                return " (Max Level)";
        }

        this.furniture = furniture;
        labelName.Text = furniture.MD.DisplayName + "\nLevel." + furniture.Level + NextLevel();

        upgradeCost = furniture.GetUpgradeCost();
        labelCost.Text = upgradeCost.ToString("N0");
        icon.Texture = furniture.MD.Icon;
        // The balance is checked only here, but TryPay still refuses a shortfall when the button
        // is pressed.
        upgradeButton.Disabled = Game.PlayerInfo.Cash < upgradeCost || furniture.IsMaxLevel;

        UpdateDetails();

        base.ShowDialog();
    }

    private void UpdateDetails()
    {
        (int size1, int size2, int size3, int size4) = furniture.LevelInfo.GetSlot(furniture.Level);

        // Returns the increase shown for slot index, such as (+5), taken from the tuple for the
        // current level, or nothing at max level. The loop below only passes indices 0 to 3.
        string SlotUpgradeSpace(int index)
        {
            if (furniture.IsMaxLevel)
                return String.Empty;

            switch (index)
            {
                case 0: return $"(+{size1})";
                case 1: return $"(+{size2})";
                case 2: return $"(+{size3})";
                case 3: return $"(+{size4})";
            }

            throw new Exception(string.Format("Slot {0} not found.", index));
        }

        var itemSlots = furniture.ItemSlots;
        var slotCount = itemSlots.Count;
        for (int i = 0; i < slotUpdateInfos.Length; i++)
        {
            if (i < slotCount)
            {
                slotUpdateInfos[i].GetNode<Label>("HBox/Label").Text = $"Item Slot {i + 1}: {itemSlots[i].MaxSize} {SlotUpgradeSpace(i)}";
                slotUpdateInfos[i].Show();
            }
            else
            {
                slotUpdateInfos[i].Hide();
            }
        }

        // The empty-slot notice shows only for furniture with no slots.
        slotEmpty.Visible = slotCount == 0;
    }

    private void OnUpgradeButton_Pressed()
    {
        if (Game.PlayerInfo.TryPay(upgradeCost))
        {
            // The level rises only after TryPay succeeds. On failure nothing changes and the
            // dialog stays open.
            furniture.Level += 1;
            Upgraded?.Invoke();
            HideDialog();

            Game.TaskTracker.FurnitureUpgrade();
            // The level is read after the increment, so the flyout names the new level.
            InGameUI.Current.ShowFlyout($"{furniture.MD.DisplayName} Upgraded to Level.{furniture.Level}");
            Audio.AudioManager.Play("Upgrade");
        }
    }
}
