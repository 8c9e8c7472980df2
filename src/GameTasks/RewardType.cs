/*
 * Which balance Task.CollectReward adds to: cash, golden tickets or XP.
 */
namespace GameTasks
{
    public enum RewardType
    {
        Cash,
        Tickets,
        Xp
    }
}
