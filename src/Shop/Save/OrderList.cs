/*
 * Keeps the player's purchase orders, appends new ones, and drops the oldest received orders once
 * the list grows past MaxCount. Any change marks the file for saving.
 */
using Godot;
using System.Collections.Generic;

public sealed class OrderList : ISaveFile
{
    public static readonly string DefaultName = "ordlst.dat";
    public readonly int MaxCount = 5;

    public List<PurchaseOrder> Orders { get; set; }

    public bool IsModified { get; set; }

    public string FileName { get; set; } = DefaultName;

    public OrderList()
    {
        this.Orders = new List<PurchaseOrder>();
        this.IsModified = true;
    }

    public void AddOrder(PurchaseOrder purchaseOrder)
    {
        this.Orders.Add(purchaseOrder);

        // Trim old orders already received
        int count = Mathf.Max(this.Orders.Count - this.MaxCount, 0);
        for (var i = 0; i < count; i++)
        {
            // Trimming stops at the first unreceived order, so an old order still waiting keeps
            // the list above five entries.
            if (!this.Orders[0].Received)
            {
                break;
            }
            this.Orders.Remove(this.Orders[0]);
        }
        this.IsModified = true;
    }

    public int GetInDeliveryOrderCount()
    {
        // Only the Delivered flag is read, and PurchaseOrder.TimeLeft is what sets it, so an order
        // past its time stays counted until TimeLeft has been called on it.
        var count = 0;
        foreach (PurchaseOrder order in this.Orders)
        {
            if (!order.Delivered)
            {
                count++;
            }
        }
        return count;
    }
}
