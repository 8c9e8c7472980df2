/*
 * Represents a beginner task whose completion is decided by a caller-supplied predicate, polled
 * through Check, and reported both to subscribers and to Game.TaskTracker. Check does nothing once
 * beginner tasks have ended or this task is already marked completed.
 */
using System;

namespace GameTasks
{
    public class BeginnerTask
    {
        private Tracker tracker;

        public delegate bool Tracker();

        public event Action TaskCompleted;

        public int Id { get; }

        public string Description { get; }

        public Rewards TaskRewards { get; }

        public BeginnerTask(int id, string description, Rewards rewards, Tracker tracker)
        {
            this.Id = id;
            this.Description = description;
            this.TaskRewards = rewards;
            this.tracker = tracker;
        }

        public void Check()
        {
            // BeginnerTaskStatus is indexed by Id, so it must hold an entry for this Id before
            // Check runs.
            if (Game.TaskTracker.BeginnerTaskEnd || Game.TaskTracker.BeginnerTaskStatus[Id].Completed)
            {
                return;
            }

            // A null tracker counts as not done, so such a task completes only through a direct
            // Completed call.
            if (tracker?.Invoke() ?? false)
            {
                Completed();
            }
        }

        public void Completed()
        {
            // Subscribers run before the tracker records completion, and Completed has no guard,
            // so calling it again notifies again.
            TaskCompleted?.Invoke();
            Game.TaskTracker.BeginnerTaskCompleted(Id);
        }

        public class Rewards
        {
            public int Cash { get; }

            public int GoldenTicket { get; }

            public int Xp { get; }

            public Rewards(int cash = 0, int goldenTicket = 0, int xp = 0)
            {
                Cash = cash;
                GoldenTicket = goldenTicket;
                Xp = xp;
            }
        }

        public class Status
        {
            public bool Completed { get; set; }
            public bool RewardCollected { get; set; }

            public static Status Default() => new Status
            {
                Completed = false,
                RewardCollected = false
            };
        }
    }
}
