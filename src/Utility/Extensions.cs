/*
 * Extension helpers: node cleanup, a one-frame await, trimming strings by whitespace or by pixel
 * width, splitting enum flags, typed resource copies, and random picks and mesh colours drawn
 * through Utils.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public static class Extensions
{
    public static void RemoveAllChild(this Node node)
    {
        foreach (Node child in node.GetChildren())
        {
            // Detaching first takes the child out of the tree at once, while QueueFree only frees
            // it at the end of the frame.
            node.RemoveChild(child);
            child.QueueFree();
        }
    }

    /// <summary>
    /// Awaiting this resumes after the SceneTree's next idle_frame; GetTree needs the node to be
    /// inside the tree.
    /// </summary>
    public static SignalAwaiter DelayOneFrame(this Node node)
    {
        return node.ToSignal(node.GetTree(), "idle_frame");
    }

    public static string RemoveWhiteSpace(this string text)
    {
        return string.Concat(text.Where(c => !char.IsWhiteSpace(c)));
    }

    // Cuts the text until it fits in the width; callers add their own "..".
    public static string TrimLength(this string text, Font font, float width)
    {
        var length = text.Length;
        // Drops one character at a time from the end and measures each prefix; if even the first
        // character is too wide, the result is an empty string.
        while (length > 0 && font.GetStringSize(text.Substring(0, length)).x > width)
        {
            length--;
        }
        return text.Substring(0, length);
    }

    // Each single-bit flag of the enum's values that is set in the value.
    public static IEnumerable<T> GetUniqueFlags<T>(this T flags) where T : Enum
    {
        foreach (T value in Enum.GetValues(typeof(T)))
        {
            var bits = Convert.ToUInt64(value);
            // bits & (bits - 1) clears the lowest set bit, so it is zero only for single-bit
            // values: 4 (100) passes, while 6 (110) gives 4 and is skipped as a combined flag.
            if (bits != 0 && (bits & (bits - 1)) == 0 && flags.HasFlag(value))
                yield return value;
        }
    }

    public static T Duplicate<T>(this Resource resource, bool subresources = false) where T : Resource
    {
        return (T)resource.Duplicate(subresources);
    }

    public static T PickRandom<T>(this T[] array)
    {
        return array[Utils.NextRandInt(0, array.Length - 1)];
    }

    public static void RandomColor(this Mesh mesh, int surface = 0, float s = .6f, float v = .8f)
    {
        SetAlbedoColor(mesh, surface, Color.FromHsv(Utils.NextRandFloat(0f, 1f), s, v));
    }

    public static void RandomColorIn(this Mesh mesh, int surface, Color[] colors)
    {
        SetAlbedoColor(mesh, surface, colors.PickRandom());
    }

    // The duplicated mesh shares its materials with the original: colour a copy.
    private static void SetAlbedoColor(Mesh mesh, int surface, Color color)
    {
        var material = (SpatialMaterial)mesh.SurfaceGetMaterial(surface).Duplicate();
        material.AlbedoColor = color;
        mesh.SurfaceSetMaterial(surface, material);
    }
}
