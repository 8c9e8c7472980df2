/*
 * Scene root for the farm plots, exposed through Current. LoadPlant pairs each saved chunk record
 * with the Chunks child at the same index and creates the plant named in that record. A timer
 * callback then grows the plots a third at a time and refreshes the saved info and the plant tab.
 */
using Godot;
using System;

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

		// A chunk with no known plant name keeps its data but gets no plant and no water update.
		if (plant == null) return;

		// If the plant has not run _Ready yet, setting Progress only stores its stage; the
		// matching mesh appears when _Ready runs.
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
		// section cycles through 1, 2 and 3, so section 2 grows indices 12 to 23; the null check
		// skips slots that LoadPlant has not filled.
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
