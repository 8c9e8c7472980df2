/*
 * Places an offer sign that holds no stock: it has no slots, an empty upgrade table and empty
 * purchase rates. Only its test point is located before base._Ready, and it overrides PinnedItem
 * to true.
 */
using Godot;

public sealed class OfferSign : Furniture
{
    public static readonly MetaData MetaData = new MetaData("OfferSign", "Offer Sign", 800, 8, "1 x 1", MetaData.EmptySlot, PurchaseRate.Empty);

    public static readonly SlotLevel SlotUpgrade = new SlotLevel
    (

    );

   
    public override MetaData MD => MetaData;
    /// <summary>
    /// With zero slots, ItemRatio works out to 0/0 = NaN.
    /// </summary>
    public override ItemSlots ItemSlots { get; } = new ItemSlots(0);
    public override Position3D[] TestPoints { get; } = new Position3D[1];
    public override MeshInstanceArray[] MeshInstanceArrays { get; }
    public override SlotLevel LevelInfo => SlotUpgrade;
    public override Vector3 Offset { get; } = new Vector3(0.25f, 0, 0.25f);
    public override bool PinnedItem { get; } = true;

    public override void _Ready()
    {

        SetTestPoints();
 
        base._Ready();

    }

    private void SetTestPoints()
    {
        TestPoints[0] = GetNode<Position3D>("TestPoint1");
    }

   
}
