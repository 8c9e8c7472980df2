/*
 * Drives a three-camera view of the 3D world: touch drags turn the shared pivots, while pinches
 * and the mouse wheel change one field of view copied to the main, effects and picking cameras.
 * Rotation is target-based. Input and tweens set _nextRotation, _Process eases all three pivots
 * toward it each frame, and HideWall hides the walls and corners on the side the camera looks
 * through. The viewport is published statically in _Ready, and its texture is handed to the UI
 * every frame.
 */
using Godot;

public sealed class CameraController : Spatial
{
    public static Viewport Viewport3D { get; private set; }
    public Spatial CameraPivot => camPivot;
    public Camera CameraPick => cameraPick;
    /// <summary>
    /// Yaw in degrees shifted by 45, read when a new furniture preview is turned to face the view.
    /// </summary>
    public float CameraRotation => RotationDegrees.y + 45f;

    private Spatial camPivot;
    private Camera cameraMain;
    private Spatial camFxPivot;
    private Camera cameraFx;
    private Camera cameraPick;
    private ViewportContainer viewportOverlay;

    private Vector2 _centerPoint = Vector2.Zero;
    private Vector3 _nextRotation = Vector3.Zero;

    private bool _pressing;
    private float _radius;
    private float _prevRadius;

    private static readonly float minCamFov = 32f;
    private static readonly float maxCamFov = 47f;
    private static readonly float RotateLerpRate = .8f;
    private static readonly float RotateRate = -.275f;
    private static readonly Color DefaultOutline = new Color(1f, .57f, .20f, 1f);
    private static readonly Color ErrorOutline = new Color(.85f, .10f, .10f, 1f);

    private readonly System.Collections.Generic.Dictionary<int, Vector2> _touches =
        new System.Collections.Generic.Dictionary<int, Vector2>();

    public override void _Ready()
    {
        Viewport3D = GetNode<Viewport>("Viewport3D");
        camPivot = GetNode<Spatial>("Viewport3D/CamPivot");
        cameraMain = GetNode<Camera>("Viewport3D/CamPivot/MainCamera");
        camFxPivot = GetNode<Spatial>("Viewport3D/SubViewport/ViewportFX/CamFxPivot");
        cameraFx = camFxPivot.GetNode<Camera>("CameraFx");
        cameraPick = GetNode<Camera>("CameraPick");
        viewportOverlay = GetNode<ViewportContainer>("Viewport3D/SubViewport");
        // XOR flips the Filter flag on the viewport texture rather than setting it, so running
        // this twice would restore the flag.
        Viewport3D.GetTexture().Flags ^= (uint)Texture.FlagsEnum.Filter;
    }

    public override void _Process(float delta)
    {
        // Each frame closes 80% of the remaining gap, so a 10° gap becomes 2° and then 0.4°. The
        // same value goes to all three pivots, so they never drift apart.
        camPivot.Rotation = camFxPivot.Rotation = Rotation =
            camPivot.Rotation.LinearInterpolate(_nextRotation, RotateLerpRate);
        
        InGameUI.World3dView.Texture = Viewport3D.GetTexture();
    }

    public void ApplyInput(InputEvent @event)
    {
        if (@event is InputEventScreenTouch touch && touch.Pressed)
        {
            _pressing = true;
            _touches.TryAdd(touch.Index, touch.Position);
        }
        else if (@event is InputEventScreenTouch { Pressed: false })
        {
            // Lifting any one finger ends the whole gesture and clears every tracked touch.
            _touches.Clear();
            _pressing = false;
        }
        else if (@event is InputEventScreenDrag eventDrag && _pressing && !LevelManager.World3dController.Dragging)
        {
            // After this line the dictionary holds at least the dragging finger, so
            // UpdateCenterPoint never divides by zero.
            _touches[eventDrag.Index] = eventDrag.Position;
            UpdateCenterPoint();
            PinchZoom();
            RotateView(eventDrag.Relative.x);
        }
        else if (@event is InputEventMouseButton eventMouseButton && eventMouseButton.Pressed)
        {
            var fov = cameraMain.Fov;
            switch (eventMouseButton.ButtonIndex)
            {
                case (int)ButtonList.WheelUp when fov >= minCamFov:
                    // Steps by 3 and clamps to 32–47, so 33 goes to 30 and is clamped to 32. The
                    // pick camera copies it so picking matches what is drawn.
                    cameraMain.Fov = Mathf.Clamp(fov - 3f, minCamFov, maxCamFov);
                    cameraPick.Fov = cameraFx.Fov = cameraMain.Fov;
                    break;
                case (int)ButtonList.WheelDown when fov <= maxCamFov:
                    cameraMain.Fov = Mathf.Clamp(fov + 3f, minCamFov, maxCamFov);
                    cameraPick.Fov = cameraFx.Fov = cameraMain.Fov;
                    break;
            }
        }
    }

	public void UpdateViewport()
	{
		InGameUI.World3dView.Update();
    }

    public void ToggleOutlineColor(bool overlap)
    {
        ((ShaderMaterial)viewportOverlay.Material).SetShaderParam("outline_color", overlap ? ErrorOutline : DefaultOutline);
    }

    public Vector2 UnprojectPosition(Vector3 position) => cameraPick.UnprojectPosition(position);

    private void UpdateCenterPoint()
    {
        Vector2 sum = Vector2.Zero;
        foreach (var touch in _touches)
        {
            sum += touch.Value;
        }
        _centerPoint = sum / _touches.Count;
    }

    private void PinchZoom()
    {
        // Fewer than two fingers resets both radii, so the next pinch starts from a fresh baseline
        // instead of jumping.
        if (_touches.Count < 2)
        {
            _radius = _prevRadius = 0f;
            return;
        }
        _prevRadius = _radius;
        // Radius is measured from finger index 0 to the centroid. Without that finger there is no
        // zoom, and the first sample of a pinch only records a radius.
        if (!_touches.TryGetValue(0, out var firstTouch)) return;
        _radius = (firstTouch - _centerPoint).Length();
        if (_prevRadius == 0f) return;
        // Relative shrink times 25 degrees. A previous radius of 100 and a current one of 80 give
        // 0.2 and widen the view by 5°, while spreading to 120 gives -0.2 and narrows it by 5°.
        var radiusChange = (_prevRadius - _radius) / _prevRadius;
        var newFov = cameraMain.Fov + radiusChange * 25f;
        cameraMain.Fov = Mathf.Clamp(newFov, minCamFov, maxCamFov);
        cameraPick.Fov = cameraFx.Fov = cameraMain.Fov;
    }

    private void RotateView(float relativeX)
    {
        // Maps horizontal drag to yaw at -0.275° per pixel, so 100 px right gives -27.5°. This is
        // added to the current pivot rotation, not to the old target.
        _nextRotation = camPivot.Rotation + new Vector3(0f, Mathf.Deg2Rad(relativeX * RotateRate), 0f);
        HideWall();
    }

    private void HideWall()
    {
        // Target yaw is wrapped and turned into degrees for the fixed thresholds below. At 0°
        // walls A and B show; at 90° walls A and D show.
        var angle = Mathf.Rad2Deg(Utils.WrapTauSigned(in _nextRotation.y));
        var scene = LevelManager.Current.Scene;
        scene.WallA.Visible = !(angle > 135f) && !(angle < -45f);
        scene.WallB.Visible = (!(angle > 45f) || !(angle < 180f)) && (!(angle > -180f) || !(angle < -135f));
        scene.WallC.Visible = !(angle > -45f) || !(angle < 135f);
        scene.WallD.Visible = !(angle > -135f) || !(angle < 45f);
        // A corner shows only when both walls meeting at it show, and the door frame follows wall
        // A.
        scene.CornerA.Visible = scene.WallA.Visible && scene.WallB.Visible;
        scene.CornerB.Visible = scene.WallB.Visible && scene.WallC.Visible;
        scene.CornerC.Visible = scene.WallC.Visible && scene.WallD.Visible;
        scene.CornerD.Visible = scene.WallD.Visible && scene.WallA.Visible;
        scene.DoorFrame.Visible = scene.WallA.Visible;
    }

    internal void WrapRotation()
    {
        // Wraps every axis on all three pivots, so the reset tween starts from a wrapped angle
        // instead of accumulated turns.
        Vector3 r = camPivot.Rotation;
        camFxPivot.Rotation = camPivot.Rotation = Rotation = new Vector3(
            Utils.WrapTauSigned(in r.x),
            Utils.WrapTauSigned(in r.y),
            Utils.WrapTauSigned(in r.z)
        );
    }

    internal void SetNextRotation(Vector3 rotation)
    {
        // Also the tween's target method, called by name on each step. The walls are recomputed
        // from the new target.
        _nextRotation = rotation;
        HideWall();
    }
}
