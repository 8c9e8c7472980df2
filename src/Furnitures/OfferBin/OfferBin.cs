/*
 * Runs a fruit shelf with two slots, each shown by one mesh array. _Ready looks up its marker and
 * mesh array nodes by name and creates slots 0 and 1 from the first two BaseSlot values before
 * base._Ready runs. Its purchase rates favour Plant-tagged items and slightly lower Freeze-tagged
 * ones. The upgrade table leaves its last two columns at zero, matching the two unused slot
 * positions.
 */
using Godot;

public sealed class OfferBin : Furniture
{
    public static readonly MetaData MetaData = new MetaData("OfferBin", "Fruit Shelf", 2000, 4, "1 x 1", (25, 25, 0, 0), new PurchaseRate
    ((Item.Tags.Freeze, -0.05f),
    (Item.Tags.Plant, 0.2f)));

    public static readonly SlotLevel SlotUpgrade = new SlotLevel
    (
        (400, 5, 5, 0, 0),
        (600, 6, 6, 0, 0),
        (800, 6, 6, 0, 0),
        (1000, 8, 8, 0, 0)
    );

   
    public override MetaData MD => MetaData;
    /// <summary>
    /// Only two slots are created, so only BaseSlot.Item1 and Item2 are read.
    /// </summary>
    public override ItemSlots ItemSlots { get; } = new ItemSlots(2);
    public override MeshInstanceArray[] MeshInstanceArrays { get; } = new MeshInstanceArray[2];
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
        StandPositions = new StandPositions((GetNode<Position3D>("StandPosition1"), Mathf.Deg2Rad(90)));
    }

    private void SetItemSlots()
    {
        // Indices must stay within the two-entry array created above.
        ItemSlots.NewSlot(0, MetaData.BaseSlot.Item1);
        ItemSlots.NewSlot(1, MetaData.BaseSlot.Item2);
    }

    private void SetMeshIntanceArrays()
    {
        MeshInstanceArrays[0] = GetNode<MeshInstanceArray>("MeshInstanceArray1");
        MeshInstanceArrays[1] = GetNode<MeshInstanceArray>("MeshInstanceArray2");
    }
}
