/*
 * Shows the details of one furniture type and buys it. ShowDialog fills in the title, icon, size,
 * up to four slot rows and the tag icons with rate badges, then enables the buy button based on
 * unlock level and cash. While the dialog is open, cash changes re-run the cash check. The
 * isDialogEnded flag is set by a purchase or a close and cleared on each ShowDialog; it stops
 * those checks and blocks a second purchase. A successful buy adds one level-1 unit to the
 * inventory and raises Purchased with the icon and its screen position.
 */
using Godot;

public sealed class FurniturePurchaseDialog : BaseDialog
{
	/// <summary>
	/// Purchased passes the bought furniture's icon and the global position of the preview icon.
	/// </summary>
	public delegate void PurchasedHandler(Texture icon, Vector2 iconPosition);

	private readonly Texture RoomIcon = GD.Load<Texture>("res://Items/Tags/Room.png");

	private readonly Texture FreezeIcon = GD.Load<Texture>("res://Items/Tags/Freeze.png");

	private readonly Texture LiquidIcon = GD.Load<Texture>("res://Items/Tags/Liquid.png");

	private readonly Texture PlantIcon = GD.Load<Texture>("res://Items/Tags/Plant.png");

	private readonly Texture MeatIcon = GD.Load<Texture>("res://Items/Tags/Meat.png");

	private Label lblName;

	private Label lblCost;

	private Label lblBtnHint;

	private TextureRect furnitureIcon;

	private TextureRect btnIcon;

	private TextureRect separator2;

	private DetailsRow rowSize;

	private DetailsRow slot1;

	private DetailsRow slot2;

	private DetailsRow slot3;

	private DetailsRow slot4;

	private ToolboxButton purchaseBtn;

	private MarginContainer purchaseRateContainer;

	private HBoxContainer tagsContainer;

	private Furniture.MetaData metaData;

	private bool isDialogEnded;

	public event PurchasedHandler Purchased;

	public override void _Ready()
	{
		base._Ready();
		lblName = ContentGetNode<Label>("VBox/TitleBar/Label");
		lblCost = ContentGetNode<Label>("VBox/PurchaseButton/Cost/Label");
		rowSize = ContentGetNode<DetailsRow>("VBox/Details/Margin/VBox/Size");
		lblBtnHint = ContentGetNode<Label>("VBox/PurchaseButton/Hint");
		furnitureIcon = ContentGetNode<TextureRect>("VBox/Preview/Icon");
		btnIcon = ContentGetNode<TextureRect>("VBox/PurchaseButton/Cost/Icon");
		slot1 = ContentGetNode<DetailsRow>("VBox/Details/Margin/VBox/Slot1");
		slot2 = ContentGetNode<DetailsRow>("VBox/Details/Margin/VBox/Slot2");
		slot3 = ContentGetNode<DetailsRow>("VBox/Details/Margin/VBox/Slot3");
		slot4 = ContentGetNode<DetailsRow>("VBox/Details/Margin/VBox/Slot4");
		purchaseBtn = ContentGetNode<ToolboxButton>("VBox/PurchaseButton");
		purchaseRateContainer = ContentGetNode<MarginContainer>("VBox/PurchaseRate");
		tagsContainer = ContentGetNode<HBoxContainer>("VBox/PurchaseRate/Margin/VBox/Tags");
		separator2 = ContentGetNode<TextureRect>("VBox/Separator2");
		// Cash can change while the dialog is open, so this event refreshes the buy button's
		// state.
		Game.PlayerInfo.CashChanged += OnPlayerInfo_CashChanged;
	}

	private void OnPlayerInfo_CashChanged(float newValue)
	{
		// After the dialog has ended, cash changes no longer touch its button or cost label.
		if (!isDialogEnded)
		{
			CheckHasEnoughCash();
		}
	}

	public void ShowDialog(Furniture.MetaData metaData)
	{
		this.metaData = metaData;
		lblName.Text = metaData.DisplayName;
		furnitureIcon.Texture = metaData.Icon;
		rowSize.Value = metaData.Size;
		// Locked furniture shows its unlock level in red with the button disabled. Unlocked
		// furniture shows its price, and CheckHasEnoughCash resets the colour and disabled state
		// that an earlier locked showing may have left behind.
		if (metaData.UnlockLevel <= Game.PlayerInfo.Level)
		{
			lblBtnHint.Text = "BUY_NOW";
			lblCost.Text = metaData.BasePrice.ToString("N0");
			CheckHasEnoughCash();
			btnIcon.Show();
		}
		else
		{
			lblBtnHint.Text = "UNLOCKED_AT";
			lblCost.Text = string.Format("Level. {0}", metaData.UnlockLevel);
			lblCost.Modulate = new Color(1f, 0.25f, 0.25f);
			purchaseBtn.Disabled = true;
			btnIcon.Hide();
		}
		SetSlot(slot1, metaData.BaseSlot.Item1);
		SetSlot(slot2, metaData.BaseSlot.Item2);
		SetSlot(slot3, metaData.BaseSlot.Item3);
		SetSlot(slot4, metaData.BaseSlot.Item4);
		SetPurchaseRate(metaData.PurchaseRate);
		// A slot with zero or negative space is hidden; for example, BaseSlot (4, 2, 0, 0) shows
		// only the first two rows.
		void SetSlot(DetailsRow row, int space)
		{
			row.Visible = space > 0;
			row.Value = space.ToString();
		}
		void SetPurchaseRate(PurchaseRate purchaseRate)
		{
			// Old icons and badges are removed first, because the same dialog is reused for
			// different furniture.
			tagsContainer.RemoveAllChild();
			purchaseRateContainer.Visible = purchaseRate != PurchaseRate.Empty;
			separator2.Visible = purchaseRate != PurchaseRate.Empty;
			foreach (var rate in purchaseRate.Rates)
			{
				var (tag, rateValue) = rate;
				// One tag value can hold several flags, so each matching flag adds its own icon
				// before the single rate badge for that entry. For example, Freeze|Meat with 0.2
				// gives a freeze icon, a meat icon and "+20%".
				if (tag.HasFlag(Item.Tags.Room))
				{
					NewIcon(RoomIcon);
				}
				if (tag.HasFlag(Item.Tags.Freeze))
				{
					NewIcon(FreezeIcon);
				}
				if (tag.HasFlag(Item.Tags.Liquid))
				{
					NewIcon(LiquidIcon);
				}
				if (tag.HasFlag(Item.Tags.Plant))
				{
					NewIcon(PlantIcon);
				}
				if (tag.HasFlag(Item.Tags.Meat))
				{
					NewIcon(MeatIcon);
				}
				tagsContainer.AddChild(RateDisplay.New(rateValue));
			}
		}
		void NewIcon(Texture icon)
		{
			tagsContainer.AddChild(new TextureRect
			{
				Texture = icon,
				Expand = true,
				StretchMode = TextureRect.StretchModeEnum.KeepAspectCentered,
				RectMinSize = new Vector2(24f, 24f)
			});
		}
		// The dialog counts as active again only after its content is filled and it is shown.
		ShowDialog();
		isDialogEnded = false;
	}

	private void CheckHasEnoughCash()
	{
		// Does nothing before any furniture has been shown or while it is still locked, so a cash
		// change cannot re-enable a locked item's button.
		if (metaData != null && metaData.UnlockLevel <= Game.PlayerInfo.Level)
		{
			if (Game.PlayerInfo.HasEnoughCash(metaData.BasePrice))
			{
				purchaseBtn.Disabled = false;
				lblCost.Modulate = Colors.White;
			}
			else
			{
				purchaseBtn.Disabled = true;
				lblCost.Modulate = new Color(1f, 0.25f, 0.25f);
			}
		}
	}

	private void OnPurchaseButton_Pressed()
	{
		// A press after a purchase or a close is ignored, so one showing buys at most once.
		if (isDialogEnded)
		{
			return;
		}
		// Payment comes first; the inventory changes only if TryPay succeeds. Otherwise a
		// not-enough-cash notice appears and this dialog stays open.
		if (Game.PlayerInfo.TryPay(metaData.BasePrice))
		{
			isDialogEnded = true;
			// The bought furniture always enters the inventory as one unit at level 1.
			Game.Inventory.AddFurnitureQuantity(metaData.TypeName, 1, 1);
			Game.Inventory.NotifyFurnitureChanged();
			this.Purchased?.Invoke(metaData.Icon, furnitureIcon.RectGlobalPosition);
			HideDialog();
		}
		else
		{
			InGameUI.Dialog.ShowDialog("NOT_ENOUGH_CASH", null, Dialog.Button.Okay);
		}
	}

	private void OnCloseButton_Pressed()
	{
		isDialogEnded = true;
		HideDialog();
	}
}
