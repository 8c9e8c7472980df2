/*
 * Holds three fixed catalogues of Item records (shop goods, recipe ingredients and crops) and
 * looks items up by name in each. A static constructor copies every list into its own dictionary
 * keyed by Item.Name. The lookup methods read those dictionaries and return Item.NoItem rather
 * than null when a name is unknown. GetWithPrefix uses a two-character prefix on a single string
 * to choose which catalogue to search.
 */
using System.Collections.Generic;

public static class ItemList
{
	public static readonly List<Item> Items = new List<Item>
	{
		new Item("Bread", 4, 3, Item.Tags.Room),
		new Item("Biscuit", 3, 2, Item.Tags.Room),
		new Item("Cake", 5, 2, Item.Tags.None),
		new Item("Ramen", 4, 3, Item.Tags.Room),
		new Item("Potato Chips", 4, 3, Item.Tags.Room),
		new Item("Oatmeal", 5, 3, Item.Tags.Room),
		new Item("Choco Bar", 7, 2, Item.Tags.None),

		new Item("Lollipop", 1, 1, Item.Tags.None),
		new Item("Bottled Water", 1, 2, Item.Tags.Liquid),

		new Item("Sushi", 7, 2, Item.Tags.Freeze),

		new Item("Coffee", 2, 2, Item.Tags.Liquid),
		new Item("Soft Drink", 2, 2, Item.Tags.Liquid),
		new Item("Energy Drink", 3, 2, Item.Tags.Liquid),

		new Item("Luncheon Meat", 8, 2, Item.Tags.Meat),

		new Item("Candy", 1, 1, Item.Tags.None),

		new Item("Apple", 3, 2, Item.Tags.Plant),
		new Item("Orange", 3, 2, Item.Tags.Plant),

		new Item("Milk", 7, 3 , Item.Tags.Freeze | Item.Tags.Liquid),

		new Item("Butter", 4, 2 , Item.Tags.None),
		
		new Item("Cheese", 6, 2, Item.Tags.Freeze),

		new Item("Eggs", 2, 1, Item.Tags.None),

		new Item("Chicken", 7, 3, Item.Tags.Freeze | Item.Tags.Meat),
		new Item("Bacon", 9, 3, Item.Tags.Freeze | Item.Tags.Meat),
		new Item("Salmon", 10, 3, Item.Tags.Freeze | Item.Tags.Meat),
		new Item("Steak", 12, 3, Item.Tags.Freeze | Item.Tags.Meat),

		new Item("Spinach", 3, 2, Item.Tags.Plant),

		new Item("Marshmallow", 2, 3, Item.Tags.None),
		new Item("Honey", 5, 2, Item.Tags.Freeze | Item.Tags.Liquid),
		new Item("Peanut Butter", 3, 2, Item.Tags.Room),

		new Item("Yogurt", 3, 1, Item.Tags.Freeze | Item.Tags.Liquid)
	};

	public static readonly List<Item> Ingredients = new List<Item>
	{
		new Item("Cup", 1, 1, Item.Tags.Ingredient),

		new Item("Hot Cocoa", 2, 2, Item.Tags.Ingredient),
		new Item("Hot Coffee", 2, 2, Item.Tags.Ingredient),
		new Item("Hot Tea", 2, 2, Item.Tags.Ingredient),

		new Item("Cone", 1, 1, Item.Tags.Ingredient),

		new Item("Fresh Milk", 3, 5, Item.Tags.Ingredient),

		new Item("Vanilla Ice-Cream", 2, 2, Item.Tags.Ingredient),
		new Item("Chocolate Ice-Cream", 2, 2, Item.Tags.Ingredient),
	};

	public static readonly List<Item> Crops = new List<Item>
	{
		new Item("Wheat", 0, 0, Item.Tags.Crops),
	};

	/// <summary>
	/// Each dictionary is filled once in the static constructor from its matching public list, and
	/// lookups need an exact, case-sensitive match on Name.
	/// </summary>
	private static readonly Dictionary<string, Item> itemDictionary;
	private static readonly Dictionary<string, Item> ingredientDictionary;
	private static readonly Dictionary<string, Item> cropsDictionary;

	/// <summary>
	/// Static field initializers run before this body, so the three lists are already filled here.
	/// Dictionary.Add throws on a repeated key, so two items with the same Name in one list would
	/// make the type fail to initialize; the same name in different lists is fine.
	/// </summary>
	static ItemList()
	{
		itemDictionary = new Dictionary<string, Item>();
		ingredientDictionary = new Dictionary<string, Item>();
		cropsDictionary = new Dictionary<string, Item>();

		foreach (var item in Items)
			itemDictionary.Add(item.Name, item);
		foreach (var item in Ingredients)
			ingredientDictionary.Add(item.Name, item);
		foreach (var item in Crops)
			cropsDictionary.Add(item.Name, item);
	}

	public static Item Get(string name)
	{
		// TryGetValue throws on a null name, so input that may be null should go through
		// GetWithPrefix.
		return itemDictionary.TryGetValue(name, out var item) ? item : Item.NoItem;
	}

	public static Item GetIngredient(string name)
	{
		return ingredientDictionary.TryGetValue(name, out var item) ? item : Item.NoItem;
	}

	public static Item GetCrop(string name)
	{
		return cropsDictionary.TryGetValue(name, out var item) ? item : Item.NoItem;
	}

	public static Item GetWithPrefix(string name)
	{
		// Null, empty and whitespace names are rejected before any dictionary lookup.
		if (string.IsNullOrWhiteSpace(name)) return Item.NoItem;

		// Example: "I_Cup" drops its first two characters to "Cup" and is found among the
		// ingredients, "C_Wheat" resolves to the crop, and an unprefixed "Apple" falls through to
		// the shop items.
		if (name.StartsWith("I_"))
			return GetIngredient(name.Remove(0, 2));

		if (name.StartsWith("C_"))
			return GetCrop(name.Remove(0, 2));

		return Get(name);
	}
}
