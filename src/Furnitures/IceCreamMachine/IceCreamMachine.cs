/*
 * Runs an ice-cream machine whose four slots are fixed to cone, fresh milk, vanilla ice-cream and
 * chocolate ice-cream. _Ready finds the test-point and stand-position marker nodes, creates the
 * four slots from MetaData.BaseSlot, and assigns their ingredients before base._Ready runs. After
 * each base PickRandomAmount, the cone and milk counts are recomputed from the two ice-cream
 * slots. Only the ice-cream slots are reported as non-empty, so the other two are never offered on
 * their own.
 */
using Godot;
using System.Linq;

public sealed class IceCreamMachine : Furniture
{
    public static readonly MetaData MetaData = new MetaData("IceCreamMachine", "Ice-Cream Machine", 5000, 15, "1 x 1", (30, 30, 30, 30), PurchaseRate.Empty);

    /// <summary>
    /// LevelInfo returns this table, and ItemSlots.GetSizeByLevel reads it through GetTotalSpace to
    /// add level-based space to each slot's base size.
    /// </summary>
    public static readonly SlotLevel SlotUpgrade = new SlotLevel
    (
        (600, 6, 5, 6, 6),
        (800, 6, 5, 6, 6),
        (1000, 6, 5, 6, 6),
        (1200, 6, 5, 6, 6)
    );

   
    public override MetaData MD => MetaData;
    public override ItemSlots ItemSlots { get; } = new ItemSlots(4);
    public override Position3D[] TestPoints { get; } = new Position3D[1];
    public override MeshInstanceArray[] MeshInstanceArrays { get; }
    public override SlotLevel LevelInfo => SlotUpgrade;
    public override Vector3 Offset { get; } = new Vector3(0.25f, 0, 0.25f);
    public override bool PinnedItem { get; } = true;

    public override void _Ready()
    {

        SetTestPoints();
        SetStandPositions();
        SetItemSlots();
        
        base._Ready();
    }

    private void SetTestPoints()
    {
        TestPoints[0] = GetNode<Position3D>("TestPoint1");
    }

    


    private void SetStandPositions()
    {
        StandPositions = new StandPositions((GetNode<Position3D>("StandPosition1"), Mathf.Deg2Rad(90)));
    }

    private void SetItemSlots()
    {
        ItemSlots.NewSlot(0, MetaData.BaseSlot.Item1);
        ItemSlots.NewSlot(1, MetaData.BaseSlot.Item2);
        ItemSlots.NewSlot(2, MetaData.BaseSlot.Item3);
        ItemSlots.NewSlot(3, MetaData.BaseSlot.Item4);
        // Ingredients are set only after every NewSlot call, because until then each entry of the
        // slot array is null.
        ItemSlots[0].Item = ItemList.GetIngredient("Cone");
        ItemSlots[1].Item = ItemList.GetIngredient("Fresh Milk");
        ItemSlots[2].Item = ItemList.GetIngredient("Vanilla Ice-Cream");
        ItemSlots[3].Item = ItemList.GetIngredient("Chocolate Ice-Cream");
   }

    public override (Item, int) PickRandomAmount(int index)
    {
        var res = base.PickRandomAmount(index);
        // Cones track the total ice-cream and milk is one unit per five cones, rounded up. For
        // example, vanilla 7 and chocolate 4 give cone 11 and milk ceil(2.2) = 3; a cone count of
        // 0 or less gives milk 0. Each assignment raises ItemQuantityChanged.
        ItemSlots[0].Quantity = ItemSlots[2].Quantity + ItemSlots[3].Quantity;
        var cone = ItemSlots[0].Quantity;
        ItemSlots[1].Quantity = cone <= 0 ? 0 : Mathf.CeilToInt(cone / 5f);
        return res;
    }

    public override ItemSlots.Slot[] GetItemSlotsNotEmpty()
    {
        // Keeps only slot indices 2 and 3 from the base result, so cone and milk never appear as
        // stock on their own.
        return base.GetItemSlotsNotEmpty().Where(s => s.Index == 2 || s.Index == 3).ToArray();
    }

}
