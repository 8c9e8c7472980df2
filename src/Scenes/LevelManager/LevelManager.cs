/*
 * Runs the shop level. It publishes its main nodes as statics, restores the saved open or closed
 * state, and moves customers through an Open, Closing, Closed cycle counted by CustomerCount. On
 * the first frame it catches up on time away by simulating sales and plant growth, then ends
 * loading and stops processing. A finished navigation bake leads to a deferred
 * UpdateMapThenOpenShop, which forces a map update and raises NavigationMeshBaked so the layout
 * recomputes reachable furniture. A spawn timer adds customers with a chance that falls as the
 * shop fills and rises after each miss.
 */
using Godot;
using Audio;
using System;

public sealed class LevelManager : Spatial
{
    public enum Status
    {
        Open,
        Closing,
        Closed
    }

    public delegate void StateChangedHandler(Status state);

    public event Action NavigationMeshBaked;
    public event StateChangedHandler StateChanged;

    public static LevelManager Current { get; private set; }
    public static ItemTracker PlacedItems { get; } = new ItemTracker();
    public static LevelLayout Layout { get; private set; }
    public static NavigationValidator NavigationValidator { get; private set; }
    public static CameraController CameraController { get; private set; }
    public static World3dController World3dController { get; private set; }
    public static Spatial FarmLandNode { get; private set; }

    public Status State
    {
        get => _state;
        private set
        {
            _state = value;
            // Mirrored into save data first, where Closing is stored as Closed. Listeners hear
            // every change, but only Open and Closed show a flyout.
            Game.Data.LevelStatus = _state;
            StateChanged?.Invoke(_state);
            switch (_state)
            {
                case Status.Open:
                    InGameUI.Current?.ShowFlyout("Shop is open.");
                    break;
                case Status.Closed:
                    InGameUI.Current?.ShowFlyout("Shop is closed.");
                    break;
            }
        }
    }

    public int CustomerCount
    {
        get => _customerCount;
        private set => _customerCount = value;
    }

    public ILevelScene Scene { get; private set; }
    /// <summary>
    /// One customer plus one per two pieces: 0 pieces allow 1 customer, 5 pieces allow 3.
    /// </summary>
    public int MaxCustomerCount => Layout.FurnitureCount / 2 + 1;
    public bool TutorialMode { get; set; }
    public bool IsReady { get; private set; }
    public bool InFarmLand { get; private set; }
    public CounterDefault Counter { get; private set; }

    private Status _state;
    private int _customerCount;
    private float spawnGain;
    private Tween tween;
    private Timer timerSpawn;
    private Spatial customers;
    private Spatial playerNode;
    private Sprite3D targetPositionHint;
    private Furniture tempFurniture;
    private Player player;
    private NavigationMeshInstance navigationRegion;

    public LevelManager()
    {
        // Set at construction, so children reading LevelManager.Current in their own _Ready, which
        // runs before this one, already find it.
        Current = this;
    }

    public override void _Ready()
    {
        Layout = GetNode<LevelLayout>("NavigationMesh/LevelLayout");
        CameraController = GetNode<CameraController>("CameraController");
        World3dController = GetNode<World3dController>("World3dController");
        Counter = GetNode<CounterDefault>("NavigationMesh/CounterDefault");
        customers = GetNode<Spatial>("Customers");
        tween = GetNode<Tween>("Tween");
        timerSpawn = GetNode<Timer>("TimerSpawn");
        Scene = GetNode<ILevelScene>("NavigationMesh/MiniShop");
        targetPositionHint = GetNode<Sprite3D>("TargetPositionHint");
        playerNode = GetNode<Spatial>("Player");
        FarmLandNode = GetNode<Spatial>("FarmLand");
        navigationRegion = GetNode<NavigationMeshInstance>("NavigationMesh");
        navigationRegion.Connect("bake_finished", this, "OnNavigationMap_BakeFinished");
        NavigationValidator = GetNode<NavigationValidator>("NavigationValidator");
        // The validator stands at the door, so reachable means reachable from where customers
        // enter.
        NavigationValidator.SetDoorPosition(Scene.DoorPosition);
        State = Game.Data.LevelStatus;
        
        Layout.LoadLayout();
        LoadPlayer();
        LoadShopTexture();

        if (State == Status.Open)
        {
            BakeNavigationMesh();
            OpenShop();
        }
    }

    private void LoadShopTexture()
    {
        SetWallTexture(MiniShop.WallTextures[Game.Data.SelectedWall]);
        SetFloorTexture(MiniShop.FloorTextures[Game.Data.SelectedFloor]);
    }
    
    private void LoadPlayer()
    {
        PlayerSkin.Genders gender = Game.PlayerInfo.PlayerSkin.Gender;
        var scene = gender == PlayerSkin.Genders.Male ?
                GD.Load<PackedScene>("res://Characters/PlayerMan/PlayerMan.tscn") :
                GD.Load<PackedScene>("res://Characters/PlayerWoman/PlayerWoman.tscn");

        player = scene.Instance<Player>();
        playerNode.AddChild(player);
        player.SetSkin(Game.PlayerInfo.PlayerSkin);
    }

    public override void _Process(float delta)
    {
        // When open, runs the map update directly so ReachableFurnitures is filled before offline
        // sales read it. This also calls OpenShop again, restarting the spawn timer.
        if (State == Status.Open)
        {
            UpdateMapThenOpenShop();
            CalculateOffTimeItemSold();
        }
        TryGrowPlant();

        // Runs only once, because processing is switched off after loading finishes.
        IsReady = true;
        AudioManager.Play("Background");
        Game.Current.CallDeferred("LoadingScreenFadeOut");
        SetProcess(false);
    }

    public void CalculateOffTimeItemSold()
    {
        Cart tempCart = Game.Data.TempCart;
        
        // Skips the catch-up only when away under three minutes with an empty temp cart; either
        // condition alone lets it continue.
        if (Game.Data.OffTime < TimeSpan.FromMinutes(3) && tempCart.TotalItem <= 0)
        {
            return;
        }

        var furnitures = Layout.ReachableFurnitures;
        // With no reachable furniture it returns before draining the temp cart, so those items
        // wait for a later run.
        if (furnitures.Count <= 0)
        {
            return;
        }

        // One sale attempt per 20 seconds away, capped at 8000 (about 44 hours). For example, one
        // hour gives 180 tries.
        int numOfTry = Mathf.FloorToInt(Convert.ToSingle(Game.Data.OffTime.TotalSeconds / 20));
        numOfTry = Mathf.Min(numOfTry, 8000);

        Cart soldItems = new Cart();
        Item memo = Item.NoItem;
        float rateReduction = 0f;

        for (int i = 0; i < numOfTry; i++)
        {
            var furniture = furnitures[Utils.NextRandInt(0, furnitures.Count-1)];
            var slots = furniture.GetItemSlotsNotEmpty();
            if (slots.Length == 0) continue;

            var s = slots[Utils.NextRandInt(0, slots.Length - 1)];
            // A sale passes when a draw is at most 0.6 plus the slot's Rate plus rateReduction.
            // Each failure adds 0.01 to that threshold for the rest of the run.
            if (GD.Randf() > 0.6f + rateReduction + s.Rate)
            {
                rateReduction += 0.01f;
                continue;
            }
            
            // Repeating the last sold item is skipped 17.5% of the time.
            if(ReferenceEquals(s.Item, memo) && GD.Randf() > 0.825f)
                continue;

            var (item, amount) = furniture.PickRandomAmount(s.Index);
            memo = item;
            soldItems.AddItem(item, in amount);
            Game.TaskTracker.ItemSold(item.Name, amount);
        }

        // Items parked in the temp cart count as sold too, and the cart is emptied afterward.
        foreach (var (item, amount) in tempCart.ToItemEnumerable())
        {
            soldItems.AddItem(item, in amount);
            Game.TaskTracker.ItemSold(item.Name, amount);
        }
        tempCart.RemoveAll();

        if (soldItems.TotalItem <= 0) return;
        
        InGameUI.SoldItemsDialog.ShowDialog();
        InGameUI.SoldItemsDialog.SetItems(soldItems);
    }

    private void TryGrowPlant()
    {
        // One growth tick per 5 seconds away, capped at 1000 (about 83 minutes).
        int numOfTry = Mathf.FloorToInt(Convert.ToSingle(Game.Data.OffTime.TotalSeconds / 5));
        numOfTry = Mathf.Min(numOfTry, 1000);
        for (int i = 0; i < numOfTry; i++)
        {
            foreach (var data in Game.Chunks.Data)
            {
                // Each tick drains 0.0025 water. Bare Farmland, water at or below 0.01, or a draw
                // above water + 0.2 skips growth, so water 0.5 grows 70% of the time. Growth costs
                // another 0.0075 water for 0.0125 progress.
                data.Water -= 0.0025f;
                if (data.Plant == "Farmland" || data.Water <= 0.01f || GD.Randf() > data.Water + 0.2f)
                    continue;
                data.Water -= 0.0075f;
                data.Progress += 0.0125f;
            }
        }
        FarmLand.Current.LoadPlant();
    }

    public void Pay(int amount)
    {
        Counter.ShowTotalEarn(amount);
        Game.PlayerInfo.AddCash(amount);
    }

    public void MoveToTempCart()
    {
        // Copies each customer's cart into the saved temp cart; the customers keep their own
        // carts.
        foreach (Customer node in customers.GetChildren())
        {
            foreach (var (item, amount) in node.Cart.ToItemEnumerable())
            {
                Game.Data.TempCart.AddItem(item, in amount);
            }
        }
        Game.Data.IsModified = true;
    }
    
    public void OpenShop()
    {
        State = Status.Open;
        StartSpawn();
    }

    public void CloseShop()
    {
        // Stops spawns and sends shoppers to bill. With nobody inside it goes straight to Closed;
        // otherwise NotifyCustomerLeft finishes the change when the last customer leaves.
        State = Status.Closing;
        timerSpawn.Stop();
        ForceBill();
        if (CustomerCount <= 0)
        {
            State = Status.Closed;
            CustomerCount = 0;
        }
    }

    public void NotifyCustomerLeft()
    {
        CustomerCount -= 1;
        if (State != Status.Closing || CustomerCount > 0) return;
        State = Status.Closed;
        // Resetting to zero keeps a count below zero from carrying over.
        CustomerCount = 0;
    }

    public void BakeNavigationMesh()
    {
        navigationRegion.BakeNavigationMesh(false);
    }

    public Vector3 GetDoorPosition()
    {
        return Scene.DoorPosition;
    }

    public void CreateTempFurniture(PackedScene scene, int level)
    {
        // Builds a hidden preview piece under the layout, with its yaw taken from the camera
        // through Utils.ToRightAngleWrapped. The other TempFurniture methods move, test and remove
        // it.
        tempFurniture = scene.Instance<Furniture>();
        Layout.AddChild(tempFurniture);
        tempFurniture.Name = tempFurniture.Name.Replace("@", string.Empty);
        tempFurniture.Level = level;
        HideTempFurniture();

        var rotation = CameraController.CameraRotation;
        var wrapped = Utils.ToRightAngleWrapped(in rotation);
        tempFurniture.RotationDegrees = new Vector3(0f, wrapped, 0f);
    }

    public bool TempFurnitureInRange(Vector3 pos)
    {
        // Tests the position shifted by the piece's Offset, the same shift
        // SetTempFurniturePosition applies, and both axes must pass.
        var (xInRange, zInRange) = tempFurniture.TestPointsInRange(pos + tempFurniture.Offset);
        return xInRange & zInRange;
    }

    public void SetTempFurniturePosition(Vector3 pos)
    {
        tempFurniture.Show();
        tempFurniture.Translation = pos + tempFurniture.Offset;
    }

    public void HideTempFurniture()
    {
        tempFurniture.Translation = new Vector3(0f, 3f, 0f);
        tempFurniture?.Hide();
    }

    public void RemoveTempFurniture()
    {
        tempFurniture.RemoveOnly();
    }

    public void SetDirectShadowEnabled(bool enabled)
    {
        GetNode<DirectionalLight>("DirectionalLight").ShadowEnabled = enabled;
    }
    
    public bool InRange(in float value, in float offset)
    {
        // The range shrinks by offset at both ends: with limits 0 and 10 and an offset of 1,
        // values from 1 to 9 pass.
        return value >= Scene.MinPlaceableRange + offset &&
               value <= Scene.MaxPlaceableRange - offset;
    }

    public void SetWallTexture(SpatialMaterial material)
    {
        Scene.SetWallMaterial(material);
    }
    
    public void SetFloorTexture(SpatialMaterial material)
    {
        Scene.SetFloorMaterial(material);
    }

    private void ForceBill()
    {
        foreach (var node in customers.GetChildren())
        {
            var customer = node as Customer;
            if (customer?.State == Customer.Status.Shopping)
                customer.Bill();
        }
    }

    public void StopSpawn()
    {
        timerSpawn.Stop();
    }

    private void StartSpawn()
    {
        timerSpawn.WaitTime = Utils.NextRandFloat(1.5f, 6f);
        timerSpawn.Start();
    }

    private void OnTimerSpawn_Timeout()
    {
        // Rearms first, so the timer keeps running whether or not this tick spawns.
        timerSpawn.WaitTime = Utils.NextRandFloat(4.5f, 9.5f);
        timerSpawn.Start();
        // Crowding lowers the chance. With 2 of 4 customers, reduce is 0.225, so the draw must
        // beat 0.475 minus spawnGain, about 52.5% at zero gain. Tutorial mode always passes.
        var reduce = CustomerCount == 0 ? 0f : (float)CustomerCount / MaxCustomerCount * 0.45f;
        
        bool ShouldSpawn()
        {
            return GD.Randf() > (0.25f + reduce) - spawnGain || TutorialMode;
        }
        
        // A passed draw still spawns nothing at the cap or with no furniture. Any miss adds 0.025
        // to spawnGain, and a spawn resets it.
        if (ShouldSpawn() && CustomerCount < MaxCustomerCount && Layout.FurnitureCount > 0)
        {
            SpawnCustomer();
            spawnGain = 0f;
            return;
        }

        spawnGain += 0.025f;
    }

    public void ForcedCloseShop()
    {
        // Customers are paid in full and freed without NotifyCustomerLeft, so the count is zeroed
        // directly.
        foreach (Customer customer in customers.GetChildren())
        {
            customer.Stop();
            Game.PlayerInfo.AddCash(customer.Cart.TotalPrice());
            customer.Cart.Checkout();
            customer.QueueFree();
        }
        State = Status.Closed;
        CustomerCount = 0;
    }

    public void SpawnCustomer()
    {
        // NewCustomer is invoked by name once the door has opened.
        Scene.OpenDoorThen(this, "NewCustomer");
    }

    private void NewCustomer()
    {
        // State is read when the callback runs, so a shop closed in the meantime gets no customer.
        if(State == Status.Open)
        {
			var customer = Customer.NewRandomCustomer();
            customers.AddChild(customer);
            customer.GlobalTranslation = GetDoorPosition();
            CustomerCount += 1;
        }
    }

    private void OnNavigationMap_BakeFinished()
    {
        // Deferred, so the map update and opening run after the bake signal handler returns.
        CallDeferred("UpdateMapThenOpenShop");
    }

    private void UpdateMapThenOpenShop()
    {
        NavigationServer.MapForceUpdate(GetWorld().NavigationMap);
        NavigationMeshBaked?.Invoke();
        OpenShop();
    }

    public void SetTargetPositionHintVisible(bool visible)
    {
        targetPositionHint.Visible = visible;
    }

    public Vector2 GetUnprojectedHintPosition()
    {
        return CameraController.CameraPick.UnprojectPosition(targetPositionHint.GlobalTranslation);
    }

    public void ResetCameraRotation()
    {
        CameraController.WrapRotation();
        // Wraps first, then tweens the target from the current pivot angle to zero over 0.75 s.
        // Each step calls SetNextRotation, and the camera's own easing follows.
        tween.InterpolateMethod(CameraController, "SetNextRotation", CameraController.CameraPivot.Rotation, Vector3.Zero, 0.75f, Tween.TransitionType.Sine, Tween.EaseType.InOut);
        tween.Start();
    }

    public void ToggleFarmLand()
    {
        // The toolbar, world input mode and visibility of the player, customers and navigation
        // region swap together between shop and farmland.
        if (InFarmLand)
        {
            InFarmLand = false;
            InGameUI.Toolbar.InShop();
            World3dController.SetFurnitureMode();
            FarmLandNode.Hide();
            playerNode.Show();
            customers.Show();
            navigationRegion.Show();
        }
        else
        {
            InFarmLand = true;
            InGameUI.Toolbar.InFarmLand();
            World3dController.SetFarmLandMode();
            FarmLandNode.Show();
            playerNode.Hide();
            customers.Hide();
            navigationRegion.Hide();
        }
    }
}
