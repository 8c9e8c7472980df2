/*
 * A list row for one owned furniture stack at one level. SetFurniture looks up the furniture's
 * metadata, shows its name, level, count and icon, and works out a sell price that is kept in a
 * field. The sell button opens a yes/no dialog. On yes, one unit of that name and level leaves the
 * inventory, the cached price is added to cash, reward effects play, and the owning dialog reloads
 * its rows. SetFurniture must run after _Ready, because it writes to the labels found there.
 */
using Godot;

public sealed class FurnitureManageRect : Control
{
	public static readonly string Path = "res://UIs/Dialog/FurnitureManage/FurnitureManageRect/FurnitureManageRect.tscn";

	public static readonly PackedScene Scene = GD.Load<PackedScene>(Path);

	public static readonly Font FontName = GD.Load<Font>("res://Fonts/FredokaOne_18px.tres");

	private int price;

	private int furnitureLevel;

	private Label lblName;

	private Label lblLevel;

	private Label lblCount;

	private Label lblPrice;

	private TextureRect icon;

	private Furniture.MetaData metaData;

	public override void _Ready()
	{
		lblName = GetNode<Label>("Background/VBox/VBox/Name");
		lblLevel = GetNode<Label>("Background/VBox/VBox/Level");
		lblCount = GetNode<Label>("Background/VBox/Frame/Icon/Count");
		lblPrice = GetNode<Label>("Background/VBox/SellButton/HBox/Label");
		icon = GetNode<TextureRect>("Background/VBox/Frame/Icon");
	}

	public void SetFurniture(string name, int level, int qty)
	{
		furnitureLevel = level;
		metaData = FurnitureList.Get(name);
		lblLevel.Text = "Level." + level;
		lblCount.Text = "x" + qty;
		icon.Texture = metaData.Icon;
		SetFurnitureName(metaData.DisplayName);
		SetPrice(metaData.BasePrice, level);
	}

	private void SetPrice(int basePrice, int level)
	{
		// The sell price is 30% of the base price plus 100 per level, rounded to an int; for
		// example, base 1000 at level 2 gives 300 + 200 = 500.
		price = System.Convert.ToInt32(basePrice * 0.3f + level * 100);
		lblPrice.Text = price.ToString("N0");
	}

	private void SetFurnitureName(string name)
	{
		// A name wider than 125 px in this font is cut to fit 120 px and then gets "..", so the
		// dots fit in the space left over.
		if (FontName.GetStringSize(name).x > 125f)
		{
			name = name.TrimLength(FontName, 120f);
			name += "..";
		}
		lblName.Text = name;
	}

	private void OnSellButton_Pressed()
	{
		InGameUI.Dialog.ShowDialog("SELL_MSG", delegate
		{
			Game.Inventory.AddFurnitureQuantity(metaData.TypeName, furnitureLevel, -1);
			Game.Inventory.NotifyFurnitureChanged();
			Game.PlayerInfo.Cash += price;
			InGameUI.Current.ShowRewardEffect(GameTasks.RewardType.Cash, price, InGameUI.Dialog.GetYesBtnGlobalPos());
			InGameUI.Current.ShowFlyout(string.Format(TranslationServer.Translate("SOLD_MSG"), metaData.DisplayName));
			// The owning dialog reloads its list after the inventory change, so the rows show the
			// reduced count.
			GetParent().GetOwner<FurnitureManageDialog>().LoadItems();
		}, Dialog.Button.YesNo);
	}

	public static FurnitureManageRect New()
	{
		return Scene.Instance<FurnitureManageRect>();
	}
}
