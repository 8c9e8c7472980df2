/*
 * Daily tasks: each counts Progress toward a Goal and, once complete, pays Reward a single time
 * into the player's cash, golden tickets or XP, as RewardType says. The subclasses differ only in
 * the Name they build from their values. TaskTracker picks which of them a game event advances.
 */
using System;
using Newtonsoft.Json;

namespace GameTasks
{
    public abstract class Task
    {
        public event Action TaskCompleted;

        public event Action ProgressUpdated;

        [JsonIgnore]
        public abstract string Name { get; }

        public int Goal { get; set; }

        public int Progress { get; set; }

        public int Reward { get; set; }

        public RewardType RewardType { get; set; }

        public bool RewardCollected { get; set; }

        public bool IsCompleted() => Progress >= Goal;

        /// <summary>
        /// N0 groups thousands by the current culture, for example 1,500/2,000.
        /// </summary>
        public string GetProgressString() => $"{Progress:N0}/{Goal:N0}";

        /// <summary>
        /// For example, Progress 5 of Goal 20 gives 25.
        /// </summary>
        public float GetProgressPercent() => Progress * 100f / Goal;

        public void AddProgress(int amount)
        {
            // Progress is clamped at Goal, so 18 of 20 plus 5 stores 20. TaskCompleted fires on
            // every call that leaves the task complete.
            Progress = Math.Min(Progress + amount, Goal);
            ProgressUpdated?.Invoke();

            if (IsCompleted())
            {
                TaskCompleted?.Invoke();
            }
        }

        public void CollectReward()
        {
            // Pays at most once, and only when the task is complete; later calls do nothing.
            if (RewardCollected || !IsCompleted())
            {
                return;
            }

            RewardCollected = true;
            // Sets the tracker's IsModified, because the reward flag has changed.
            Game.TaskTracker.IsModified = true;

            // The status bar is animated by the caller's RewardEffect.
            switch (RewardType)
            {
                case RewardType.Cash:
                    Game.PlayerInfo.Cash += Reward;
                    break;
                case RewardType.Tickets:
                    Game.PlayerInfo.GoldenTicket += Reward;
                    break;
                case RewardType.Xp:
                    Game.PlayerInfo.Xp += Reward;
                    break;
            }
        }
    }

    public abstract class ItemTask : Task
    {
        public string ItemName { get; set; }
    }

    public sealed class SellTask : ItemTask
    {
        public override string Name => $"Sell {Goal} {ItemName}";
    }

    public sealed class BuyTask : ItemTask
    {
        public override string Name => $"Buy {Goal} {ItemName}";
    }

    public sealed class EarnCashTask : Task
    {
        public override string Name => $"Earn {Goal:N0} cash";
    }

    public sealed class SpendCashTask : Task
    {
        public override string Name => $"Spend {Goal:N0} cash";
    }

    public sealed class UpgradeTask : Task
    {
        /// <summary>
        /// A Goal of 1 gives the singular wording; other goals state the count.
        /// </summary>
        public override string Name => Goal == 1 ? "Upgrade a furniture" : $"Upgrade furniture {Goal} times";
    }

    public sealed class SpeedUpTask : Task
    {
        public override string Name => Goal == 1 ? "Speed up an order" : $"Speed up {Goal} orders";
    }
}
