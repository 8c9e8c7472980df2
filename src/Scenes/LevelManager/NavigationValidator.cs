/*
 * Checks furniture reachability with a NavigationAgent placed at the shop door. It marks each
 * checked piece unreachable, and toggles its error display, when no stand position can be reached.
 */
using Godot;

public sealed class NavigationValidator : Spatial
{
    private NavigationAgent agent;

    public override void _Ready()
    {
        agent = GetNode<NavigationAgent>("NavigationAgent");
    }

    public void SetDoorPosition(in Vector3 doorPos)
    {
        GlobalTranslation = doorPos;
    }

    public bool Validate(Furniture furniture)
    {
        // Pieces without stand positions fail and are left unmarked.
        if (furniture.StandPositions == null)
        {
            return false;
        }

        int numOfFail = 0;
        var allPositions = furniture.StandPositions.GetAllPositions();

        foreach (var position in allPositions)
        {
            if(!IsReachable(position.Pos)) numOfFail++;
        }

        // One reachable position is enough. An empty position list counts as unreachable, since 0
        // >= 0.
        bool unreachable = numOfFail >= allPositions.Length;

        furniture.Unreachable = unreachable;
        furniture.ToggleError(unreachable);
        return !unreachable;
    }

    public bool IsReachable(in Vector3 pos)
    {
        agent.SetTargetLocation(pos);
        return agent.IsTargetReachable();
    }
}
