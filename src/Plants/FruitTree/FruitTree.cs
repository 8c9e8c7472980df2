/*
 * Scene node for a growing fruit tree whose model follows its growth. Setting Progress maps the
 * value to a stage from 1 to 5, and setting Stage swaps the MeshInstance's mesh; stages 4 and 5
 * choose the apple or orange mesh from Type. New instances the packed scene and sets Type, and
 * Harvest resolves the fruit through ItemList.Get using the type's name.
 */
using Godot;

public sealed class FruitTree : Spatial, IPlantable
{
	public enum Types { Apple, Orange }

	public static readonly string Path = "res://Plants/FruitTree/FruitTree.tscn";
	public static readonly PackedScene Scene = GD.Load<PackedScene>(Path);

	public static readonly Mesh Stage1 = GD.Load<Mesh>("res://Plants/FruitTree/Meshes/Stage1.mesh");
	public static readonly Mesh Stage2 = GD.Load<Mesh>("res://Plants/FruitTree/Meshes/Stage2.mesh");
	public static readonly Mesh Stage3 = GD.Load<Mesh>("res://Plants/FruitTree/Meshes/Stage3.mesh");

	public static readonly Mesh Stage4_Apple = GD.Load<Mesh>("res://Plants/FruitTree/Meshes/Stage4_Apple.mesh");
	public static readonly Mesh Stage5_Apple = GD.Load<Mesh>("res://Plants/FruitTree/Meshes/Stage5_Apple.mesh");

	public static readonly Mesh Stage4_Orange = GD.Load<Mesh>("res://Plants/FruitTree/Meshes/Stage4_Orange.mesh");
	public static readonly Mesh Stage5_Orange = GD.Load<Mesh>("res://Plants/FruitTree/Meshes/Stage5_Orange.mesh");

	public Types Type { get; set; }

	public int Stage
	{
		get => _stage;
		set
		{
			_stage = value;
			UpdateMesh();
		}
	}

	public float Progress
	{
		get => _progress;
		set
		{
			_progress = value;

			// Worked values: 0.1 gives stage 1, 0.5 gives stage 3, 0.95 gives stage 4, and any
			// value of 1 or more gives stage 5; negative values give stage 1.
			if (_progress < 0.15f)
				Stage = 1;
			else if(_progress < 0.4f)
				Stage = 2;
			else if (_progress < 0.7f)
				Stage = 3;
			else if (_progress < 1f)
				Stage = 4;
			else
				Stage = 5;
		}
	}

	public (int start, int end) HarvestCount { get; } = (1, 2);

	/// <summary>
	/// The enum names "Apple" and "Orange" match entries in ItemList.Items, so Harvest finds them.
	/// </summary>
	public string PlantName => Type.ToString();

	public Item Harvest => ItemList.Get(PlantName);

	public float GrowRate { get; } = 0.0105f;

	private int _stage = 1;
	private float _progress = 0;

	private MeshInstance meshInstance;

	public override void _Ready()
	{
		meshInstance = GetNode<MeshInstance>("MeshInstance");
		UpdateMesh();
	}

	private void UpdateMesh()
	{
		// Stage can be set before the node is ready, for example straight after New, while
		// meshInstance is still null; _Ready then applies the stored stage.
		if (meshInstance == null) return;

		// A stage outside 1 to 5 leaves the current mesh unchanged.
		switch (_stage)
		{
			case 1:
				meshInstance.Mesh = Stage1;
				break;
			case 2:
				meshInstance.Mesh = Stage2;
				break;
			case 3:
				meshInstance.Mesh = Stage3;
				break;
			case 4:
				// Any type other than Apple gets the orange mesh.
				meshInstance.Mesh = Type == Types.Apple ? Stage4_Apple : Stage4_Orange;
				break;
			case 5:
				meshInstance.Mesh = Type == Types.Apple ? Stage5_Apple : Stage5_Orange;
				break;
		}
	}

	public static FruitTree New(Types type)
	{
		var fruitTree = Scene.Instance<FruitTree>();
		fruitTree.Type = type;
		return fruitTree;
	}
}
