/*
 * Turns screen touches into picking and dragging in the 3D world, with behaviour split by
 * LevelManager.InFarmLand. Each pick moves a RayCast child onto the camera ray under the pointer
 * and forces an immediate cast. In the shop, a press picks a Furniture and records its offset from
 * the snapped ground point, drags move it along x and z while the level is closed, and a release
 * opens its Properties tab. On the farmland, a press and release on the same Chunk selects it and
 * opens the Plant tab. SetFurnitureMode and SetFarmLandMode swap which collision mask bits the
 * object picker uses.
 */
using Godot;

public sealed class World3dController : Spatial
{
    private bool _isPressing;
    private Camera mainCamera;
    private RayCast objectPicker;
    private RayCast groundPicker;
    /// <summary>
    /// GridSize is a const, so this field can use it even though it is declared below. Ground hits
    /// snap to multiples of 0.5 on each axis.
    /// </summary>
    public static readonly Vector3 SnapStep = new(GridSize, GridSize, GridSize);
    /// <summary>
    /// Holds the furniture origin minus the snapped press point, so the piece keeps its place
    /// relative to the finger instead of jumping to it.
    /// </summary>
    private Vector3 _offset = Vector3.Zero;

    private Furniture dragFurniture;
    private Furniture selectedFurniture;

    private Chunk preselectChunk;
    private Chunk selectedChunk;

    public bool Dragging { get; private set; }

    public const float GridSize = 0.5f;

    private LevelManager LevelManager => LevelManager.Current;
    private CameraController CameraController => LevelManager.CameraController;

    public override void _Ready()
    {
        mainCamera = GetViewport().GetCamera();
        objectPicker = GetNode<RayCast>("ObjectPicker");
        groundPicker = GetNode<RayCast>("GroundPicker");
    }

    public void ApplyInput(InputEvent @event)
    {
        void TouchBeginFarmland()
        {
            // Only a Chunk hit is stored; a miss or any other object leaves an earlier
            // preselectChunk in place.
            if (TrySelectObject(out var node))
                if (node is Chunk chunk)
                    preselectChunk = chunk;
        }

        void TouchEndFarmland()
        {
            if (preselectChunk != null && TrySelectObject(out var node))
            {
                // Selection needs the press and the release over the same chunk, so a swipe that
                // ends elsewhere does nothing.
                if (preselectChunk.Equals(node))
                {
                    TabPagePlant.Current.Display(preselectChunk);
                    InGameUI.Toolbar.ShowTab(Toolbar.Tabs.Plant);
                    Audio.AudioManager.Play("ButtonPop");
                    selectedChunk?.Deselect();
                    selectedChunk = preselectChunk;
                    selectedChunk.Select();
                }
            }
        }

        void ScreenDragFarmland()
        {

        }

        void TouchBeginShop()
        {
            dragFurniture = TrySelectObject(out var hit) ? hit as Furniture : null;
            if (dragFurniture != null)
            {
                GetTouchPosOnGround(out var touchPos);
                _offset = dragFurniture.GlobalTranslation - touchPos;

                // Selecting and outlining on press happen only while the level is closed, the same
                // state ScreenDragShop requires for moving.
                if (LevelManager.State == LevelManager.Status.Closed)
                {
                    SelectObject(dragFurniture);
                    CameraController.ToggleOutlineColor(dragFurniture.Overlapping);
                }
            }
            else
            {
                _offset = Vector3.Zero;
            }
        }

        void TouchEndShop()
        {
            if (dragFurniture != null)
            {
                // When the level is closed, the piece was already selected on press. Otherwise it
                // is selected only if the release still hits the same furniture.
                if (LevelManager.State == LevelManager.Status.Closed || SelectThenCompareFurniture())
                {
                    TabPageProperties.Current.Display(dragFurniture);
                    InGameUI.Toolbar.ShowTab(Toolbar.Tabs.Properties);
                    Audio.AudioManager.Play("ButtonPop");
                }
            }
        }

        void ScreenDragShop()
        {
            if (IsInstanceValid(dragFurniture) && dragFurniture != null &&
                LevelManager.State == LevelManager.Status.Closed && GetTouchPosOnGround(out var pos))
            {
                var destination = pos + _offset;

                var initPos = dragFurniture.Translation;
                // Each axis is accepted or rejected on its own, so a blocked axis keeps its old
                // value while the other still moves. The y value never changes.
                var (updateX, updateZ) = dragFurniture.TestPointsInRange(destination);
                dragFurniture.Translation = new Vector3(
                    updateX ? destination.x : initPos.x,
                    initPos.y,
                    updateZ ? destination.z : initPos.z);

                // The sound plays only when the position actually changed, which happens once per
                // grid step rather than on every drag event.
                if (dragFurniture.Translation != initPos)
                    Audio.AudioManager.Play("ButtonPush");

                CameraController.ToggleOutlineColor(dragFurniture.Overlapping);
                Dragging = true;
            }
        }

        if (@event is InputEventScreenTouch { Pressed: true })
        {
            _isPressing = true;
            if (!LevelManager.InFarmLand)
                TouchBeginShop();
            else
                TouchBeginFarmland();
            return;
        }

        // A release always ends any drag and clears the dragged piece, whichever mode handled it.
        if (@event is InputEventScreenTouch { Pressed: false })
        {
            if (!LevelManager.InFarmLand)
                TouchEndShop();
            else
                TouchEndFarmland();

            Dragging = false;
            _isPressing = false;
            dragFurniture = null;
            return;
        }

        if (@event is InputEventScreenDrag && _isPressing)
        {
            if (!LevelManager.InFarmLand)
                ScreenDragShop();
            else
                ScreenDragFarmland();
        }
    }

    public bool CastRayFromTouch(RayCast rayCast, float length = 50)
    {
        var touchPos = GetViewport().GetMousePosition();
        var adjustedToInputOffset = new Vector2(touchPos.x, touchPos.y + InGameUI.InputOffset);

        rayCast.GlobalTranslation = mainCamera.ProjectRayOrigin(adjustedToInputOffset);
        rayCast.CastTo = mainCamera.ProjectRayNormal(adjustedToInputOffset) * length;
        // The ray is moved and aimed outside the physics step, so the transform and the cast are
        // forced now. Otherwise IsColliding would report a stale result.
        rayCast.ForceUpdateTransform();

        rayCast.ForceRaycastUpdate();
        return rayCast.IsColliding();
    }

    public bool GetChunkFromTouch(out Chunk chunk)
    {
        if (CastRayFromTouch(objectPicker))
        {
            var node = objectPicker.GetCollider() as Node;
            // The ray hits a collision body, and its scene Owner is the node that is compared with
            // Chunk.
            chunk = node.Owner as Chunk;
            return chunk != null;
        }

        chunk = null;
        return false;
    }

    public bool TrySelectObject(out Node selectedObject)
    {
        if (CastRayFromTouch(objectPicker))
        {
            var node = objectPicker.GetCollider() as Node;
            selectedObject = node.Owner;
            return true;
        }

        selectedObject = null;
        return false;
    }

    public bool GetTouchPosOnGround(out Vector3 pos)
    {
        if (CastRayFromTouch(groundPicker))
        {
            pos = groundPicker.GetCollisionPoint().Snapped(SnapStep);
            return true;
        }

        pos = Vector3.Zero;
        return false;
    }

    public void SelectFurniture(Furniture furniture)
    {
        SelectObject(furniture);
        TabPageProperties.Current.Display(furniture);
        InGameUI.Toolbar.ShowTab(Toolbar.Tabs.Properties);
    }

    private void SelectObject(Furniture next)
    {
        selectedFurniture?.Deselect();
        next.Select();
        selectedFurniture = next;
    }

    private bool SelectThenCompareFurniture()
    {
        if (TrySelectObject(out var result) && dragFurniture.Equals(result))
        {
            SelectObject((Furniture)result);
            return true;
        }

        return false;
    }

    public void SetFurnitureMode()
    {
        // Enables mask bit 2 and disables bit 6; SetFarmLandMode does the reverse, so the picker
        // tests only one of the two layers.
        objectPicker.SetCollisionMaskBit(2, true);
        objectPicker.SetCollisionMaskBit(6, false);
    }

    public void SetFarmLandMode()
    {
        objectPicker.SetCollisionMaskBit(2, false);
        objectPicker.SetCollisionMaskBit(6, true);
    }
}
