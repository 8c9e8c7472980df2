/*
 * Runs a double-sided shelf with three slots that can be served from two opposite stand positions.
 * Each slot is drawn on both faces, so there are six mesh arrays and slot i uses arrays 2i and
 * 2i+1. The two overridden handlers keep both faces in sync: an item change swaps both meshes, and
 * a quantity change sets both instance counts from the fill ratio, then refreshes the low-stock
 * warning and the info.
 */
using Godot;

public sealed class ShelfDuos : Furniture
{
    public static readonly MetaData MetaData = new MetaData("ShelfDuos", "Shelf Double-Sided", 3500, 6, "1 x 2", (38, 38, 38, 0), new PurchaseRate
    ((Item.Tags.Freeze, -0.25f),
    (Item.Tags.Room, 0.05f)));

    public static readonly SlotLevel SlotUpgrade = new SlotLevel
    (
        (600, 5, 5, 5, 0),
        (900, 5, 5, 5, 0),
        (1200, 6, 6, 6, 0),
        (1500, 8, 8, 8, 0)
    );

   
    public override MetaData MD => MetaData;
    public override ItemSlots ItemSlots { get; } = new ItemSlots(3);
    public override Position3D[] TestPoints { get; } = new Position3D[2];
    /// <summary>
    /// Twice the slot count, one mesh array per slot per face.
    /// </summary>
    public override MeshInstanceArray[] MeshInstanceArrays { get; } = new MeshInstanceArray[6];
    public override SlotLevel LevelInfo => SlotUpgrade;

    public override void _Ready()
    {

        SetTestPoints();
        SetStandPositions();
        SetItemSlots();
        SetMeshIntanceArrays();
        
        base._Ready();

    }

    private void SetTestPoints()
    {
        TestPoints[0] = GetNode<Position3D>("TestPoint1");
        TestPoints[1] = GetNode<Position3D>("TestPoint2");
    }

    private void SetStandPositions()
    {
        // +90 and -90 degrees put the two stand positions facing opposite sides.
        StandPositions = new StandPositions((GetNode<Position3D>("StandPosition1"), Mathf.Deg2Rad(90)),
                                            (GetNode<Position3D>("StandPosition2"), Mathf.Deg2Rad(-90)));
    }

    private void SetItemSlots()
    {
        ItemSlots.NewSlot(0, MetaData.BaseSlot.Item1);
        ItemSlots.NewSlot(1, MetaData.BaseSlot.Item2);
        ItemSlots.NewSlot(2, MetaData.BaseSlot.Item3);
    }

    private void SetMeshIntanceArrays()
    {
        // The order must follow the index*2 and index*2+1 mapping used in the handlers below: a
        // before b for each slot.
        MeshInstanceArrays[0] = GetNode<MeshInstanceArray>("MeshInstanceArray1a");
        MeshInstanceArrays[1] = GetNode<MeshInstanceArray>("MeshInstanceArray1b");
        MeshInstanceArrays[2] = GetNode<MeshInstanceArray>("MeshInstanceArray2a");
        MeshInstanceArrays[3] = GetNode<MeshInstanceArray>("MeshInstanceArray2b");
        MeshInstanceArrays[4] = GetNode<MeshInstanceArray>("MeshInstanceArray3a");
        MeshInstanceArrays[5] = GetNode<MeshInstanceArray>("MeshInstanceArray3b");
    }

    protected override void OnItemSlots_ItemChanged(int index, Item item)
    {
        // For example, slot 1 updates arrays 2 and 3. For NoItem, Mesh stays null because LoadMesh
        // skips it.
        MeshInstanceArrays[index * 2].SetMesh(item.Mesh);
        MeshInstanceArrays[index * 2 + 1].SetMesh(item.Mesh);
    }

    protected override void OnItemSlots_ItemQuantityChanged(ItemSlots.Slot slot)
    {
        var m1 = MeshInstanceArrays[slot.Index * 2];
        var m2 = MeshInstanceArrays[slot.Index * 2 + 1];
        // For example, quantity 3 of MaxQuantity 8 gives r = 0.375; with MaxInstanceCount 10 the
        // count is ceil(3.75) = 4 on both faces. Rounding up keeps at least one instance visible
        // while any stock remains.
        var r = (float)slot.Quantity / slot.MaxQuantity;
        // Only m1's maximum is used, so both faces are assumed to have the same capacity.
        var count = Mathf.CeilToInt(m1.MaxInstanceCount * r);
        m1.SetInstanceCount(count);
        m2.SetInstanceCount(count);

        ToggleStockLowWarning();
        UpdateInfo();
    }

   
}
