/*
 * Base for the player character model. _Ready caches six mesh nodes under the skeleton and starts
 * the Idle animation. SetSkin and the color setters then change the mesh materials in place,
 * without copying them, so anything else using the same material object shows the change as well.
 */
using Godot;


public abstract class Player : Spatial
{
    protected AnimationPlayer animationPlayer;

    protected MeshInstance hatMesh;
    protected MeshInstance hairMesh;
    protected MeshInstance upperMesh;
    protected MeshInstance lowerMesh;
    protected MeshInstance shoeMesh;
    protected MeshInstance bodyMesh;

    public override void _Ready()
    {
        hatMesh = GetNode<MeshInstance>("Armature/Skeleton/Hat");
        hairMesh = GetNode<MeshInstance>("Armature/Skeleton/Hair");
        upperMesh = GetNode<MeshInstance>("Armature/Skeleton/Upper");
        lowerMesh = GetNode<MeshInstance>("Armature/Skeleton/Lower");
        shoeMesh = GetNode<MeshInstance>("Armature/Skeleton/Shoe");
        bodyMesh = GetNode<MeshInstance>("Armature/Skeleton/Body");

        animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer");
        animationPlayer.Play("Idle");
    }

    public void PlayLookAroundAnim()
    {
        animationPlayer.Play("LookAround");
    }

    public void SetSkin(PlayerSkin skin)
    {
        // The body takes SkinColor, and the shirt and hat take ShirtColor.
        SetSkinColor(skin.SkinColor);
        SetUpperColor(skin.ShirtColor);
    }

    public void SetUpperColor(Color color)
    {
        var mat = upperMesh.Mesh.SurfaceGetMaterial(0) as SpatialMaterial;
        var mat2 = upperMesh.Mesh.SurfaceGetMaterial(1) as SpatialMaterial;
        var mat3 = hatMesh.Mesh.SurfaceGetMaterial(0) as SpatialMaterial;

        mat.AlbedoColor = color;
        // Surface 1 of the shirt keeps the hue and saturation but is set to value 0.6, and the hat
        // matches the shirt.
        mat2.AlbedoColor = Color.FromHsv(color.h, color.s, 0.6f);
        mat3.AlbedoColor = color;
    }

    public void SetSkinColor(Color color)
    {
        var mat = bodyMesh.Mesh.SurfaceGetMaterial(0) as SpatialMaterial;
        mat.AlbedoColor = color;
    }
}

/// <summary>
/// A value type describing a player's look, copied whenever it is assigned.
/// </summary>
public struct PlayerSkin
{
    public enum Genders
    {
        Male,
        Female
    }

    public Genders Gender { get; set; }
    public Color SkinColor { get; set; }
    public Color ShirtColor { get; set; }
}
