/*
 * Gives each male customer a random look after the shared Customer setup in base._Ready. The part
 * arrays are loaded once for the class. RandomSkin picks one mesh per part and duplicates it, so
 * the node gets its own copy instead of the shared loaded resource. It then recolors the copy from
 * the CustomerColors palettes or with RandomColor. The body keeps the mesh from its scene and only
 * has a copy recolored with a skin tone.
 */
using Godot;


public sealed class CustomerMan : Customer
{
    private static readonly Mesh[] Hair =
    {
        GD.Load<Mesh>("res://Characters/CustomerMan/Hair/Hair1.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Hair/Hair2.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Hair/Hair3.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Hair/Hair4.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Hair/Hair5.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Hair/Hair6.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Hair/Hair7.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Hair/Hair8.mesh"),
    };

    private static readonly Mesh[] Upper =
    {
        GD.Load<Mesh>("res://Characters/CustomerMan/Upper/TShirt.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Upper/TShirtHalf.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Upper/TShirtLong.tres"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Upper/ShirtShort.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Upper/Suit.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Upper/Jacket.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Upper/Vent.mesh"),
    };

    private static readonly Mesh[] Lower =
    {
        GD.Load<Mesh>("res://Characters/CustomerMan/Lower/Pant.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Lower/PantLong.mesh"),
    };

    private static readonly Mesh[] Shoe =
    {
        GD.Load<Mesh>("res://Characters/CustomerMan/Shoe/Slipper1.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Shoe/Slipper2.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Shoe/Slipper3.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Shoe/Sneaker.mesh"),
        GD.Load<Mesh>("res://Characters/CustomerMan/Shoe/LeatherShoe.mesh"),
    };

    private MeshInstance hairMesh;
    private MeshInstance upperMesh;
    private MeshInstance lowerMesh;
    private MeshInstance shoeMesh;
    private MeshInstance bodyMesh;

    public override void _Ready()
    {
        // Runs the Customer setup first, so behavior starts before the look is randomized.
        base._Ready();

        hairMesh = GetNode<MeshInstance>("Armature/Skeleton/Hair");
        upperMesh = GetNode<MeshInstance>("Armature/Skeleton/Upper");
        lowerMesh = GetNode<MeshInstance>("Armature/Skeleton/Lower");
        shoeMesh = GetNode<MeshInstance>("Armature/Skeleton/Shoe");
        bodyMesh = GetNode<MeshInstance>("Armature/Skeleton/Body");

        RandomSkin();
    }

    private void RandomSkin()
    {
        RandomHair();
        RandomUpper();
        RandomLower();
        RandomShoe();

        // Duplicated before recoloring, so only this instance's copy of the body mesh is touched.
        bodyMesh.Mesh = bodyMesh.Mesh.Duplicate<Mesh>();
        bodyMesh.Mesh.RandomColorIn(0, CustomerColors.SkinColors);
    }

    private void RandomHair()
    {
        Mesh mesh = Hair.PickRandom();

        hairMesh.Mesh = mesh.Duplicate<Mesh>();
        hairMesh.Mesh.RandomColorIn(0, CustomerColors.HairColors);

        // Checked against the picked original. Surface 1 of that hair mesh takes a color from
        // HatColors.
        if (mesh.ResourcePath == "res://Characters/CustomerMan/Hair/Hair7.mesh")
            hairMesh.Mesh.RandomColorIn(1, CustomerColors.HatColors);
    }

    private void RandomUpper()
    {
        Mesh mesh = Upper.PickRandom();

        upperMesh.Mesh = mesh.Duplicate<Mesh>();
        upperMesh.Mesh.RandomColor();

        // Only the jacket gets a second random color, on surface 1, with v at .35.
        if (mesh.ResourcePath == "res://Characters/CustomerMan/Upper/Jacket.mesh")
            upperMesh.Mesh.RandomColor(1, v: .35f);
    }

    private void RandomLower()
    {
        lowerMesh.Mesh = Lower.PickRandom().Duplicate<Mesh>();
        // Trousers are colored with v at .3, while the woman's lower garments use .50.
        lowerMesh.Mesh.RandomColor(v: .3f);
    }

    private void RandomShoe()
    {
        shoeMesh.Mesh = Shoe.PickRandom().Duplicate<Mesh>();
        // Shoe colors come only from the ShoeColors palette.
        shoeMesh.Mesh.RandomColorIn(0, CustomerColors.ShoeColors);
    }
}
