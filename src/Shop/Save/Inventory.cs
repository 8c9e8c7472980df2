/*
 * The player's saved holdings: sellable items in Stock, harvested crops in Materials, furniture
 * counted per type and per level, and a shopping cart. Every mutating method sets IsModified. Item
 * and cart changes raise events carrying the new total, material changes raise nothing, and
 * FurnitureChanged fires only when NotifyFurnitureChanged is called. Missing keys read as zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class Inventory : ISaveFile
{
    public delegate void QuantityChangedHandler(string name, int newQty);

    public delegate void FurnitureChangedHandler();

    public event QuantityChangedHandler ItemQuantityChanged;

    public event QuantityChangedHandler UserCartUpdated;

    public event FurnitureChangedHandler FurnitureChanged;

    public static readonly string DefaultName = "inventory.dat";

    // Item name -> quantity
    public Dictionary<string, int> Stock { get; set; }

    // Crop name -> quantity
    public Dictionary<string, int> Materials { get; set; }

    // Furniture type name -> level -> quantity
    public Dictionary<string, Dictionary<int, int>> Furniture { get; set; }

    public UserCart Cart { get; set; }

    public bool IsModified { get; set; }

    public string FileName { get; set; } = DefaultName;

    public Inventory()
    {
        this.Stock = new Dictionary<string, int>();
        this.Materials = new Dictionary<string, int>();
        this.Furniture = new Dictionary<string, Dictionary<int, int>>();
        this.Cart = new UserCart();
        this.IsModified = true;
    }

    /// <summary>
    /// A negative amount subtracts; nothing here floors the total, and CleanUpInventory later drops
    /// entries at or below zero.
    /// </summary>
    public void AddItemQuantity(string name, in int amount)
    {
        int quantity = this.GetItemQuantity(name) + amount;
        this.Stock[name] = quantity;
        this.IsModified = true;
        this.ItemQuantityChanged?.Invoke(name, quantity);
    }

    public int GetItemQuantity(string name)
    {
        return this.Stock.TryGetValue(name, out int quantity) ? quantity : 0;
    }

    // Takes up to max of the item, returns how many were taken.
    public int TakeItem(string name, int max)
    {
        // Example: with 4 in stock and max 10, 4 are taken; with none in stock or max 0 or less,
        // nothing changes and no event is raised.
        int taken = Math.Min(this.GetItemQuantity(name), max);
        if (taken <= 0)
        {
            return 0;
        }

        this.AddItemQuantity(name, -taken);
        return taken;
    }

    public void AddMaterialQuantity(string name, int amount)
    {
        this.Materials[name] = this.GetMaterialQuantity(name) + amount;
        this.IsModified = true;
    }

    public int GetMaterialQuantity(string name)
    {
        return this.Materials.TryGetValue(name, out int quantity) ? quantity : 0;
    }

    // A level with none left is dropped, so the furniture lists never show "x0".
    public void AddFurnitureQuantity(string type, int level, int delta)
    {
        if (!this.Furniture.TryGetValue(type, out Dictionary<int, int> levels))
        {
            levels = new Dictionary<int, int>();
            this.Furniture.Add(type, levels);
        }

        // TryGetValue leaves quantity at 0 for an absent level. Example: a level holding 1 with
        // delta -1 reaches 0 and is removed, and if it was the type's last level the type entry
        // goes too.
        levels.TryGetValue(level, out int quantity);
        quantity += delta;

        if (quantity > 0)
        {
            levels[level] = quantity;
        }
        else
        {
            levels.Remove(level);
            if (levels.Count == 0)
            {
                this.Furniture.Remove(type);
            }
        }
        this.IsModified = true;
    }

    public void NotifyFurnitureChanged()
    {
        this.FurnitureChanged?.Invoke();
    }

    public void AddCartItemQuantity(Item item, int units)
    {
        this.Cart.AddItem(item, units);
        this.IsModified = true;
        this.UserCartUpdated?.Invoke(item.Name, this.Cart.GetQuantity(item.Name));
    }

    // Zero units removes the item from the cart.
    public void SetCartItemQuantity(Item item, int units)
    {
        if (units <= 0)
        {
            // The cart dictionary is keyed by GetPrefixName(), while the event reports item.Name
            // with the total UserCart.GetQuantity returns for it.
            this.Cart.Items.Remove(item.GetPrefixName());
        }
        else
        {
            this.Cart.Items[item.GetPrefixName()] = units;
        }
        this.IsModified = true;
        this.UserCartUpdated?.Invoke(item.Name, this.Cart.GetQuantity(item.Name));
    }

    public bool CartHasItem(string name)
    {
        return this.Cart.GetQuantity(name) > 0;
    }

    public void ClearCart()
    {
        this.Cart.RemoveAll();
        this.IsModified = true;
        // "*" with 0 reports that the whole cart was emptied.
        this.UserCartUpdated?.Invoke("*", 0);
    }

    // Drops empty entries (furniture drops its own in AddFurnitureQuantity).
    public void CleanUpInventory()
    {
        // ToArray snapshots the keys first, so the dictionary is not modified while it is being
        // enumerated.
        foreach (string name in this.Stock.Where(p => p.Value <= 0).Select(p => p.Key).ToArray())
        {
            this.Stock.Remove(name);
        }

        foreach (string name in this.Materials.Where(p => p.Value <= 0).Select(p => p.Key).ToArray())
        {
            this.Materials.Remove(name);
        }

        this.IsModified = true;
    }
}
