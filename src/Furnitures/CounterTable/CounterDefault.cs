/*
 * Defines the checkout counter, which holds no items, cannot be upgraded, and keeps a one-customer
 * queue in front of its first stand position. A customer parked with SetQueueCustomer makes the
 * counter unavailable until position 0 is released. That position is then occupied and handed
 * straight to the waiting customer. ShowTotalEarn pops up the earned amount with a sound.
 */
using System;
using Godot;

public sealed class CounterDefault : Furniture
{
    public readonly static Furniture.MetaData MetaData = new Furniture.MetaData("CounterDefault", "Counter Table", 0, 0, "2 x 1", Furniture.MetaData.EmptySlot, PurchaseRate.Empty);
    /// <summary>
    /// Empty table, so IsMaxLevel(1) is true and GetCost returns 0.
    /// </summary>
    public readonly static SlotLevel SlotUpgrade = (SlotLevel)new (int, int, int, int, int)[0];
    public override Furniture.MetaData MD => MetaData;

    public override SlotLevel LevelInfo => SlotUpgrade;

    public override ItemSlots ItemSlots { get; } = new ItemSlots(0);

    public override MeshInstanceArray[] MeshInstanceArrays { get; } = new MeshInstanceArray[0];

    public override Godot.Position3D[] TestPoints { get; } = new Godot.Position3D[0];

    Label3D labelEarn;
    AnimationPlayer animationPlayer;
    Customer queueCustomer;

    AudioStreamPlayer cashFx;

    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        labelEarn = GetNode<Label3D>("LabelEarn");
        cashFx = GetNode<AudioStreamPlayer>("CashFX");
        animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer");

        StandPositions = new((GetNode<Position3D>("StandPosition1"), Mathf.Deg2Rad(180)),
            (GetNode<Position3D>("StandPosition2"), Mathf.Deg2Rad(90)));

        StandPositions.GetPosition(0).Released += OnStandPostion1_Released;

        base._Ready();
    }

    void OnStandPostion1_Released(StandPositions.Position position)
    {
        if (queueCustomer is null) return;

        position.Occupy();
        queueCustomer.SetStandPosition(position);
        queueCustomer = null;
    }

    public void SetQueueCustomer(Customer customer)
    {
        // Only the first waiting customer is kept, and later calls are ignored while one is
        // queued.
        if (queueCustomer is not null) return;

        queueCustomer = customer;
    }

    public override void ReleasePosition(Customer customer)
    {
        // Drops the queued customer if that customer leaves before position 0 frees up.
        if (queueCustomer == customer) queueCustomer = null;

        base.ReleasePosition(customer);
    }

    public override bool IsAvailable()
    {
        if (queueCustomer is not null) return false;

        return base.IsAvailable();
    }

    public void ShowTotalEarn(int amount)
    {
        labelEarn.Text = "+" + amount.ToString();
        animationPlayer.Play("LabelPopup");
        cashFx.Play();
    }
}
