/*
 * Defines a two-tile open fridge with three item slots, two placement test points, one stand
 * position and a mesh array per slot. All of these are gathered from child nodes before
 * base._Ready runs.
 */
using Godot;

public sealed class DoorlessFridge : Furniture
{
    /// <summary>
    /// The fourth BaseSlot value and upgrade column are 0 because only three slots are created.
    /// Room items lose 0.05, and Freeze, Plant or Meat items gain 0.25.
    /// </summary>
    public readonly static Furniture.MetaData MetaData = new Furniture.MetaData("DoorlessFridge", "Doorless Fridge", 4_500, 12, "1 x 2", (25, 35, 45, 0), new (new (Item.Tags, float)[] {
            (Item.Tags.Room, -0.05f),
            (Item.Tags.Freeze | Item.Tags.Plant | Item.Tags.Meat, 0.25f)
        }));
    /// <summary>
    /// Level 5 is max, and GetTotalSlot(3) sums the first two rows to (10, 12, 16, 0).
    /// </summary>
    public readonly static Furniture.SlotLevel SlotUpgrade = (Furniture.SlotLevel)new (int, int, int, int, int)[] {
        (600, 5, 6, 8, 0),
        (800, 5, 6, 8, 0),
        (1_100, 6, 8, 10, 0),
        (1_400, 6, 8, 10, 0)
        };
    public override Furniture.MetaData MD => MetaData;

    public override ItemSlots ItemSlots { get; } = new ItemSlots(3);

    // Cannot replace with Array cuz might contain null
    public override Position3D[] TestPoints { get; } = new Position3D[2];

    /// <summary>
    /// Three entries, matching the three slot indexes the base slot handlers look up.
    /// </summary>
    public override MeshInstanceArray[] MeshInstanceArrays { get; } = new MeshInstanceArray[3];

    public override Furniture.SlotLevel LevelInfo => SlotUpgrade;

    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        SetTestPoints();
        SetStandPositions();
        SetItemSlots();
        SetMeshIntanceArrays();

        base._Ready();
    }

    void SetTestPoints()
    {
        TestPoints[0] = GetNode<Position3D>("TestPoint1");
        TestPoints[1] = GetNode<Position3D>("TestPoint2");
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
    }

    void SetMeshIntanceArrays()
    {
        MeshInstanceArrays[0] = GetNode<MeshInstanceArray>("MeshInstanceArray1");
        MeshInstanceArrays[1] = GetNode<MeshInstanceArray>("MeshInstanceArray2");
        MeshInstanceArrays[2] = GetNode<MeshInstanceArray>("MeshInstanceArray3");
    }
}
