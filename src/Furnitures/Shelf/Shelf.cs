/*
 * Runs a one-by-two shelf with three slots, two test points, one stand position and three mesh
 * arrays, all found by child node name in _Ready before base._Ready. It does not override Offset
 * or PinnedItem, so those values come from Furniture. Its single purchase-rate pair lowers
 * Freeze-tagged items.
 */
using Godot;

public sealed class Shelf : Furniture
{
    public static readonly MetaData MetaData = new MetaData("Shelf", "Shelf", 1800, 1, "1 x 2", (20, 20, 20, 0), new PurchaseRate
    ((Item.Tags.Freeze, -0.25f)));

    public static readonly SlotLevel SlotUpgrade = new SlotLevel
    (
        (300, 3, 3, 3, 0),
        (500, 4, 4, 4, 0),
        (800, 5, 5, 5, 0),
        (1200, 6, 6, 6, 0)
    );

   
    public override MetaData MD => MetaData;
    public override ItemSlots ItemSlots { get; } = new ItemSlots(3);
    /// <summary>
    /// Two test points, one for each cell of the 1 x 2 footprint label, both filled in
    /// SetTestPoints.
    /// </summary>
    public override Position3D[] TestPoints { get; } = new Position3D[2];
    /// <summary>
    /// One mesh array per slot, matched by index.
    /// </summary>
    public override MeshInstanceArray[] MeshInstanceArrays { get; } = new MeshInstanceArray[3];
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

    private void SetItemSlots()
    {
        // Each NewSlot index must be below the three given to ItemSlots.
        ItemSlots.NewSlot(0, MetaData.BaseSlot.Item1);
        ItemSlots.NewSlot(1, MetaData.BaseSlot.Item2);
        ItemSlots.NewSlot(2, MetaData.BaseSlot.Item3);
    }

    private void SetStandPositions()
    {
        // A single stand position, so only one shopper at a time can be given a spot here.
        StandPositions = new StandPositions((GetNode<Position3D>("StandPosition1"), Mathf.Deg2Rad(90)));
    }

    private void SetMeshIntanceArrays()
    {
        MeshInstanceArrays[0] = GetNode<MeshInstanceArray>("MeshInstanceArray1");
        MeshInstanceArrays[1] = GetNode<MeshInstanceArray>("MeshInstanceArray2");
        MeshInstanceArrays[2] = GetNode<MeshInstanceArray>("MeshInstanceArray3");
    }
}
