/*
 * Holds a fixed, read-only lookup from furniture type name to its MetaData. It is built once in
 * the static constructor from each type's static MetaData field.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

public static class FurnitureList
{
    public readonly static IReadOnlyDictionary<string, Furniture.MetaData> FurnitureDict;

    /// <summary>
    /// Count of registered types, nine here.
    /// </summary>
    public static int Count => FurnitureDict.Keys.Count();

    static FurnitureList()
    {
        FurnitureDict = new ReadOnlyDictionary<string, Furniture.MetaData>(new Dictionary<string, Furniture.MetaData>(){
            { "Shelf", Shelf.MetaData },
            { "Plant", Plant.MetaData },
            { "OfferBin", OfferBin.MetaData },
            { "ShelfDuos", ShelfDuos.MetaData },
            { "MiniFridge", MiniFridge.MetaData },
            { "ChestFridge", ChestFridge.MetaData },
            { "DoorlessFridge", DoorlessFridge.MetaData },
            { "IceCreamMachine", IceCreamMachine.MetaData },
            { "BeverageMachine", BeverageMachine.MetaData },
        });
    }

    public static Furniture.MetaData Get(string name)
    {
        // Unknown names yield MetaData.Error, whose price and unlock level are -1, instead of
        // throwing.
        if (!FurnitureDict.TryGetValue(name, out var value))
        {
            return Furniture.MetaData.Error;
        }
        return value;
    }
}
