/*
 * The shop room scene, which fulfils ILevelScene by exposing its child walls, corners, door frame
 * and door marker, and by applying one chosen material to all four walls or to the floor. _Ready
 * resolves every child node by name, so none of the members work before the node has entered the
 * tree. OpenDoorThen plays the door animation and has the Tween call the given method on the
 * target after a fixed delay.
 */
using Godot;

public sealed class MiniShop : Spatial, ILevelScene
{
    /// <summary>
    /// Both arrays are loaded once, when the class is initialised; each entry is a SpatialMaterial
    /// that SetWallMaterial or SetFloorMaterial can take.
    /// </summary>
    public static readonly SpatialMaterial[] WallTextures =
    {
        GD.Load<SpatialMaterial>("res://Scenes/MiniShop/Materials/Wall_Default.tres"),
        GD.Load<SpatialMaterial>("res://Scenes/MiniShop/Materials/Wall_Bricks.tres"),
        GD.Load<SpatialMaterial>("res://Scenes/MiniShop/Materials/Wall_BlackStripe.tres"),
        GD.Load<SpatialMaterial>("res://Scenes/MiniShop/Materials/Wall_Wave.tres"),
        GD.Load<SpatialMaterial>("res://Scenes/MiniShop/Materials/Wall_WoodenStripe.tres"),
    };

    public static readonly SpatialMaterial[] FloorTextures =
    {
        GD.Load<SpatialMaterial>("res://Scenes/MiniShop/Materials/Floor_Default.tres"),
        GD.Load<SpatialMaterial>("res://Scenes/MiniShop/Materials/Floor_Checker.tres"),
        GD.Load<SpatialMaterial>("res://Scenes/MiniShop/Materials/Floor_GreyTiles.tres"),
        GD.Load<SpatialMaterial>("res://Scenes/MiniShop/Materials/Floor_Carpet.tres"),
        GD.Load<SpatialMaterial>("res://Scenes/MiniShop/Materials/Floor_Wooden.tres"),
    };

    /// <summary>
    /// Seconds the Tween waits before OpenDoorThen's callback runs.
    /// </summary>
    private static readonly float DoorOpenTime = 0.5f;

    // The shop's floor: customers walk x -1.1..1.6, z -1.6..1.6 (Customer.WalkToRandomLocation), and the tutorial's
    // red area is at x -2 (TutorialList.cs); LevelManager.InRange takes one range for both axes.
    public float MinPlaceableRange => -2f;
    public float MaxPlaceableRange => 1.6f;

    /// <summary>
    /// Read live from the marker's global transform, so it follows the scene if the scene is moved.
    /// </summary>
    public Vector3 DoorPosition => doorPosition.GlobalTranslation;

    public Spatial WallA => wallA;
    public Spatial WallB => wallB;
    public Spatial WallC => wallC;
    public Spatial WallD => wallD;
    public Spatial CornerA { get; private set; }
    public Spatial CornerB { get; private set; }
    public Spatial CornerC { get; private set; }
    public Spatial CornerD { get; private set; }
    public Spatial DoorFrame { get; private set; }

    private MeshInstance wallA;
    private MeshInstance wallB;
    private MeshInstance wallC;
    private MeshInstance wallD;
    private MeshInstance floor;
    private Position3D doorPosition;
    private AnimationPlayer animationPlayer;
    private Tween tween;

    public override void _Ready()
    {
        wallA = GetNode<MeshInstance>("WallA");
        wallB = GetNode<MeshInstance>("WallB");
        wallC = GetNode<MeshInstance>("WallC");
        wallD = GetNode<MeshInstance>("WallD");
        CornerA = GetNode<Spatial>("CornerA");
        CornerB = GetNode<Spatial>("CornerB");
        CornerC = GetNode<Spatial>("CornerC");
        CornerD = GetNode<Spatial>("CornerD");
        DoorFrame = GetNode<Spatial>("DoorFrame");
        floor = GetNode<MeshInstance>("Floor");
        doorPosition = GetNode<Position3D>("DoorPosition");
        animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer");
        tween = GetNode<Tween>("Tween");
    }

    public void OpenDoorThen(Godot.Object target, string method)
    {
        animationPlayer.Play("OpenDoor");
        // The callback fires DoorOpenTime after the call, independent of how long the OpenDoor
        // animation actually lasts.
        tween.InterpolateCallback(target, DoorOpenTime, method);
        tween.Start();
    }

    public void SetWallMaterial(SpatialMaterial material)
    {
        // MaterialOverride replaces the material on every surface of each wall mesh.
        wallA.MaterialOverride = material;
        wallB.MaterialOverride = material;
        wallC.MaterialOverride = material;
        wallD.MaterialOverride = material;
    }

    public void SetFloorMaterial(SpatialMaterial material)
    {
        floor.MaterialOverride = material;
    }
}
