/*
 * Defines a two-tile chest fridge with four item slots, two placement test points, two stand
 * positions facing 90 degrees and one mesh array per slot. _Ready gathers these child nodes before
 * calling base._Ready, so they are in place when the base subscribes to slot events.
 */
using Godot;

public sealed class ChestFridge : Furniture
{
    /// <summary>
    /// Items with a Room, Liquid or Plant flag lose 0.35 and Freeze or Meat items gain 0.35, so in
    /// Furniture.GetRate an item flagged Liquid and Freeze nets 0.
    /// </summary>
    public readonly static Furniture.MetaData MetaData = new Furniture.MetaData("ChestFridge", "Chest Fridge", 4_200, 10, "1 x 2", (25, 25, 30, 30), new (new (Item.Tags, float)[] {
            (Item.Tags.Room | Item.Tags.Liquid | Item.Tags.Plant, -0.35f),
            (Item.Tags.Freeze | Item.Tags.Meat, 0.35f)
        }));
    /// <summary>
    /// Every row raises all four slots evenly, and level 5 is max.
    /// </summary>
    public readonly static Furniture.SlotLevel SlotUpgrade = (Furniture.SlotLevel)new (int, int, int, int, int)[] {
        (600, 5, 5, 5, 5),
        (700, 6, 6, 6, 6),
        (900, 7, 7, 7, 7),
        (1_200, 8, 8, 8, 8)
        };

    public override Furniture.MetaData MD => MetaData;

    public override ItemSlots ItemSlots { get; } = new ItemSlots(4);

    // Cannot replace with Array cuz might contain null
    public override Position3D[] TestPoints { get; } = new Position3D[2];

    /// <summary>
    /// Indexed by slot number, so entry i shows the stock of slot i.
    /// </summary>
    public override MeshInstanceArray[] MeshInstanceArrays { get; } = new MeshInstanceArray[4];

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
        StandPositions = new((GetNode<Position3D>("StandPosition1"), Mathf.Deg2Rad(90)),
            (GetNode<Position3D>("StandPosition2"), Mathf.Deg2Rad(90)));
    }

    void SetItemSlots()
    {
        ItemSlots.NewSlot(0, MetaData.BaseSlot.Item1);
        ItemSlots.NewSlot(1, MetaData.BaseSlot.Item2);
        ItemSlots.NewSlot(2, MetaData.BaseSlot.Item3);
        ItemSlots.NewSlot(3, MetaData.BaseSlot.Item4);
    }

    void SetMeshIntanceArrays()
    {
        MeshInstanceArrays[0] = GetNode<MeshInstanceArray>("MeshInstanceArray1");
        MeshInstanceArrays[1] = GetNode<MeshInstanceArray>("MeshInstanceArray2");
        MeshInstanceArrays[2] = GetNode<MeshInstanceArray>("MeshInstanceArray3");
        MeshInstanceArrays[3] = GetNode<MeshInstanceArray>("MeshInstanceArray4");
    }
}
