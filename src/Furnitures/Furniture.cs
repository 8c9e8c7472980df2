/*
 * Base class for placeable fixtures. It owns a tween for rotation and removal animations and
 * watches a test area for overlaps with other areas. It mirrors slot quantities onto mesh arrays
 * and a low-stock icon, and hands stand positions to customers. Derived classes fill ItemSlots,
 * TestPoints, StandPositions and mesh arrays, then call base._Ready, which subscribes to slot and
 * level-state events and resolves the exported node paths. Remove and RemoveOnly undo those
 * subscriptions, and both need _Ready to have run because they disconnect the test area.
 */
using System;
using System.Linq;
using Godot;

public abstract class Furniture : Spatial
{
    [Export] NodePath TestAreaPath;
    [Export] NodePath OverlapIconPath;
    [Export] NodePath StockLowIconPath;
    [Export] NodePath MeshInstancePath;

    protected Tween tween;
    protected Area testArea;
    protected Sprite3D stockLowIcon;
    protected Sprite3D overlapIcon;
    protected MeshInstance MeshInstance { get; set; }

    /// <summary>
    /// Number of areas currently inside the test area; the fixture counts as overlapping until this
    /// returns to 0.
    /// </summary>
    int _overlapCount = 0;
    /// <summary>
    /// The one customer that the base RequestPosition has granted a stand position to.
    /// </summary>
    Customer occupier;

    public abstract MetaData MD { get; }
    public abstract ItemSlots ItemSlots { get; }
    public abstract Position3D[] TestPoints { get; }
    public abstract MeshInstanceArray[] MeshInstanceArrays { get; }
    public abstract SlotLevel LevelInfo { get; }
    public int Level { get; set; } = 1;
    public StandPositions StandPositions { get; protected set; }
    public bool IsMaxLevel => LevelInfo.IsMaxLevel(Level);
    public bool Unreachable { get; set; }
    public bool Overlapping => _overlapCount > 0;
    public virtual Vector3 Offset { get; } = Vector3.Zero;
    public virtual bool PinnedItem => false;

    public Furniture()
    {
        // Created in the constructor so rotation and removal tweens are usable before _Ready.
        tween = new Tween();
        AddChild(tween);
    }
    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        InitItemslot();
        InitTestArea();

        overlapIcon = GetNode<Sprite3D>(OverlapIconPath);
        stockLowIcon = GetNode<Sprite3D>(StockLowIconPath);

        MeshInstance = GetNode<MeshInstance>(MeshInstancePath);

        LevelManager.Current.StateChanged += OnLevelManager_StateChanged;
    }

    public void ToggleError(bool show)
    {
        stockLowIcon.Hide();
        overlapIcon.Visible = show;
    }

    void OnLevelManager_StateChanged(LevelManager.Status state)
    {
        switch (state)
        {
            case LevelManager.Status.Open:
                ToggleStockLowWarning();
                break;
            case LevelManager.Status.Closed:
                ToggleError(false);
                stockLowIcon.Hide();
                break;
        }
    }

    void InitItemslot()
    {
        if (ItemSlots is null) return;

        ItemSlots.ItemChanged += OnItemSlots_ItemChanged;
        ItemSlots.ItemQuantityChanged += OnItemSlots_ItemQuantityChanged;

        ItemSlots.SetFurniture(this);
    }

    protected virtual void OnItemSlots_ItemChanged(int index, Item item)
    {
        if (MeshInstanceArrays is not null)
        {
            MeshInstanceArrays[index]?.SetMesh(item.Mesh);
        }
    }

    protected virtual void OnItemSlots_ItemQuantityChanged(ItemSlots.Slot slot)
    {
        // Example: 3 of 20 items with 8 instances gives ceil(1.2) = 2, so any non-zero stock shows
        // at least one instance when MaxInstanceCount is positive.
        if (MeshInstanceArrays?[slot.Index] is not null)
        {
            var mia = MeshInstanceArrays[slot.Index];
            float qRatio = (float)slot.Quantity / slot.MaxQuantity;
            int count = Mathf.CeilToInt(mia.MaxInstanceCount * qRatio);
            mia.SetInstanceCount(count);
        }

        ToggleStockLowWarning();
        UpdateInfo();
    }

    protected void UpdateInfo()
    {
        // Only pushes the info panel while the level state is Closed and the level reports ready.
        if (LevelManager.Current.State == LevelManager.Status.Closed && LevelManager.Current.IsReady)
        {
            Game.UserLayout.Update(UserLayout.FurnitureInfo.From(this));
        }
    }


    protected void ToggleStockLowWarning()
    {
        if (ItemSlots is null || LevelManager.Current.State == LevelManager.Status.Closed || Unreachable) return;

        // Shown when ItemRatio is 0.1 or lower; the guard leaves the icon untouched while Closed
        // or Unreachable.
        stockLowIcon.Visible = ItemSlots.ItemRatio <= 0.1f;
    }

    public void Remove()
    {
        // Detaches events at once, then lets the tween shrink, hide and finally remove the node.
        RemoveRefer();
        RemoveTween();
    }

    public void RemoveOnly()
    {
        // Same detaching, but removes the node from the layout immediately with no animation.
        RemoveRefer();
        RemoveFromLayout();
    }

    void RemoveFromLayout()
    {
        LevelManager.Layout.RemoveChild(this);
        QueueFree();
    }

    void RemoveRefer()
    {
        // These names must match the nameof handlers connected in InitTestArea; testArea is set
        // only there, so _Ready must have run.
        testArea.Disconnect("area_exited", this, "OnTestArea_AreaExited");
        testArea.Disconnect("area_entered", this, "OnTestArea_AreaEntered");

        ItemSlots?.ReleaseEvents();

        LevelManager.Layout.RemoveInvalidFurniture(this);

        LevelManager.Current.StateChanged -= OnLevelManager_StateChanged;
    }

    protected virtual void RemoveTween()
    {
        tween.InterpolateProperty(this, "scale",
                null, 0.2f * Vector3.One, 0.15f,
                Tween.TransitionType.Cubic, Tween.EaseType.In);

        tween.InterpolateCallback(this, 0.15f, "hide");
        // Called by name, so renaming RemoveFromLayout breaks removal; it fires just after hide.
        tween.InterpolateCallback(this, 0.16f, "RemoveFromLayout");
        
        tween.Start();
    }

    void InitTestArea()
    {
        testArea = GetNode<Area>(TestAreaPath);
        testArea.Connect("area_exited", this, nameof(OnTestArea_AreaExited));
        testArea.Connect("area_entered", this, nameof(OnTestArea_AreaEntered));
    }

    void OnTestArea_AreaEntered(Area area)
    {
        _overlapCount++;

        overlapIcon.Show();
        LevelManager.Layout.AddInvalidFurniture(this);
    }

    void OnTestArea_AreaExited(Area area)
    {
        // Example: two areas enter (count 2) and one leaves (count 1); the fixture still overlaps,
        // so the icon and invalid mark stay.
        _overlapCount--;

        if (Overlapping) return;

        overlapIcon.Hide();
        LevelManager.Layout.RemoveInvalidFurniture(this);
    }

    public (bool X, bool Z) TestPointsInRange(in Vector3 destination)
    {
        // Each axis starts valid and turns false once any test point falls out of range on that
        // axis, after being moved by the same delta as the furniture. With no test points both
        // stay true.
        var result = (X: true, Z: true);
        var lookDir = destination - GlobalTranslation;
        var levelManager = LevelManager.Current;

        foreach (var testPoint in TestPoints)
        {
            if(result.X && !levelManager.InRange(testPoint.GlobalTranslation.x + lookDir.x, Offset.x))
            {
                result.X = false;
            }
            if(result.Z && !levelManager.InRange(testPoint.GlobalTranslation.z + lookDir.z, Offset.z))
            {
                result.Z = false;
            }
        }
        return result;
    }

    public void RotateLeft() => TweenRotationY(-90);

    public void RotateRight() => TweenRotationY(90);

    public virtual ItemSlots.Slot[] GetItemSlotsNotEmpty() => ItemSlots.GetSlotsNotEmpty();

    public virtual (Item, int) PickRandomAmount(int index)
    {
        var slot = ItemSlots[index];
        // Requests a random amount from Utils.NextRandInt(1, 4) and returns whatever TryGetItemBy
        // reports alongside the slot's item.
        int amount = slot.TryGetItemBy(Utils.NextRandInt(1, 4));
        return (slot.Item, amount);
    }

    public StandPositions.Position GetAvailablePosition() => StandPositions.GetAvailablePosition();

    public virtual bool IsAvailable() => StandPositions.IsAvailable();

    public virtual void RequestPosition(Customer customer)
    {
        // Only one customer at a time. If the fixture is occupied or no position is free, the
        // customer is sent on to its next destination.
        if (occupier is null)
        {
            var position = GetAvailablePosition();
            if (position is not null)
            {
                occupier = customer;
                customer.SetStandPosition(position);
                return;
            }
        }
        customer.NextDestination();
    }

    public virtual void ReleasePosition(Customer customer)
    {
        // Ignores a release from any customer other than the occupier.
        if (occupier is not null && occupier == customer)
        {
            occupier = null;
        }
    }

    void TweenRotationY(float degrees)
    {
        // Converts the current radians to degrees, adds the step, and rounds through
        // ToRightAngleCeil. It then converts back to radians and tweens for 0.15 s.
        float angle = ToRightAngleRad(Mathf.Rad2Deg(Rotation.y) + degrees);
        tween.InterpolateProperty(this, "rotation", null,
            new Vector3(0, angle, 0), 0.15f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
        tween.Start();
    }

    float ToRightAngleRad(float deg) => Mathf.Deg2Rad(Utils.ToRightAngleCeil(deg));

    public void Select()
    {
        if (IsInstanceValid(MeshInstance))
        {
            // Render layer bit 1 is toggled for selection; IsInstanceValid skips a freed mesh.
            MeshInstance.SetLayerMaskBit(1, true);
        }
    }

    public void Deselect()
    {
        if (IsInstanceValid(MeshInstance))
        {
            MeshInstance.SetLayerMaskBit(1, false);
        }
    }

    public int GetUpgradeCost() => LevelInfo.GetCost(Level);

    public static float GetRate(MetaData metaData, Item item)
    {
        if (metaData is null || item is null || item == Item.NoItem) return 0;

        float attractRate = 0;
        var tags = item.Tag.GetUniqueFlags();
        foreach (var (tag, rate) in metaData.PurchaseRate.Rates)
        {
            foreach (var t in tags)
            {
                // None is skipped because HasFlag(None) is true for any value. The break adds each
                // rate entry at most once per item. Example: unique flags Liquid and Freeze
                // against ChestFridge's rates give -0.35 + 0.35 = 0.
                if (t == Item.Tags.None || !tag.HasFlag(t)) continue;
                attractRate += rate;
                break;
            }
        }

        return attractRate;
    }

    public class MetaData
    {
        public readonly static string FurnituresPath = "res://Furnitures/";
        public string BasePath => FurnituresPath + TypeName.RemoveWhiteSpace() + "/";

        public readonly static (int, int, int, int) EmptySlot = (0, 0, 0, 0);
        /// <summary>
        /// Sentinel that FurnitureList.Get returns for unknown names.
        /// </summary>
        public readonly static MetaData Error = new("ERROR", "ERROR", -1, -1, "-", EmptySlot, PurchaseRate.Empty);
        public string TypeName { get; }
        public string DisplayName { get; }
        public string Size { get; }
        public int BasePrice { get; }
        public int UnlockLevel { get; }
        public (int, int, int, int) BaseSlot { get; }
        public PurchaseRate PurchaseRate { get; }
        public Texture Icon => GD.Load<Texture>(BasePath + TypeName.RemoveWhiteSpace() + ".png");

        public MetaData(string typeName, string displayName, int basePrice, int unlockLevel, string size, (int, int, int, int) baseSlot, PurchaseRate purchaseRate)
        {
            TypeName = typeName;
            DisplayName = displayName;
            BasePrice = basePrice;
            UnlockLevel = unlockLevel;
            Size = size;
            BaseSlot = baseSlot;
            PurchaseRate = purchaseRate;
        }

        public PackedScene LoadScene() => GD.Load<PackedScene>(BasePath + TypeName.RemoveWhiteSpace() + ".tscn");
    }

    public class SlotLevel
    {
        (int Cost, int Slot0, int Slot1, int Slot2, int Slot3)[] slotLevel;

        public SlotLevel(params (int, int, int, int, int)[] slots)
        {
            slotLevel = slots;
        }

        public (int, int, int, int) GetSlot(int level)
        {
            // At max level there is no next row, so zeros are returned instead of indexing past
            // the end.
            if (IsMaxLevel(level)) return (0, 0, 0, 0);
            var (_, slot0, slot1, slot2, slot3) = slotLevel[level-1];
            return (slot0, slot1, slot2, slot3);
        }

        public int GetTotalSpace(int level, int slot)
        {
            int GetSpace(int i)
            {
                var (_, s0, s1, s2, s3) = slotLevel[i];

                if(slot == 0) return s0;
                else if(slot == 1) return s1;
                else if(slot == 2) return s2;
                else return s3;
            }

            int total = 0;
            // Caps level so the loop never reads past the table. E.g. ChestFridge slot 0 at level
            // 3 sums 5 + 6 = 11, and any level above 5 sums all four rows to 26.
            level = Mathf.Min(level, slotLevel.Length + 1);
            for (int i = 0; i < level - 1; ++i)
            {
                total += GetSpace(i);
            }

            return total;
        }

        public (int, int, int, int) GetTotalSlot(int level)
        {
            (int, int, int, int) value = (0, 0, 0, 0);
            // Sums the first level-1 rows per slot, so level 1 gives all zeros.
            for (int i = 0; i < level-1; ++i)
            {
                var (_, slot0, slot1, slot2, slot3) = slotLevel[i];
                value.Item1 += slot0;
                value.Item2 += slot1;
                value.Item3 += slot2;
                value.Item4 += slot3;
            }

            return value;
        }

        public int GetCost(int level)
        {
            // Clamping keeps level 0 or negatives on row 0, and max level or beyond returns 0.
            int i = Mathf.Clamp(level, 1, slotLevel.Length + 1);
            if (!IsMaxLevel(level) && i - 1 < slotLevel.Length)
            {
                return slotLevel[i - 1].Cost;
            }
            return 0;
        }

        /// <summary>
        /// True only at exactly Length + 1, so four rows make level 5 the max and higher levels do
        /// not count.
        /// </summary>
        public bool IsMaxLevel(int level) => slotLevel.Length == level - 1;

        public static explicit operator SlotLevel((int, int, int, int, int)[] slots) => new SlotLevel(slots);
    }

}
