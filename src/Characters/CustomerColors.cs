/*
 * Fixed palettes that the customer classes draw from at random: hair, hat, shoe and skin tones.
 * Each color is given as a hex string, and the hat colors are used only on hair meshes that have a
 * hat surface.
 */
using Godot;


public static class CustomerColors
{
    public static readonly Color[] HairColors =
    {
        new("1A1A1A"), new("404040"), new("3E2614"), new("744017"),
        new("BF8A4C"), new("742E2E"), new("686868"), new("493D27"),new("131313")
    };

    public static readonly Color[] HatColors =
    {
        new("141C28"), new("713B84"), new("DB3D3D"), new("43CB48"),
        new("3B74B1"), new("414141"), new("5E0061"), new("4A5357"),
        new("D0CE4C"), new("111111")
    };

    public static readonly Color[] ShoeColors =
    {
        new("1A1A1A"), new("404040"), new("3E2614"), new("9D2525"),
        new("5A7831"), new("195180"), new("7E298B"), new("265720"),
        new("09003C")
    };

    public static readonly Color[] SkinColors =
    {
        new("C6A99D"), new("B89C84"), new("9E8778"), new("856B5A"), new("6B5440")
    };
}
