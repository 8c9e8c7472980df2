/*
 * Holds the player's placed furniture as a list of immutable FurnitureInfo records and turns it
 * into JSON text. Add, Update and Clear all change the list through this class and set IsModified,
 * so a saver can check that flag before writing. Update swaps out the entry found at the same
 * name, rotation and position. ToJson writes the list by hand with a JsonTextWriter into one
 * object holding a "Layout" array. Each entry in that array stores its coordinate as an x/y/z
 * object and its Items as name/quantity pairs.
 */
using Godot;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

public sealed class UserLayout : ISaveFile
{
  public static readonly string DefaultName = "layout.dat";
  public List<FurnitureInfo> Layout { get; private set; }
  public bool IsModified { get; set; }
  public string FileName { get; set; } = DefaultName;

  public UserLayout()
  {
    Layout = new List<FurnitureInfo>();
    // A fresh layout counts as modified, so it gets written at least once, even while empty.
    IsModified = true;
  }

  public void Add(in FurnitureInfo info)
  {
    IsModified = true;
    Layout.Add(info);
  }

  public void Update(FurnitureInfo info)
  {
    // The match uses name, Y rotation and position only, so level and items are ignored. An
    // upgraded or restocked piece therefore replaces its old record.
    int index = Layout.FindIndex(f => f.EqualsNameRotPos(in info));
    if (index != -1)
    {
      Layout.RemoveAt(index);
    }
    // The replacement is appended, so the entry moves to the end of the list. With no match, this
    // is the same as a plain Add.
    Add(in info);
  }

  public void Clear()
  {
    IsModified = true;
    Layout.Clear();
  }

  public string ToJson()
  {
    StringWriter stringWriter = new StringWriter();
    JsonTextWriter jsonWriter = new JsonTextWriter(stringWriter);
    jsonWriter.WriteStartObject();
    jsonWriter.WritePropertyName("Layout");
    jsonWriter.WriteStartArray();
    foreach (var furniture in Layout)
    {
      jsonWriter.WriteStartObject();
      jsonWriter.WritePropertyName("Name"); jsonWriter.WriteValue(furniture.Name);
      jsonWriter.WritePropertyName("Level"); jsonWriter.WriteValue(furniture.Level);
      jsonWriter.WritePropertyName("RotY"); jsonWriter.WriteValue(furniture.RotY);
      jsonWriter.WritePropertyName("Coordinate");
      jsonWriter.WriteStartObject();
      jsonWriter.WritePropertyName("x"); jsonWriter.WriteValue(furniture.Coordinate.x);
      jsonWriter.WritePropertyName("y"); jsonWriter.WriteValue(furniture.Coordinate.y);
      jsonWriter.WritePropertyName("z"); jsonWriter.WriteValue(furniture.Coordinate.z);
      jsonWriter.WriteEndObject();
      jsonWriter.WritePropertyName("Items");
      jsonWriter.WriteStartArray();
      foreach (var item in furniture.Items)
      {
        jsonWriter.WriteStartObject();
        jsonWriter.WritePropertyName("Name"); jsonWriter.WriteValue(item.Name);
        jsonWriter.WritePropertyName("Quantity"); jsonWriter.WriteValue(item.Quantity);
        jsonWriter.WriteEndObject();
      }
      jsonWriter.WriteEndArray();
      jsonWriter.WriteEndObject();
    }
    jsonWriter.WriteEndArray();
    jsonWriter.WriteEndObject();
    return stringWriter.ToString();
  }

  public readonly struct FurnitureInfo
  {
    public string Name { get; }
    public int Level { get; }
    public float RotY { get; }
    public Vector3 Coordinate { get; }
    public ItemInfo[] Items { get; }

    public FurnitureInfo(string name, int level, float rotY, Vector3 coordinate, ItemInfo[] items)
    {
      Name = name;
      Level = level;
      RotY = rotY;
      Coordinate = coordinate;
      Items = items;
    }

    /// <summary>
    /// RotY and Coordinate are compared with ==, with no tolerance.
    /// </summary>
    public bool EqualsNameRotPos(in FurnitureInfo info) => Name == info.Name && RotY == info.RotY && Coordinate == info.Coordinate;

    public static FurnitureInfo From(Furniture furniture)
    {
      return new FurnitureInfo(
        furniture.MD.TypeName,
        furniture.Level,
        furniture.Rotation.y,
        furniture.GlobalTranslation,
        furniture.ItemSlots.ToItemInfoArray()
      );
    }
  }

  public readonly struct ItemInfo
  {
    public string Name { get; }
    public int Quantity { get; }

    public ItemInfo(string name, int quantity)
    {
      Name = name;
      Quantity = quantity;
    }
  }
}
