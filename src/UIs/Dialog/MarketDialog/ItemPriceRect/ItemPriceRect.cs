/*
 * A market row showing an item's icon, trimmed name, per-piece price and a trend icon. SetItem
 * prices the item twice through Market.UnitPriceOf, once normally and once with the older market
 * seed. It divides each price by Item.MinPurchase, rounds to two decimals and compares the two to
 * choose the up, down or equal icon. SetItem must run after _Ready.
 */
using Godot;

public sealed class ItemPriceRect : NinePatchRect
{
	public static readonly string Path = "res://UIs/Dialog/MarketDialog/ItemPriceRect/ItemPriceRect.tscn";

	public static readonly PackedScene Scene = GD.Load<PackedScene>(Path);

	public static readonly Font FontName = GD.Load<Font>("res://Fonts/FredokaOne_15px.tres");

	public static readonly Texture IconPriceUP = GD.Load<Texture>("res://UIs/Dialog/MarketDialog/ItemPriceRect/PriceUp.png");

	public static readonly Texture IconPriceDown = GD.Load<Texture>("res://UIs/Dialog/MarketDialog/ItemPriceRect/PriceDown.png");

	public static readonly Texture IconPriceEqual = GD.Load<Texture>("res://UIs/Dialog/MarketDialog/ItemPriceRect/PriceEqual.png");

	private Label lblName;

	private Label lblPrice;

	private TextureRect itemIcon;

	private TextureRect priceIcon;

	public override void _Ready()
	{
		lblName = GetNode<Label>("HBox/Details/Name");
		lblPrice = GetNode<Label>("HBox/Details/HBox/Price");
		itemIcon = GetNode<TextureRect>("HBox/Frame/Icon");
		priceIcon = GetNode<TextureRect>("HBox/Frame/PriceIcon");
	}

	public void SetItem(Item item)
	{
		itemIcon.Texture = item.Icon;
		SetItemName(item.Name);
		int unitPrice = Market.UnitPriceOf(item);
		int oldUnitPrice = Market.UnitPriceOf(item, Game.Data.MarketSeedOld);
		// For example, a unit price of 125 with MinPurchase 10 gives 12.5, shown as "12.50".
		float itemPrice = System.MathF.Round((float)unitPrice / Item.MinPurchase, 2);
		float oldItemPrice = System.MathF.Round((float)oldUnitPrice / Item.MinPurchase, 2);
		lblPrice.Text = string.Format("{0:0.00}", itemPrice);
		// The comparison uses the rounded prices, so a change smaller than 0.01 per piece shows as
		// equal.
		priceIcon.Texture = GetPriceIcon(itemPrice, oldItemPrice);
	}

	private void SetItemName(string name)
	{
		// A name wider than 88 px is cut to fit 83 px and then gets "..".
		if (FontName.GetStringSize(name).x > 88f)
		{
			name = name.TrimLength(FontName, 83f);
			name += "..";
		}
		lblName.Text = name;
	}

	private Texture GetPriceIcon(float newPrice, float oldPrice)
	{
		if (newPrice > oldPrice)
		{
			return IconPriceUP;
		}
		if (newPrice < oldPrice)
		{
			return IconPriceDown;
		}
		return IconPriceEqual;
	}

	public static ItemPriceRect New()
	{
		return Scene.Instance<ItemPriceRect>();
	}
}
