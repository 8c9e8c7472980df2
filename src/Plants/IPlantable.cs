/// <summary>
/// Contract for a plant a chunk grows: progress, harvested item, yield range, growth step.
/// </summary>
public interface IPlantable
{
    float Progress { get; set; }
    string PlantName { get; }
    Item Harvest { get; }
    (int start, int end) HarvestCount { get; }
    float GrowRate { get; }
}
