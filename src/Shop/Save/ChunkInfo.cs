/*
 * Save data for the farm: a fixed array of 36 per-chunk records holding plant name, growth
 * progress and water. Construction fills every slot and marks the file modified; InfoUpdate only
 * re-marks it.
 */
using Godot;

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

		/// <summary>
		/// Both numbers are clamped to 0..1, so setting 1.2 stores 1 and -0.3 stores 0.
		/// </summary>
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
