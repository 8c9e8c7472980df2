/*
 * Collects items with their counts, keyed by prefixed name, and resolves each key through ItemList
 * to get price, space and plain name. Checkout adds each entry to Game.Stats and the task tracker
 * as sold, then empties the cart.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

public class Cart
{
    // Kept by prefixed name (Item.GetPrefixName) so that ingredients and crops resolve back.
    public Dictionary<string, int> Items { get; set; }

    [JsonIgnore]
    public int TotalItem => this.Items.Values.Sum();

    public Cart()
    {
        this.Items = new Dictionary<string, int>();
    }

    public void AddItem(Item item, in int amount)
    {
        string name = item.GetPrefixName();
        // A missing name leaves quantity at 0, so adding 5 and then 3 of one item stores 8.
        this.Items.TryGetValue(name, out int quantity);
        this.Items[name] = quantity + amount;
    }

    public int GetQuantity(string name)
    {
        // Matches the resolved item's plain name, not the key, and returns the first entry found,
        // or 0 if none matches.
        foreach ((Item item, int amount) in this.ToItemEnumerable())
        {
            if (item.Name == name)
            {
                return amount;
            }
        }

        return 0;
    }

    public virtual int TotalPrice()
    {
        int price = 0;

        foreach ((Item item, int amount) in this.ToItemEnumerable())
        {
            // For example, 4 of an item with BasePrice 25 adds 100.
            price += amount * item.BasePrice;
        }

        return price;
    }

    public virtual int TotalSize()
    {
        int size = 0;

        foreach ((Item item, int amount) in this.ToItemEnumerable())
        {
            size += amount * item.Space;
        }

        return size;
    }

    /// <summary>
    /// This is lazy: each key is resolved when reached, and changing Items during the loop makes
    /// the dictionary enumerator throw.
    /// </summary>
    public IEnumerable<(Item Item, int Amount)> ToItemEnumerable()
    {
        foreach ((string name, int amount) in this.Items)
        {
            yield return (ItemList.GetWithPrefix(name), amount);
        }
    }

    public IEnumerable<KeyValuePair<string, int>> AsEnumerable()
    {
        foreach ((Item item, int amount) in this.ToItemEnumerable())
        {
            yield return new KeyValuePair<string, int>(item.Name, amount);
        }
    }

    public void RemoveAll()
    {
        this.Items.Clear();
    }

    public void Checkout()
    {
        foreach ((Item item, int amount) in this.ToItemEnumerable())
        {
            // Convert.ToUInt32 throws OverflowException for a negative amount.
            Game.Stats.ItemSold += Convert.ToUInt32(amount);
            Game.TaskTracker.ItemSold(item.Name, amount);
        }

        this.RemoveAll();
    }
}
