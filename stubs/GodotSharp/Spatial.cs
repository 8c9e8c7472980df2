// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
// Nothing is rendered and no physics runs: these nodes keep the values that the scripts set and read.
namespace Godot
{
    public class Spatial : Node
    {
        public Vector3 Translation { get; set; }

        public Vector3 Rotation { get; set; }

        public Vector3 Scale { get; set; } = Vector3.One;

        public bool Visible { get; set; } = true;

        public Vector3 RotationDegrees
        {
            get => new Vector3(Mathf.Rad2Deg(Rotation.x), Mathf.Rad2Deg(Rotation.y), Mathf.Rad2Deg(Rotation.z));
            set => Rotation = new Vector3(Mathf.Deg2Rad(value.x), Mathf.Deg2Rad(value.y), Mathf.Deg2Rad(value.z));
        }

        // The parents' translations add up; their rotation and scale are not applied.
        public Vector3 GlobalTranslation
        {
            get => ParentGlobalTranslation() + Translation;
            set => Translation = value - ParentGlobalTranslation();
        }

        public void Show() => Visible = true;

        public void Hide() => Visible = false;

        /// <summary>
        /// Every node gets the same shared World here, even under different viewports; in Godot a
        /// node gets the World of its own viewport.
        /// </summary>
        public World GetWorld() => World.Default;

        private Vector3 ParentGlobalTranslation()
        {
            for (Node n = GetParent(); n != null; n = n.GetParent())
                if (n is Spatial s) return s.GlobalTranslation;
            return Vector3.Zero;
        }
    }

    public class World : Resource
    {
        internal static readonly World Default = new World();

        public RID NavigationMap => new RID(this);
    }

    public class Position3D : Spatial { }

    public class VisualInstance : Spatial
    {
        public uint Layers { get; set; } = 1;

        public void SetLayerMaskBit(int layer, bool enabled)
            => Layers = enabled ? Layers | (1u << layer) : Layers & ~(1u << layer);
    }

    public class GeometryInstance : VisualInstance
    {
        public Material MaterialOverride { get; set; }
    }

    public class MeshInstance : GeometryInstance
    {
        public Mesh Mesh { get; set; } = new ArrayMesh();
    }

    public class MultiMeshInstance : GeometryInstance
    {
        public MultiMesh Multimesh { get; set; }
    }

    public class MultiMesh : Resource
    {
        public enum TransformFormatEnum { Transform2d, Transform3d }

        private Transform[] _transforms = new Transform[0];

        public TransformFormatEnum TransformFormat { get; set; }

        public Mesh Mesh { get; set; }

        public int VisibleInstanceCount { get; set; } = -1;

        public int InstanceCount
        {
            get => _transforms.Length;
            set => System.Array.Resize(ref _transforms, value);
        }

        public void SetInstanceTransform(int instance, Transform transform) => _transforms[instance] = transform;

        public Transform GetInstanceTransform(int instance) => _transforms[instance];

        /// <summary>
        /// Gives the box of the mesh alone, ignoring the instances and their transforms, whereas
        /// Godot's MultiMesh bounds all of its instances.
        /// </summary>
        public AABB GetAabb() => Mesh?.GetAabb() ?? new AABB();
    }

    public class SpriteBase3D : GeometryInstance { }

    public class Sprite3D : SpriteBase3D { }

    public class Label3D : GeometryInstance
    {
        public string Text { get; set; } = string.Empty;
    }

    public class Light : VisualInstance
    {
        public bool ShadowEnabled { get; set; }
    }

    public class DirectionalLight : Light { }

    public class CollisionObject : Spatial { }

    public class Area : CollisionObject { }

    public class PhysicsBody : CollisionObject { }

    // MoveAndSlide moves the body by velocity * the frame's time.
    public class KinematicBody : PhysicsBody
    {
        /// <summary>
        /// Nothing is hit and upDirection is ignored, so the velocity comes back unchanged; in
        /// Godot the return is the velocity left after sliding along collisions.
        /// </summary>
        public Vector3 MoveAndSlide(Vector3 linearVelocity, Vector3? upDirection = null)
        {
            Translation += linearVelocity * (GetTree()?.FrameDelta ?? 0f);
            return linearVelocity;
        }
    }

    // RayCast.IsColliding() is false unless a caller set a collider.
    public class RayCast : Spatial
    {
        public Vector3 CastTo { get; set; } = new Vector3(0, -1, 0);

        public Object Collider { get; set; }

        public Vector3 CollisionPoint { get; set; }

        public uint CollisionMask { get; set; } = 1;

        public void SetCollisionMaskBit(int bit, bool value)
            => CollisionMask = value ? CollisionMask | (1u << bit) : CollisionMask & ~(1u << bit);

        /// <summary>
        /// Both do nothing; in Godot the first casts the ray again at once, so here the collider
        /// and point stay whatever a caller last set.
        /// </summary>
        public void ForceRaycastUpdate() { }

        public void ForceUpdateTransform() { }

        public bool IsColliding() => Collider != null;

        public Object GetCollider() => Collider;

        public Vector3 GetCollisionPoint() => CollisionPoint;
    }

    // Cameras project 1:1.
    public class Camera : Spatial
    {
        public float Fov { get; set; } = 70f;

        public Vector2 UnprojectPosition(Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.z);

        /// <summary>
        /// The camera's own transform and Fov play no part: rays start 10 above the screen point's
        /// x and z and point straight down, unlike Godot's projection.
        /// </summary>
        public Vector3 ProjectRayOrigin(Vector2 screenPoint) => new Vector3(screenPoint.x, 10f, screenPoint.y);

        public Vector3 ProjectRayNormal(Vector2 screenPoint) => new Vector3(0, -1, 0);
    }

    // Bakes at once and emits "bake_finished" deferred.
    public class NavigationMeshInstance : Spatial
    {
        public void BakeNavigationMesh(bool onThread = true) => CallDeferred(nameof(EmitSignal), "bake_finished", System.Array.Empty<object>());
    }

    public static class NavigationServer
    {
        public static void MapForceUpdate(RID map) { }
    }

    // Reaches any target: the next location is the target; "navigation_finished" when its body is within reach.
    public class NavigationAgent : Node
    {
        private Vector3 _target;
        private bool _navigating;

        private const float TargetDesiredDistance = 0.05f;

        public void SetTargetLocation(Vector3 location)
        {
            _target = location;
            _navigating = true;
        }

        public Vector3 GetNextLocation() => _target;

        public bool IsTargetReachable() => true;

        internal override void InternalProcess(float delta)
        {
            if (!_navigating || GetParent() is not Spatial body) return;
            if (body.GlobalTranslation.DistanceTo(_target) > TargetDesiredDistance) return;
            _navigating = false;
            EmitSignal("navigation_finished");
        }
    }

    public class AudioStreamPlayer : Node
    {
        public AudioStream Stream { get; set; }

        public float VolumeDb { get; set; }

        public void Play(float fromPosition = 0f) { }
    }

    public class AudioStreamPlayer3D : Spatial
    {
        public void Play(float fromPosition = 0f) { }
    }
}
