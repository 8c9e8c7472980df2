/*
 * Counts how many copies of each item name are placed and raises ItemUpdated on every change,
 * passing whether at least one copy of that name is still placed.
 */
using System.Collections.Generic;

public sealed class ItemTracker
{
    public delegate void ItemUpdatedHandler(string name, bool hasItem);

    public event ItemUpdatedHandler ItemUpdated;

    private Dictionary<string, int> placedItems;

    public ItemTracker()
    {
        this.placedItems = new Dictionary<string, int>();
    }

    public void AddPlaced(string name)
    {
        // TryAdd fails when the name already exists, so the first placement stores 1 and every
        // later one adds 1 to the count.
        if (!this.placedItems.TryAdd(name, 1))
        {
            this.placedItems[name] += 1;
        }

        this.ItemUpdated?.Invoke(name, true);
    }

    public void RemovePlaced(string name)
    {
        // Removing a name that has no count does nothing and raises no event.
        if (this.placedItems.TryGetValue(name, out int count))
        {
            if (count <= 1)
            {
                this.placedItems.Remove(name);
                this.ItemUpdated?.Invoke(name, false);
                return;
            }

            this.placedItems[name] -= 1;
            this.ItemUpdated?.Invoke(name, true);
        }
    }

    public bool HasItem(string name)
        => this.placedItems.ContainsKey(name);
}
