/*
 * Describes a stock item by name, tag flags, base price and space per unit. Its icon and mesh are
 * loaded from resource paths built from the name the first time they are read. NoItem is a shared
 * sentinel with -1 price and space, and custom items carry a preset icon. Hashing uses only the
 * name, while Equals is not overridden, so == still compares references, which is how slots test
 * against NoItem.
 */
using Godot;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class Item
{
    public static readonly int MinPurchase = 25;

    /// <summary>
    /// Slots compare against this exact instance; its Space of -1 makes slot Size negative for any
    /// nonzero quantity.
    /// </summary>
    public static readonly Item NoItem = new Item("No Item", -1, -1, Tags.None);
 
    public static readonly string IconPath = $"res://Items/Icons/";

    public static readonly string MeshPath = $"res://Items/Meshs/";

    internal static readonly string FilePath = $"res://Items/itm.md.res";

    internal static readonly string EncryptPass = "<ENCRYPTION_PASSWORD>";
    private Mesh _mesh = null;
    private Texture _icon = null;


    public string Name { get; internal set; }
    public Tags Tag { get; internal set; }
    public int BasePrice { get; internal set; }
    public int Space { get; internal set; }

    [Flags]
    public enum Tags
    {
        None = 0,
        Room = 1 << 0,
        Freeze = 1 << 1,
        Liquid = 1 << 2,
        Plant = 1 << 3,
        Meat = 1 << 4,
        Ingredient = 1 << 5,
        Crops = 1 << 6,
        Custom = 1 << 7
    }

    public Item(string name, int basePrice, int space, Tags tag)
    {
        Name = name;
        Tag = tag;
        BasePrice = basePrice;
        Space = space;
    }

    public Texture Icon
    {
        get
        {
            // Loads on first read; if loading yields null, each later read tries again.
            if (_icon == null) LoadIcon();
            return _icon;

        }
    }

    public Mesh Mesh
    {
        get
        {
            if (_mesh == null) LoadMesh();
            return _mesh;
        }
    }

    public void LoadIcon()
    {
        // The file name is the tag prefix plus the name, passed through RemoveWhiteSpace.
        _icon = ResourceLoader.Load($"{IconPath}{GetPrefixName().RemoveWhiteSpace()}.png") as Texture;
    }

    public void LoadMesh()
    {
        // Leaves _mesh null for the sentinel, so its Mesh getter returns null.
        if (Name == "No Item") return;
        _mesh = ResourceLoader.Load($"{MeshPath}{Name.RemoveWhiteSpace()}.mesh") as Mesh;
    }

    public override string ToString()
    {
        // Serialized with Newtonsoft.Json from the public properties.
        return JsonConvert.SerializeObject(this);
    }

    public string GetPrefixName()
    {
        return GetPrefix() + Name;
    }

    private string GetPrefix()
    {
        // Ingredient is tested first, so an item with both flags gets "I_".
        if ((Tag & Tags.Ingredient) != 0) return "I_";
        if ((Tag & Tags.Crops) != 0) return "C_";
        return string.Empty;
    }
    
    public static Item CustomItem(string name, Texture icon)
    {
        // Presetting _icon means the Icon getter skips LoadIcon unless the given icon is null.
        return new Item(name,-1,-1, Tags.Custom) {_icon = icon};
    }

    public override int GetHashCode()
    {
        // Items with the same name hash alike, even when they are different instances.
        return Name.GetHashCode();
    }
}
