/*
 * Contract a level scene offers to the game: its door position, placeable range, wall, corner and
 * door-frame nodes, a delayed callback on door opening, and wall and floor material setters.
 */
using Godot;

public interface ILevelScene
{
    Vector3 DoorPosition { get; }
    float MinPlaceableRange { get; }
    float MaxPlaceableRange { get; }

    Spatial WallA { get; }
    Spatial WallB { get; }
    Spatial WallC { get; }
    Spatial WallD { get; }
    Spatial CornerA { get; }
    Spatial CornerB { get; }
    Spatial CornerC { get; }
    Spatial CornerD { get; }
    Spatial DoorFrame { get; }

    void OpenDoorThen(Godot.Object target, string method);
    void SetWallMaterial(SpatialMaterial material);
    void SetFloorMaterial(SpatialMaterial material);
}
