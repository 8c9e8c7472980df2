/*
 * Keeps a fixed-length array of Slot objects for one furniture piece, each holding an item, a
 * quantity and a size measured in item Space units. Each slot's events are relayed through this
 * container's own ItemChanged and ItemQuantityChanged, so listeners subscribe once here instead of
 * on every slot. A slot's capacity is its base size plus level space read from the furniture
 * passed to SetFurniture, so that call must come before MaxSize, MaxQuantity or GetSizeByLevel is
 * used. GetRate instead returns 0 while no furniture is set.
 */
using Godot;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

public sealed class ItemSlots
{
    public event ItemChangedHandler ItemChanged;
    public event ItemQuantityChangedHandler ItemQuantityChanged;
    /// <summary>
    /// Entries stay null until NewSlot fills that index.
    /// </summary>
    private Slot[] _slots;
    private Furniture furniture;

    public int Count => _slots.Length;
    public bool IsFull => ItemRatio >= 1;
    public bool IsEmpty => ItemRatio == 0;
    /// <summary>
    /// Total used size over total capacity. For example, sizes 10 and 20 with max sizes 20 and 20
    /// give 30/40 = 0.75. With no slots, or a total capacity of zero, this is 0/0 = NaN in float,
    /// so IsFull and IsEmpty are both false.
    /// </summary>
    public float ItemRatio => _slots.Sum(s => (float)s.Size) / _slots.Sum(s => (float)s.MaxSize);
   


    public ItemSlots(int count)
    {
        _slots = new Slot[count];
    }

    public void SetFurniture(Furniture furniture)
    {
        this.furniture = furniture;
    }

    public int GetSizeByLevel(int slot)
    {
        // Dereferences furniture, so SetFurniture has to have run first.
        return furniture.LevelInfo.GetTotalSpace(furniture.Level,slot);
    }

    public void NewSlot(int index, int maxSize)
    {
        // The Slot constructor and the NoItem assignment both run before the relay handlers below
        // are attached, so this first ItemChanged never reaches the container's subscribers.
        _slots[index] = new Slot(index, maxSize, this);
        _slots[index].Item = Item.NoItem;
        // The relay lambdas read the container event when they fire, so handlers added later still
        // get events.
        _slots[index].ItemChanged += (idx, item) => { ItemChanged?.Invoke(idx, item); };
        _slots[index].ItemQuantityChanged += (slot) => { ItemQuantityChanged?.Invoke(slot); };
    }

    public Slot this[int index]
    {
        get => _slots[index];
        set => _slots[index] = value;
    }


    public UserLayout.ItemInfo[] ToItemInfoArray()
    {
        var result = new UserLayout.ItemInfo[Count];
        for (int i = 0; i < Count;i++)
            result[i] = new UserLayout.ItemInfo(_slots[i].Item?.Name ?? "No Item", _slots[i].Quantity);
        return result;
    }

    public void RemoveAllItems()
    {
        foreach (var slot in _slots)
        {
            // Only placed, non-ingredient items go back to the inventory. Ingredient slots and
            // NoItem slots are untouched, and emptied slots keep their Item with quantity 0.
            if(slot.Item != Item.NoItem && (slot.Item.Tag & Item.Tags.Ingredient) == 0)
            {
                LevelManager.PlacedItems.RemovePlaced(slot.Item.Name);
                Game.Inventory.AddItemQuantity(slot.Item.Name, slot.Quantity);
                slot.Quantity = 0;
            }
        }
    }

    public Slot[] GetSlotsNotEmpty()
    {
        return _slots.Where(s => s.Quantity > 0).ToArray();
    }

    public void ReleaseEvents()
    {
        // GetInvocationList returns a snapshot array, so removing handlers inside the loop is not
        // affected by the event changing. Handlers on the individual slots are left as they are.
        var itemChangedHandlers = ItemChanged?.GetInvocationList();
        var itemQuantityChangedHandlers = ItemQuantityChanged?.GetInvocationList();


        if (itemChangedHandlers != null)
            foreach (var handler in itemChangedHandlers)
                ItemChanged -= handler as ItemChangedHandler;

        if (itemQuantityChangedHandlers != null)
            foreach (var handler in itemQuantityChangedHandlers)
                ItemQuantityChanged -= handler as ItemQuantityChangedHandler;
   }

    private float GetRate(Item item)
    {
        // The rate is computed only when a slot's item is assigned, so a rate worked out while
        // furniture was null stays 0 after SetFurniture.
        return furniture == null ? 0 : Furniture.GetRate(furniture.MD, item);
    }

    
    public delegate void ItemChangedHandler(int index, Item item);
    public delegate void ItemQuantityChangedHandler(Slot slot);


    public class Slot
    {
        public event ItemChangedHandler ItemChanged;
        public event ItemQuantityChangedHandler ItemQuantityChanged;

        private int _maxSizeBase;
        private int _quantity;
        private Item _item;
        private ItemSlots _itemSlots;



        public int Index { get; }

        public int Quantity
        {
            get => _quantity;
            set
            {
                _quantity = value;

                // Size is quantity times item Space. For example, 3 units with Space 2 give Size
                // 6. With a null item Size is 0, and with NoItem (Space -1) it is the negative of
                // the quantity.
                Size = _quantity * (_item?.Space ?? 0);
                ItemQuantityChanged?.Invoke(this);
            }
        }


        public int FillQuantity => MaxQuantity - Quantity; 

        /// <summary>
        /// Integer division rounds down. For example, MaxSize 25 and Space 4 give 6.
        /// </summary>
        public int MaxQuantity => MaxSize / _item.Space;
        public int Size { get; private set; }
        /// <summary>
        /// Evaluated on every read, so it follows furniture level changes without recreating the
        /// slot.
        /// </summary>
        public int MaxSize => _maxSizeBase + _itemSlots.GetSizeByLevel(Index);
        public float Rate { get; private set; }

        public Item Item
        {
            get => _item;
            set
            {
                _item = value;
                Rate = _itemSlots.GetRate(_item);
                ItemChanged?.Invoke(Index, _item);
            }
        }


        public Slot(int index, int maxSize, ItemSlots itemSlots)
        {
            Index = index;
            Size = 0;
            // Runs before _item and _itemSlots are set; Size comes out 0 through the null-item
            // branch, and no handler is attached yet.
            Quantity = 0;
            Rate = 0;
            _maxSizeBase = maxSize;
            _itemSlots = itemSlots;
        }


        public bool HasItem()
        {
            return Item != null && Item != Item.NoItem;
        }

        /// <summary>
        /// amount is in space units and is converted to whole item units, rounded up. The return
        /// value is the number of units actually removed. For example, amount 5 with Space 2 takes
        /// 3; if only 2 are held, remaining is -1, the quantity becomes 0, and 2 is returned.
        /// </summary>
        public int TryGetItemBy(int amount)
        {
            var taken = Mathf.CeilToInt((float)amount / Item.Space);
            var remaining = Quantity - taken;
            if (remaining < 0)
            {
                Quantity = 0;
                return taken + remaining;
            }
            else
            {
                Quantity = remaining;
                return taken;
            }
        }

    }

}
