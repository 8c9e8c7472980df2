/*
 * Holds placed furniture as child nodes and keeps derived views of it: a count taken at save or
 * load, the pieces flagged invalid, and the pieces customers can reach. Reachability is rebuilt on
 * each NavigationMeshBaked event from the level manager. The layout is written to and rebuilt from
 * Game.UserLayout.
 */
using System.Collections.Generic;
using Godot;

public sealed class LevelLayout : Spatial
{
    public int FurnitureCount { get; private set; }
    public List<Furniture> InvalidFurnitures { get; private set; }
    public List<Furniture> ReachableFurnitures { get; private set; }

    public delegate void ValidatedHandler(bool valid);
    public event ValidatedHandler Validated;

    public override void _Ready()
    {
        InvalidFurnitures = new List<Furniture>();
        ReachableFurnitures = new List<Furniture>();
        LevelManager.Current.NavigationMeshBaked += ValidateNavigation;
    }

    public void ValidateNavigation()
    {
        // Rebuilt from scratch, so a piece that became unreachable drops out.
        ReachableFurnitures.Clear();
        foreach (var furniture in GetFurnitures())
        {
            if (!LevelManager.NavigationValidator.Validate(furniture)) continue;
            ReachableFurnitures.Add(furniture);
        }
    }

    public void SaveLayout()
    {
        // Replaces the stored layout with one entry per child, then queues a deferred write.
        Game.UserLayout.Clear();
        foreach (var furniture in GetFurnitures())
        {
            var info = UserLayout.FurnitureInfo.From(furniture);
            Game.UserLayout.Add(in info);
        }
        Game.Current.SaveAllDataDeferred();

        // Set only here and in LoadLayout, and it drives MaxCustomerCount.
        FurnitureCount = GetChildCount();
    }

    public void LoadLayout()
    {
        foreach(var info in Game.UserLayout.Layout.ToArray())
        {
            AddFurniture(info);
            FurnitureCount = GetChildCount();
        }
    }

    public void AddInvalidFurniture(Furniture furniture)
    {
        if (!InvalidFurnitures.Contains(furniture))
            InvalidFurnitures.Add(furniture);

        // Duplicates are ignored, but the event still fires. It passes true only when no invalid
        // piece remains.
        Validated?.Invoke(InvalidFurnitures.Count <= 0);
    }

    public void RemoveInvalidFurniture(Furniture furniture)
    {
        InvalidFurnitures.Remove(furniture);
        Validated?.Invoke(InvalidFurnitures.Count <= 0);
    }

    private void AddFurniture(in UserLayout.FurnitureInfo info, string name = null)
    {
        var metadata = FurnitureList.Get(info.Name);
        // Names with no metadata are skipped without placing anything.
        if (metadata.Equals(Furniture.MetaData.Error)) return;

        var furniture = metadata.LoadScene().Instance<Furniture>();
        this.AddChild(furniture);

        furniture.Level = info.Level;
        furniture.GlobalTranslation = info.Coordinate;
        furniture.Rotation = new Vector3(0f, info.RotY, 0f);
        if (name != null) furniture.Name = name;
        furniture.Name = furniture.Name.Replace("@", string.Empty);

        for (int i = 0; i <furniture.ItemSlots.Count; i++)
        {
            // Saved items are read by slot index, so info.Items needs at least as many entries as
            // the scene has slots.
            UserLayout.ItemInfo item = info.Items[i];
            // Pinned furniture takes an ingredient, others a regular item. Every restored item is
            // registered with PlacedItems.
            if (furniture.PinnedItem)
                furniture.ItemSlots[i].Item = ItemList.GetIngredient(item.Name);
            else
                furniture.ItemSlots[i].Item = ItemList.Get(item.Name);
            furniture.ItemSlots[i].Quantity = item.Quantity;
            LevelManager.PlacedItems.AddPlaced(item.Name);
        }
    }

    public void RemoveAll()
    {
        foreach (var furniture in GetFurnitures())
        {
            // Each piece returns to the inventory at its level before its slots are emptied and it
            // is removed.
            Game.Inventory.AddFurnitureQuantity(furniture.MD.TypeName, furniture.Level, 1);
            furniture.ItemSlots.RemoveAllItems();
            furniture.RemoveOnly();
        }
        InvalidFurnitures.Clear();
        Game.Inventory.NotifyFurnitureChanged();
        TabPageProperties.Current.NoFurnitureSelected();

        System.GC.Collect(System.GC.MaxGeneration);
        System.GC.WaitForPendingFinalizers();
    }

    public Furniture GetRandomDestination()
    {
        var exceptions = new List<int>();
        while (exceptions.Count < ReachableFurnitures.Count)
        {
            // Picks random indices, remembering only those found busy. Returns null once that many
            // are rejected, or at once when nothing is reachable.
            int pickIndex =Utils.NextRandInt(0, ReachableFurnitures.Count - 1);
            if (exceptions.Contains(pickIndex)) continue;

            var destination = ReachableFurnitures[pickIndex];
            if (destination.IsAvailable()) return destination;
            exceptions.Add(pickIndex);
        }
        return null;
    }

    public IEnumerable<Furniture> GetFurnitures()
    {
        // Every child is cast to Furniture, so only Furniture nodes may be added to this layout.
        foreach (Furniture child in GetChildren())
            yield return child;
    }
}
