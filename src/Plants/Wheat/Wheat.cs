/*
 * Scene node for a wheat plant that works like the fruit tree but has a single mesh per stage.
 * Progress picks a stage from 1 to 5, and Stage swaps the mesh once _Ready has found the
 * MeshInstance. Harvest looks up "Wheat" in the crop catalogue rather than among the shop items.
 */
using Godot;

public sealed class Wheat : Spatial, IPlantable
{
	public static readonly string Path = "res://Plants/Wheat/Wheat.tscn";
	public static readonly PackedScene Scene = GD.Load<PackedScene>(Path);

	public static readonly Mesh Stage1 = GD.Load<Mesh>("res://Plants/Wheat/Meshs/Stage1.mesh");
	public static readonly Mesh Stage2 = GD.Load<Mesh>("res://Plants/Wheat/Meshs/Stage2.mesh");
	public static readonly Mesh Stage3 = GD.Load<Mesh>("res://Plants/Wheat/Meshs/Stage3.mesh");
	public static readonly Mesh Stage4 = GD.Load<Mesh>("res://Plants/Wheat/Meshs/Stage4.mesh");
	public static readonly Mesh Stage5 = GD.Load<Mesh>("res://Plants/Wheat/Meshs/Stage5.mesh");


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

			// These thresholds differ from the fruit tree's: 0.3 gives stage 2 here (stage 2 there
			// as well), but 0.72 gives stage 3 here and stage 4 there.
			if (_progress < 0.15f)
				Stage = 1;
			else if (_progress < 0.35f)
				Stage = 2;
			else if (_progress < 0.75f)
				Stage = 3;
			else if (_progress < 1f)
				Stage = 4;
			else
				Stage = 5;
		}
	}

	public string PlantName { get; } = "Wheat";
	/// <summary>
	/// GetCrop is used because "Wheat" exists only in ItemList.Crops; ItemList.Get would return
	/// Item.NoItem.
	/// </summary>
	public Item Harvest => ItemList.GetCrop(PlantName);
	public (int start, int end) HarvestCount { get; } = (2, 3);

	public float GrowRate { get; } = 0.0135f;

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
		// Until _Ready has fetched the MeshInstance, a stage change only stores the value; _Ready
		// then shows the stored stage.
		if (meshInstance == null) return;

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
				meshInstance.Mesh = Stage4;
				break;
			case 5:
				meshInstance.Mesh = Stage5;
				break;
		}
	}

	/// <summary>
	/// The new node starts at stage 1 with zero progress until a caller sets Progress.
	/// </summary>
	public static Wheat New() => Scene.Instance<Wheat>();
}
