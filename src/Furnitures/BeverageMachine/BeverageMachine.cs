/*
 * Defines a one-tile drink machine whose four slots hold cups and three hot drinks. Each slot's
 * item is fixed when the node becomes ready. Slot 0 is never sold directly. After each serving its
 * quantity is rewritten as the sum of the three drink slots, so the cup count mirrors total drink
 * stock. It is also filtered out of the non-empty list.
 */
using System.Linq;
using static Item;
using static ItemSlots;
using Godot;

public sealed class BeverageMachine : Furniture
{
    public readonly static Furniture.MetaData MetaData = new Furniture.MetaData("BeverageMachine", "Beverage Machine", 5_000, 15, "1 x 1", (30, 20, 20, 20), PurchaseRate.Empty);
    /// <summary>
    /// Four rows make level 5 the max. Each row gives the cost GetCost returns at that level (600
    /// at level 1) and per-slot amounts that GetTotalSlot sums, e.g. level 3 gives (18, 12, 12,
    /// 12).
    /// </summary>
    public readonly static Furniture.SlotLevel SlotUpgrade = (Furniture.SlotLevel)new (int, int, int, int, int)[] {
        (600, 9, 6, 6, 6),
        (800, 9, 6, 6, 6),
        (1_000, 9, 6, 6, 6),
        (1_200, 12, 8, 8, 8)
        };
    public override Furniture.MetaData MD => MetaData;

    public override ItemSlots ItemSlots { get; } = new ItemSlots(4);

    // Cannot replace with Array cuz might contain null
    public override Position3D[] TestPoints { get; } = new Position3D[1];

    public override Vector3 Offset { get; } = new Vector3(0.25f, 0, 0.25f);

    /// <summary>
    /// Left unassigned, so it stays null and the base slot handlers skip mesh updates.
    /// </summary>
    public override MeshInstanceArray[] MeshInstanceArrays { get; }

    public override Furniture.SlotLevel LevelInfo => SlotUpgrade;

    public override bool PinnedItem { get; } = true;

    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        SetTestPoints();
        SetStandPositions();
        SetItemSlots();

        base._Ready();
    }

    void SetTestPoints()
    {
        TestPoints[0] = GetNode<Position3D>("TestPoint1");
    }

    void SetStandPositions()
    {
        StandPositions = new((GetNode<Position3D>("StandPosition1"), Mathf.Deg2Rad(90)));
    }

    void SetItemSlots()
    {
        ItemSlots.NewSlot(0, MetaData.BaseSlot.Item1);
        ItemSlots.NewSlot(1, MetaData.BaseSlot.Item2);
        ItemSlots.NewSlot(2, MetaData.BaseSlot.Item3);
        ItemSlots.NewSlot(3, MetaData.BaseSlot.Item4);

        ItemSlots[0].Item = ItemList.GetIngredient("Cup");
        ItemSlots[1].Item = ItemList.GetIngredient("Hot Cocoa");
        ItemSlots[2].Item = ItemList.GetIngredient("Hot Coffee");
        ItemSlots[3].Item = ItemList.GetIngredient("Hot Tea");
    }

    public override (Item, int) PickRandomAmount(int index)
    {
        var serving = base.PickRandomAmount(index);

        // Example: 5 cocoa, 3 coffee and 0 tea leave 8 cups, whichever slot was just served.
        ItemSlots[0].Quantity = ItemSlots[1].Quantity + ItemSlots[2].Quantity + ItemSlots[3].Quantity;

        return serving;
    }

    public override Slot[] GetItemSlotsNotEmpty() => base.GetItemSlotsNotEmpty().Where(s => s.Index != 0).ToArray();
}
