/*
 * A farmland tile that holds at most one plant, keeps its state in a ChunkInfo.ChunkData record,
 * and shows its water level as one of four materials. SetPlant adds the plant as a child node and
 * records its name. TryGrow drains water on each call and sometimes advances progress, which
 * UpdatePlantProgress then copies to the plant. Collect pays out the harvest and ends in
 * RemovePlant, and both SetPlant and RemovePlant call Game.Chunks.InfoUpdate after changing the
 * record.
 */
using Godot;

public class Chunk : Spatial
{
	private static readonly Material Farmland_W1 = GD.Load<Material>("res://Scenes/FarmLand/Imports/FarmLand_W1.material");
	private static readonly Material Farmland_W2 = GD.Load<Material>("res://Scenes/FarmLand/Imports/FarmLand_W2.material");
	private static readonly Material Farmland_W3 = GD.Load<Material>("res://Scenes/FarmLand/Imports/FarmLand_W3.material");
	private static readonly Material Farmland_W4 = GD.Load<Material>("res://Scenes/FarmLand/Imports/FarmLand_W4.material");

	private MeshInstance meshInstance;

	public IPlantable Plant { get; private set; }

	public ChunkInfo.ChunkData Data { get; set; }

	public override void _Ready()
	{
		meshInstance = GetNode<MeshInstance>("Chunk");
		// The mesh resource is shared by every chunk instance, so it is duplicated first;
		// otherwise UpdateWaterLevel would recolour all chunks at once.
		meshInstance.Mesh = meshInstance.Mesh.Duplicate<Mesh>();
	}

	public void SetPlant(IPlantable plant)
	{
		if (plant == null) return;

		Plant = plant;
		AddChild(plant as Spatial);

		Data.Plant = plant.PlantName;
		Game.Chunks.InfoUpdate();
	}

	public void Collect()
	{
		var isIngredient = true;
		var quantity = Utils.NextRandInt(Plant.HarvestCount.start, Plant.HarvestCount.end);

		// Crops-tagged harvests go to Materials and are shown as ingredients; anything else goes
		// to Stock.
		if (!Plant.Harvest.Tag.HasFlag(Item.Tags.Crops))
		{
			isIngredient = false;
			Game.Inventory.AddItemQuantity(Plant.Harvest.Name, quantity);
		}
		else
			Game.Inventory.AddMaterialQuantity(Plant.Harvest.Name, quantity);

		InGameUI.Current.ShowHarvestEffect(quantity, Plant.Harvest.Icon, LevelManager.CameraController.UnprojectPosition(GlobalTranslation), isIngredient, new Vector2(0, InGameUI.InputOffset + 6));

		RemovePlant();
	}

	public void RemovePlant()
	{
		if (Plant != null)
		{
			var spatial = Plant as Spatial;
			RemoveChild(spatial);
			spatial.QueueFree();
			Plant = null;
		}

		// Resetting to "Farmland" with zero progress matches a fresh ChunkData.
		Data.Plant = "Farmland";
		Data.Progress = 0;

		Game.Chunks.InfoUpdate();
	}

	public void TryGrow()
	{
		// ChunkData clamps Water at 0, so this base drain also runs on empty chunks without going
		// negative.
		Data.Water -= 0.0035f;
		UpdateWaterLevel();

		if (Plant == null) return;

		// There is no growth at water 0.01 or below; otherwise growth happens when a 0..1 roll is
		// at most water + 0.2, so water 0.5 grows about 70% of the time and 0.8 or more always
		// grows.
		if(Data.Water <= 0.01f || GD.Randf() > Data.Water + 0.2f) return;

		Data.Water -= 0.01f;
		Data.Progress += Plant.GrowRate;

		CallDeferred(nameof(UpdatePlantProgress));
	}

	public void UpdatePlantProgress()
	{
		if (Plant != null) Plant.Progress = Data.Progress;
		UpdateWaterLevel();
	}

	public void UpdateWaterLevel()
	{
		// Example: water 0.6 is not below 0.5 but is below 0.75, so W3 is applied.
		if (Data.Water < 0.25)
			meshInstance.Mesh.SurfaceSetMaterial(0, Farmland_W1);
		else if (Data.Water < 0.50)
			meshInstance.Mesh.SurfaceSetMaterial(0, Farmland_W2);
		else if (Data.Water < 0.75)
			meshInstance.Mesh.SurfaceSetMaterial(0, Farmland_W3);
		else
			meshInstance.Mesh.SurfaceSetMaterial(0, Farmland_W4);
	}

	public void Select()
	{
		if (IsInstanceValid(meshInstance))
			meshInstance.SetLayerMaskBit(1, true);
	}

	public void Deselect()
	{
		if (IsInstanceValid(meshInstance))
			meshInstance.SetLayerMaskBit(1, false);
	}
}
