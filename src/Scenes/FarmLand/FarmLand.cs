using Godot;
using System;

public sealed class ChunkInfo : ISaveFile
{
	public static readonly string DefaultName = "chunks.dat";
	public static readonly int Count = 36;

	public bool IsModified { get; set; }
	public string FileName { get; set; } = DefaultName;
	public ChunkData[] Data { get; set; } = new ChunkData[Count];

	public class ChunkData
	{
		private string _plant = "Farmland";
		private float _progress;
		private float _water;

		public string Plant { get => _plant; set { _plant = value; } }

		public float Progress { get => _progress; set { _progress = Mathf.Clamp(value, 0, 1); } }

		public float Water { get => _water; set { _water = Mathf.Clamp(value, 0, 1); } }
	}

	public ChunkInfo()
	{
		for(var i = 0; i < Count; i++)
			Data[i] = new ChunkData();

		IsModified = true;
	}

	public void InfoUpdate()
	{
		IsModified = true;
	}
}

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

		Data.Plant = "Farmland";
		Data.Progress = 0;

		Game.Chunks.InfoUpdate();
	}

	public void TryGrow()
	{
		Data.Water -= 0.0035f;
		UpdateWaterLevel();

		if (Plant == null) return;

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

public sealed class FarmLand : Spatial
{
	public static FarmLand Current { get; private set; }

	public readonly Chunk[] Chunks = new Chunk[ChunkInfo.Count];

	private int section = 1;

	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		Current = this;
	}

	public void LoadPlant()
	{
		var chunksNode = GetNode<Spatial>("Chunks");
		for(var i = 0; i < ChunkInfo.Count; i++)
		{
			var data = Game.Chunks.Data[i];
			var chunk = chunksNode.GetChild<Chunk>(i);
			Chunks[i] = chunk;

			SetData(chunk, data);
		}
	}

	private void SetData(Chunk chunk, ChunkInfo.ChunkData data)
	{
		var plant = SelectPlant(data.Plant);
		chunk.Data = data;

		if (plant == null) return;

		plant.Progress = data.Progress;
		chunk.SetPlant(plant);
		chunk.UpdateWaterLevel();
	}

	private IPlantable SelectPlant(string name)
	{
		switch (name)
		{
			case "Apple":
				return FruitTree.New(FruitTree.Types.Apple);
			case "Orange":
				return FruitTree.New(FruitTree.Types.Orange);
			case "Wheat":
				return Wheat.New();
		}
		return null;
	}

	private void OnTimer_Timeout()
	{
		Grow();
	}

	private void Grow()
	{
		for (var i = (section - 1) * 12; i < 12 * section; i++)
		{
			Chunks[i]?.TryGrow();
		}

		section++;

		if (section > 3) section = 1;

		Game.Chunks.InfoUpdate();
		TabPagePlant.Current?.UpdateContent();
	}
}
