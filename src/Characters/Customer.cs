/*
 * Runs one shopper's visit to the store as a state machine driven by signals rather than polling.
 * NextDestination picks a piece of furniture and asks it for a stand position. When the
 * NavigationAgent finishes, OnNavigationFinished acts on State: Shopping leads to NextAction,
 * Billing to TryBill, and Leaving to Remove. Two one-shot timers hold the pauses: timerEvent ends
 * in NextEvent, which retries Bill or seeks a new destination, and timerAction ends in NextAction.
 * Finished animations also feed back into NextAction. Every new target first gives back the
 * furniture and standPosition claim through ReleasePosition.
 */
using System.Collections.Generic;

using Godot;


/// <summary>
/// Base class for a customer in the game.<para>
///
/// It contains common properties and methods that are shared
/// among all types of customers.</para>
/// </summary>
public abstract class Customer : KinematicBody
{
    /// <summary>
    /// State moves from Shopping to WaitingBill or Billing, and finally to Leaving. NextAction does
    /// nothing while the state is WaitingBill.
    /// </summary>
    public enum Status
    {
        Shopping,
        WaitingBill,
        Billing,
        Leaving
    }

    // All Random Selectors

    private static readonly float WalkingSpeed = 0.85f;
    /// <summary>
    /// Yaw in radians that CalculateNextRotY offsets from, and the first facing target.
    /// </summary>
    private static readonly float DefaultAngleY = Mathf.Deg2Rad(90.0f);

    private static readonly PackedScene CustMan = GD.Load<PackedScene>("res://Characters/CustomerMan/CustomerMan.tscn");
    private static readonly PackedScene CustWoman = GD.Load<PackedScene>("res://Characters/CustomerWoman/CustomerWoman.tscn");

    /// <summary>
    /// Chooses which scene NewRandomCustomer instances, with an even split between the two.
    /// </summary>
    private static readonly RandomSelector CustGenderSelector = new RandomSelector(10, new()
    {
        { "Male", 0.5f },
        { "Female", 0.5f }
    });

    /// <summary>
    /// Weights for the choices in NextAction; they add up to 1.
    /// </summary>
    private static readonly RandomSelector ActionSelector = new RandomSelector(100, new()
    {
        { "Buy", 0.62f },
        { "Idle", 0.14f },
        { "Leave", 0.09f },
        { "Thoughtful", 0.13f },
        { "Counting", 0.02f }
    });

    // All private variables

    private int slotIndex = -1;
    /// <summary>
    /// Target yaw that _Process eases toward on each frame.
    /// </summary>
    private float nextRotY = DefaultAngleY;

    /// <summary>
    /// Furniture already reached on this visit. NextDestination rerolls away from these entries,
    /// and the list only grows.
    /// </summary>
    private List<Furniture> visited = new List<Furniture>();

    // All public things

    public Status State
    {
        get;
        protected set;
    }

    public Cart Cart
    {
        get;
        set;
    } = new Cart();

    // All protected/node things

    protected bool walking;
    protected bool randWalk;

    protected Tween tween;
    protected Timer timerEvent;
    protected Timer timerAction;

    protected NavigationAgent navigationAgent;
    protected AnimationPlayer animationPlayer;

    protected Furniture furniture;
    protected StandPositions.Position standPosition;

    protected AudioStreamPlayer3D pickFx;

    /// <summary>
    /// Running chance that NextAction breaks off at the current furniture. Each action adds to it,
    /// and moving on resets it to 0.
    /// </summary>
    private float leaveGain = 0;

    public override void _Ready()
    {
        pickFx = GetNode<AudioStreamPlayer3D>("PickFx");

        animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer");
        animationPlayer.Connect("animation_finished", this, nameof(OnAnimationPlayer_AnimationFinished));

        AddTween();
        AddTimers();
        AddNavigationAgent();
        // Starts the first trip only after the agent and timers exist, because NextDestination may
        // fall through to Bill or WalkToRandomLocation, which use them.
        NextDestination();
    }

    public override void _Process(float delta)
    {
        if (walking)
        {
            animationPlayer.Play("Walking", 0.2f);
            Walking();
        }
        else if (standPosition != null && IsInstanceValid(furniture))
            nextRotY = furniture.Rotation.y - standPosition.FacingOffset;
        else
            nextRotY = Rotation.y;

        // Each frame covers a quarter of the remaining angle. For example, from 0 to 90 degrees
        // the next frames read 22.5 and then about 39.4. LerpAngle takes the short way round.
        if (Rotation.y != nextRotY)
            Rotation = new Vector3(0, Mathf.LerpAngle(Rotation.y, nextRotY, 0.25f), 0);
    }

    // All public methods

    public void Bill()
    {
        // Stops both timers so that a pending NextEvent or NextAction cannot pull the customer
        // away from billing.
        timerEvent.Stop();
        timerAction.Stop();

        CounterDefault c = LevelManager.Current.Counter;

        // An empty cart skips the counter and heads straight for the door.
        if (Cart.TotalItem <= 0)
        {
            Leave();
            return;
        }

        if (c.IsAvailable())
        {
            State = Status.Billing;
            furniture = c;

            var p = furniture.GetAvailablePosition();

            SetStandPosition(p);

            // A customer placed at StandPosition2 is queued at the counter. TryBill plays the
            // paying animation only at StandPosition1.
            if (p.Marker.Name == "StandPosition2")
                c.SetQueueCustomer(this);
        }
        else
        {
            State = Status.WaitingBill;
            // Retried through timerEvent, because NextEvent calls Bill again while State is
            // WaitingBill.
            WaitNextEvent(0.5f, 1.5f);
        }
    }

    public void SetStandPosition(StandPositions.Position standPos)
    {
        // Gives back any held position first, so a customer holds at most one at a time.
        ReleasePosition();
        navigationAgent.SetTargetLocation(standPos.Pos);
        standPosition = standPos;
        walking = true;
    }

    public void WalkToRandomLocation()
    {
        int counter = 0;
        ReleasePosition();

        do
        {
            Vector3 position = new Vector3(
                Utils.NextRandFloat(-1.1f, 1.6f),
                0,
                Utils.NextRandFloat(-1.6f, 1.6f)
            );

            navigationAgent.SetTargetLocation(position);
            counter++;

            // After ten unreachable picks, it stops trying to wander and falls back to Bill.
            if (counter > 10)
            {
                Bill();
                return;
            }

        }
        while (!navigationAgent.IsTargetReachable());

        walking = true;
        // Marks the trip as a wander, so that on arrival OnNavigationFinished only pauses instead
        // of acting on furniture.
        randWalk = true;
    }

    // All private methods

    private void Walking()
    {
        Vector3 nextPos = navigationAgent.GetNextLocation();
        // DirectionTo yields a unit vector, so the speed is WalkingSpeed however far the next
        // point is.
        Vector3 velocity = GlobalTranslation.DirectionTo(nextPos);

        MoveAndSlide(velocity * WalkingSpeed);
        CalculateNextRotY(velocity);
    }

    private void CalculateNextRotY(Vector3 velocity)
    {
        Vector2 v = new Vector2(velocity.x, velocity.z);

        float angle = v.Angle();
        // Example: moving along +x gives an Angle of 0 and a yaw of 90 degrees, while moving along
        // +z gives 90 degrees and a yaw of 0.
        nextRotY = DefaultAngleY - angle;
    }

    private void OnNavigationFinished()
    {
        walking = false;
        animationPlayer.Play("Idle");

        if (randWalk)
        {
            WaitNextEvent(1.5f, 4);
            randWalk = false;
        }
        else
        {
            // The furniture is recorded on arrival even if the spot is then given up, so
            // NextDestination avoids it next time.
            visited.Add(furniture);

            if (State != Status.Leaving && standPosition != null)
                if (Translation.DistanceTo(standPosition.Pos) > 0.15f)
                {
                    ReleasePosition();
                    WaitNextEvent(0.5f, 1);
                    return;
                }

            switch (State)
            {
                case Status.Leaving:
                    Remove();
                    break;
                case Status.Shopping:
                    NextAction();
                    break;
                case Status.Billing:
                    TryBill();
                    break;
                default:
                    // This branch is reached for WaitingBill.
                    WaitNextEvent(2, 5);
                    break;
            }
        }
    }

    private void Remove()
    {
        // Releases the claim and tells LevelManager before the node is freed at the end of the
        // frame.
        Hide();
        ReleasePosition();

        animationPlayer.Stop();
        LevelManager.Current.NotifyCustomerLeft();

        QueueFree();
    }

    private void NextAction()
    {
        // Guards against timerAction or an animation finishing after Bill has started waiting.
        if (State == Status.WaitingBill) return;

        // In a new game every action is a purchase, which skips the leave roll and ActionSelector.
        if(Game.Current.IsNewGame)
        {
            BuySomething();
            return;
        }

        // GD.Randf is uniform in 0 to 1, so this fires with a chance of about leaveGain. After one
        // Buy (0.7) it moves on seven times in ten, and at 1 or more it always does.
        if (GD.Randf() > 1f - leaveGain)
        {
            leaveGain = 0;
            WaitNextEvent(1.5f, 2);
            return;
        }

        switch (ActionSelector.Select())
        {
            case "Buy":
                leaveGain += 0.7f;
                BuySomething();
                break;
            case "Idle":
                leaveGain += 0.15f;
                WaitNextAction();
                break;
            case "Thoughtful":
                leaveGain += 0.1f;
                string anim = Utils.NextRandInt(0, 1) == 0 ? "Thoughtful" : "Thoughtful_2";
                // No timer is started here. OnAnimationPlayer_AnimationFinished calls NextAction
                // when the animation ends.
                animationPlayer.Play(anim, 0.1f);
                break;
            case "Counting":
                leaveGain += 0.2f;
                animationPlayer.Play("Counting", 0.1f);
                break;
            // Like the leaveGain roll, this only leaves the current furniture, since NextEvent
            // then picks another destination.
            case "Leave":
                leaveGain = 0;
                WaitNextEvent(1, 1.5f);
                break;
        }
    }

    private void BuySomething()
    {
        // There is nothing to take here, so the customer moves on after 1 to 1.5 seconds.
        if (furniture.ItemSlots.IsEmpty)
        {
            WaitNextEvent(1, 1.5f);
            return;
        }

        int counter = 0;
        bool picked = false;
        var slots = furniture.GetItemSlotsNotEmpty();
        ItemSlots.Slot slot;
        float rate;

        do
        {
            counter++;
            slot = slots[Utils.NextRandInt(0, slots.Length - 1)];
            // The more of this item the cart already holds, the less likely another pick becomes;
            // slot.Rate lowers that penalty.
            rate = Cart.GetQuantity(slot.Item.Name) * 0.25f - slot.Rate;

            // The chance of taking is 1 - min(rate, 0.95). With 2 in the cart and a Rate of 0.1,
            // rate is 0.4 and the chance is 0.6. With 4 and a Rate of 0, the cap leaves 0.05. A
            // negative rate always takes. At most four slots are tried.
            if (GD.Randf() <= 1f - Mathf.Min(rate, 0.95f))
            {
                slotIndex = slot.Index;
                picked = true;
                break;
            }
        }
        while (counter <= 3);

        if (!picked)
        {
            WaitNextEvent(0.5f, 1.5f);
            return;
        }

        // Pinned furniture uses a single fill animation whatever the slot is.
        if (furniture.PinnedItem)
        {
            animationPlayer.Play("FillContainer", 0.2f);
        }
        else
        {
            string anim;

            // Slot 0 chooses among PickL3, PickObserve and Pickup. Slot 1 plays PickL2, slots 2
            // and 3 play PickL1, and any other slot plays Pickup.
            switch (slotIndex)
            {
                case 0:
                    anim = Utils.NextRandInt(0, 1) == 0 ? "PickL3" : (Utils.NextRandInt(0, 1) == 1 ? "PickObserve" : "Pickup");
                    break;
                case 1:
                    anim = "PickL2";
                    break;
                case 2:
                    anim = "PickL1";
                    break;
                case 3:
                    anim = "PickL1";
                    break;
                default:
                    anim = "Pickup";
                    break;
            }

            // Overrides the slot-based choice for this furniture type.
            if (furniture.MD.TypeName == "ChestFridge")
                anim = "PickD";

            animationPlayer.Play(anim, 0.2f);
        }
    }

    /// <summary>
    /// Takes from the slot chosen in BuySomething, so slotIndex must already be set.
    /// </summary>
    private void PickRandomAmount()
    {
        (Item item, int amount) = furniture.PickRandomAmount(slotIndex);

        Cart.AddItem(item, amount);
        pickFx.Play();
    }

    private void TryBill()
    {
        if (standPosition == null)
        {
            Leave();
            return;
        }

        // Only the customer at StandPosition1 plays Bill or Pay; any other customer stands by.
        if (standPosition.Marker.Name == "StandPosition1")
        {
            string anim = Utils.NextRandInt(0, 1) == 0 ? "Bill" : "Pay";
            animationPlayer.Play(anim, 0.2f);
        }
    }

    private void Pay()
    {
        // Charges the cart's total to the level, then checks the cart out.
        LevelManager.Current.Pay(Cart.TotalPrice());
        Cart.Checkout();
    }

    public void Stop()
    {
        // Halts walking and frees the spot, but leaves the timers and State untouched.
        walking = false;
        ReleasePosition();
    }

    private void Leave()
    {
        // Setting Leaving first makes OnNavigationFinished skip the distance check and call Remove
        // on arrival.
        State = Status.Leaving;
        ReleasePosition();
        navigationAgent.SetTargetLocation(LevelManager.Current.GetDoorPosition());
        walking = true;
    }

    private void ReleasePosition()
    {
        furniture?.ReleasePosition(this);
        standPosition?.Release();
        // furniture stays set; only standPosition is cleared.
        standPosition = null;
    }

    private void NextEvent()
    {
        if (State == Status.WaitingBill)
            Bill();
        else
            NextDestination();
    }

    private void WaitNextEvent(float minWait = 2, float maxWait = 5)
    {
        // Waits a random time, then calls NextEvent.
        timerEvent.WaitTime = Utils.NextRandFloat(minWait, maxWait);
        timerEvent.Start();
    }

    private void WaitNextAction()
    {
        // Waits 0.5 to 2 seconds at random, then calls NextAction.
        timerAction.WaitTime = Utils.NextRandFloat(.5f, 2);
        timerAction.Start();
    }

    public void NextDestination()
    {
        int counter = 0;
        Furniture destination = LevelManager.Layout.GetRandomDestination();

        if (destination == null)
        {
            Bill();
            return;
        }

        while (visited.Contains(destination))
        {
            counter++;

            // From the second repeat on, each loop has an 18 percent chance of wandering instead.
            if (counter > 1 && GD.Randf() < 0.18f)
            {
                WalkToRandomLocation();
                return;
            }

            // Reaching five repeats, or a 15 percent chance on each loop, ends shopping and goes
            // to Bill.
            if (counter >= 5 || GD.Randf() > 0.85f)
            {
                Bill();
                return;
            }

            destination = LevelManager.Layout.GetRandomDestination();
        }

        furniture = destination;
        // Deferred, so RequestPosition runs at idle time rather than inside the current call.
        furniture.CallDeferred("RequestPosition", this);
    }

    private void OnAnimationPlayer_AnimationFinished(string animName)
    {
        switch (animName)
        {
            case "Thoughtful":
            case "Thoughtful_2":
            case "Counting":
                // These animations chain straight into the next action with no pause.
                animationPlayer.Play("Idle", 0.1f);
                NextAction();
                break;
            case "Pickup":
            case "PickL1":
            case "PickL2":
            case "PickL3":
            case "PickD":
            case "PickObserve":
            case "FillContainer":
                // After a pick, a short timerAction pause comes before the next action. Other
                // animation names are ignored.
                WaitNextAction();
                break;
        }
    }

    private void AddNavigationAgent()
    {
        navigationAgent = GetNode<NavigationAgent>("NavigationAgent");
        navigationAgent.Connect("navigation_finished", this, nameof(OnNavigationFinished));
    }

    private void AddTimers()
    {
        timerEvent = new Timer();
        // A one-shot timer fires once per Start, so each wait is armed explicitly. As children,
        // the timers are freed together with the customer.
        timerEvent.OneShot = true;
        timerEvent.Connect("timeout", this, nameof(NextEvent));
        AddChild(timerEvent);

        timerAction = new Timer();
        timerAction.OneShot = true;
        timerAction.Connect("timeout", this, nameof(NextAction));
        AddChild(timerAction);
    }

    private void AddTween()
    {
        tween = new Tween();
        AddChild(tween);
    }

    // All static things

    public static Customer NewRandomCustomer() =>
        (CustGenderSelector.Select() == "Male" ? CustMan : CustWoman)
            .Instance<Customer>();
}
