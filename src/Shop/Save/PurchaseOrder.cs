/*
 * Records one order taken from a UserCart: cost, size, item pairs, and the order and delivery
 * times. Size drives the delivery delay and the experience reward, and the remaining time drives
 * the boost cost. TimeLeft sets Delivered once the delivery time has passed. Receive marks the
 * order received and adds each item's quantity × Item.MinPurchase to Game.Inventory.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class PurchaseOrder
{
    public bool Received { get; set; }

    public bool Delivered { get; set; }

    public int Cost { get; set; }

    public int Size { get; set; }

    public DateTime OrderTimeUTC { get; set; }

    public DateTime DeliveryTimeUTC { get; set; }

    public KeyValuePair<string, int>[] Items { get; set; }

    public PurchaseOrder()
    {
    }

    public PurchaseOrder(UserCart cart)
    {
        this.Received = false;
        this.Delivered = false;
        // Cost and size are fixed here from the cart's totals at the moment of ordering, using the
        // market seed current at that time.
        this.Cost = cart.TotalPrice();
        this.Size = cart.TotalSize();
        this.OrderTimeUTC = Utils.GetCurrentDateTimeUTC();
        this.DeliveryTimeUTC = GetDeliveryTimeUTC(this.OrderTimeUTC, this.Size);
        // Items holds name and quantity pairs, which Receive reads back by name.
        this.Items = cart.AsEnumerable().ToArray();
    }

    public TimeSpan TimeLeft()
    {
        TimeSpan result = this.DeliveryTimeUTC.Subtract(Utils.GetCurrentDateTimeUTC());

        // Reading the remaining time also sets Delivered once the delivery time has passed, and
        // the result never goes below zero.
        if (result <= TimeSpan.Zero)
        {
            this.Delivered = true;
            return TimeSpan.Zero;
        }
        else
        {
            return result;
        }
    }

    public void Receive()
    {
        this.Received = true;
        // The order is saved as part of OrderList, so that list is flagged for the change to be
        // written.
        Game.OrderList.IsModified = true;

        foreach ((string name, int quantity) in this.Items)
        {
            ItemList.Get(name);

            // Quantities are counted in purchase units, so 3 units with an Item.MinPurchase of 10
            // add 10 × 3 = 30 to the inventory.
            int amount = quantity * Item.MinPurchase;
            Game.Inventory.AddItemQuantity(name, in amount);
        }
    }

    public int GetBoostCost()
    {
        // With 10 minutes left the cost is ceil(8.5) = 9. It is 0 once delivered, since TimeLeft
        // then returns zero.
        return Mathf.CeilToInt(Convert.ToSingle(this.TimeLeft().TotalMinutes) * 0.85F);
    }

    public int GetExp()
    {
        // Size 250 gives 3 + (250 / 100) × 3 = 9, using integer division.
        return 3 + ((this.Size / 100) * 3);
    }

    private DateTime GetDeliveryTimeUTC(in DateTime orderTimeUTC, int size)
    {
        // Size 250 gives 2 + 2 × 4 = 10 minutes. Anything under 100 gets the 2-minute minimum.
        int minutes = 2 + (size / 100 * 4);
        return orderTimeUTC.AddMinutes(minutes);
    }
}
