/*
 * Runs a fridge with four slots, each shown by its own mesh array node. _Ready finds the test
 * point, stand position and mesh arrays by child node name and creates the slots from
 * MetaData.BaseSlot before base._Ready runs. The tag/rate pairs reach slots through MD, where
 * Furniture.GetRate reads them when a slot's item is assigned. No item is preset, so any slot
 * accepts stock.
 */
using Godot;
using Newtonsoft.Json.Linq;

public sealed class MiniFridge : Furniture
{
    /// <summary>
    /// One negative pair for Room and positive pairs for Freeze and Liquid items.
    /// </summary>
    public static readonly MetaData MetaData = new MetaData("MiniFridge", "Fridge", 3500, 8, "1 x 1", (20, 20, 20, 25), new PurchaseRate
    ((Item.Tags.Room, -0.2f),
    (Item.Tags.Freeze, 0.15f),
    (Item.Tags.Liquid, 0.2f)));

    /// <summary>
    /// Read through LevelInfo to grow each slot's capacity with the furniture level.
    /// </summary>
    public static readonly SlotLevel SlotUpgrade = new SlotLevel
    (
        (500, 3, 3, 3, 5),
        (700, 4, 4, 4, 6),
        (900, 5, 5, 5, 8),
        (1200, 6, 6, 6, 10)
    );

   
    public override MetaData MD => MetaData;
    public override ItemSlots ItemSlots { get; } = new ItemSlots(4);
    public override MeshInstanceArray[] MeshInstanceArrays { get; } = new MeshInstanceArray[4];
    public override Position3D[] TestPoints { get; } = new Position3D[1];
    public override SlotLevel LevelInfo => SlotUpgrade;
    public override Vector3 Offset { get; } = new Vector3(0.25f, 0, 0.25f);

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
    }

    private void SetStandPositions()
    {
        // 90 degrees is passed in radians, about 1.571, as the facing offset.
        StandPositions = new StandPositions((GetNode<Position3D>("StandPosition1"), Mathf.Deg2Rad(90)));
    }

    private void SetItemSlots()
    {
        ItemSlots.NewSlot(0, MetaData.BaseSlot.Item1);
        ItemSlots.NewSlot(1, MetaData.BaseSlot.Item2);
        ItemSlots.NewSlot(2, MetaData.BaseSlot.Item3);
        ItemSlots.NewSlot(3, MetaData.BaseSlot.Item4);
    }

    private void SetMeshIntanceArrays()
    {
        // The names are relative paths, so these nodes must be direct children of this node in the
        // scene.
        MeshInstanceArrays[0] = GetNode<MeshInstanceArray>("MeshInstanceArray1");
        MeshInstanceArrays[1] = GetNode<MeshInstanceArray>("MeshInstanceArray2");
        MeshInstanceArrays[2] = GetNode<MeshInstanceArray>("MeshInstanceArray3");
        MeshInstanceArrays[3] = GetNode<MeshInstanceArray>("MeshInstanceArray4");
    }
}
