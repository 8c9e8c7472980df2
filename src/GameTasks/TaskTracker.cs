/*
 * Keeps the player's three daily tasks, the beginner tasks' statuses and the flags about them as
 * one ISaveFile. CheckTask swaps in new daily tasks once per UTC day. Game code calls the hook
 * methods on each event; these advance matching daily tasks through CountProgress and re-check the
 * beginner tasks that the event can complete. The beginner tasks are built in code, so only their
 * statuses, keyed by id, are stored. The flag setters and the state-changing methods set
 * IsModified, and TaskUpdated reports how many daily tasks are complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace GameTasks
{
    public sealed class TaskTracker : ISaveFile
    {
        /// <summary>
        /// Receives the number of daily tasks that are currently complete.
        /// </summary>
        public delegate void TaskUpdatedHandler(int completed);

        /// <summary>
        /// Raised with 0 when new tasks are made, and with the complete count each time a task
        /// reaches its goal.
        /// </summary>
        public event TaskUpdatedHandler TaskUpdated;

        public static readonly string DefaultName = "tasks.dat";

        /// <summary>
        /// Backing fields of the three flags below, whose setters also set IsModified.
        /// </summary>
        private bool _taskReset;

        private bool _bonusRewardCollected;

        private bool _beginnerTaskEnd;

        // The beginner tasks follow the tutorial's steps; only their status is saved.
        private readonly List<BeginnerTask> beginnerTasks = new List<BeginnerTask>
        {
            new BeginnerTask(1, "Open your shop with 2 furniture.", new BeginnerTask.Rewards(cash: 500, xp: 5),
                () => LevelManager.Layout.FurnitureCount >= 2),
            // Completed by CartDialog when the cart holds them.
            new BeginnerTask(2, "Buy 2 Bread, 2 Biscuit and 2 Cake.", new BeginnerTask.Rewards(cash: 300, goldenTicket: 5, xp: 5),
                null),
            new BeginnerTask(3, "Speed up an order.", new BeginnerTask.Rewards(goldenTicket: 10, xp: 5),
                () => true),
            new BeginnerTask(4, "Put 3 kinds of items on shelves.", new BeginnerTask.Rewards(cash: 300, xp: 5),
                () => LevelManager.Layout.GetFurnitures().SelectMany(f => f.GetItemSlotsNotEmpty()).Select(s => s.Item.Name).Distinct().Count() >= 3),
            new BeginnerTask(5, "Earn 1,000 cash.", new BeginnerTask.Rewards(goldenTicket: 10, xp: 5),
                () => Game.Stats.CashEarn >= 1000),
            new BeginnerTask(6, "Fill a shelf.", new BeginnerTask.Rewards(cash: 300, xp: 5),
                () => LevelManager.Layout.GetFurnitures().Any(f => f.ItemSlots.IsFull)),
            new BeginnerTask(7, "Upgrade a furniture.", new BeginnerTask.Rewards(cash: 500, goldenTicket: 5, xp: 10),
                () => LevelManager.Layout.GetFurnitures().Any(f => f.Level > 1))
        };

        public List<Task> Tasks { get; set; }

        public bool TaskReset
        {
            get => _taskReset;
            set
            {
                _taskReset = value;
                IsModified = true;
            }
        }

        public bool BonusRewardCollected
        {
            get => _bonusRewardCollected;
            set
            {
                _bonusRewardCollected = value;
                IsModified = true;
            }
        }

        public bool BeginnerTaskEnd
        {
            get => _beginnerTaskEnd;
            set
            {
                _beginnerTaskEnd = value;
                IsModified = true;
            }
        }

        public Dictionary<int, BeginnerTask.Status> BeginnerTaskStatus { get; set; }

        public bool IsModified { get; set; }

        public string FileName { get; set; } = DefaultName;

        // Its tasks are of several kinds.
        [JsonIgnore]
        public TypeNameHandling TypeNameHandling => TypeNameHandling.Objects;

        public TaskTracker()
        {
            Tasks = new List<Task>();
            TaskReset = false;
            BonusRewardCollected = false;
            BeginnerTaskEnd = true;
            // Gives each beginner task id one default status, so BeginnerTaskCompleted and
            // BeginnerTaskRewardCollected find every listed id.
            BeginnerTaskStatus = beginnerTasks.ToDictionary(t => t.Id, t => BeginnerTask.Status.Default());
            IsModified = true;
        }

        public void CleanUp()
        {
            // Statuses of beginner tasks no longer in the list; new ones come with the constructor's defaults.
            foreach (var id in BeginnerTaskStatus.Keys.ToList())
            {
                // Loops over a copy of the keys, because removing from the dictionary while
                // enumerating Keys would throw.
                if (GetBeginnerTask(id) == null)
                {
                    BeginnerTaskStatus.Remove(id);
                    IsModified = true;
                }
            }
        }

        #region Daily tasks

        public void CheckTask()
        {
            var now = Utils.GetCurrentDateTimeUTC();
            // TaskDate holds the next reset moment; until then the current tasks stay.
            if (now < Game.Data.TaskDate)
            {
                return;
            }

            NewTasks();
            TaskReset = false;
            // The next reset is the midnight after now: a check at 15:30 sets 00:00 of the
            // following day.
            Game.Data.TaskDate = now.Date.AddDays(1);
            Game.Data.IsModified = true;
        }

        public void ResetTask()
        {
            // Replaces the tasks without moving TaskDate or clearing TaskReset.
            NewTasks();
        }

        public int GetCompletedTaskCount()
        {
            return Tasks.Count(t => t.IsCompleted());
        }

        private void NewTasks()
        {
            // These are the six kinds NewTask knows. Removing each one once picked keeps the three
            // tasks of different kinds.
            var kinds = new List<int> { 0, 1, 2, 3, 4, 5 };
            Tasks = new List<Task>();
            for (int i = 0; i < 3; i++)
            {
                int index = Utils.NextRandInt(0, kinds.Count - 1);
                Tasks.Add(NewTask(kinds[index]));
                kinds.RemoveAt(index);
            }

            BonusRewardCollected = false;
            IsModified = true;
            // Passes 0 because new tasks are built with no progress.
            TaskUpdated?.Invoke(0);
        }

        private static Task NewTask(int kind)
        {
            // A local helper that picks a random item from ItemList.Items for sell and buy tasks.
            string RandomItemName() => ItemList.Items[Utils.NextRandInt(0, ItemList.Items.Count - 1)].Name;

            // Goals differ by kind: cash goals come in hundreds, for example 100 × 7 = 700, and
            // buy goals are multiples of Item.MinPurchase.
            Task task = kind switch
            {
                0 => new SellTask { ItemName = RandomItemName(), Goal = Utils.NextRandInt(5, 20) },
                1 => new BuyTask { ItemName = RandomItemName(), Goal = Item.MinPurchase * Utils.NextRandInt(1, 4) },
                2 => new EarnCashTask { Goal = 100 * Utils.NextRandInt(5, 20) },
                3 => new SpendCashTask { Goal = 100 * Utils.NextRandInt(5, 20) },
                4 => new UpgradeTask { Goal = Utils.NextRandInt(1, 3) },
                _ => new SpeedUpTask { Goal = Utils.NextRandInt(1, 3) }
            };

            // The number is cast by position onto RewardType's Cash, Tickets and Xp.
            task.RewardType = (RewardType)Utils.NextRandInt(0, 2);
            // Cash rewards come in steps of 50, for example 50 × 4 = 200; tickets and XP share one
            // range.
            task.Reward = task.RewardType switch
            {
                RewardType.Cash => 50 * Utils.NextRandInt(2, 6),
                RewardType.Tickets => Utils.NextRandInt(2, 5),
                _ => Utils.NextRandInt(2, 5)
            };
            return task;
        }

        /// <summary>
        /// Advances each daily task of type T that is not yet complete and that match accepts; a
        /// null match accepts all.
        /// </summary>
        private void CountProgress<T>(int amount, Predicate<T> match = null) where T : Task
        {
            foreach (var task in Tasks.OfType<T>())
            {
                // Skipping complete tasks makes TaskUpdated fire once per task. For example, a
                // SellTask at 8 of 10 reaches 10 after 5 more sales, completes and reports the new
                // count; later sales pass it by.
                if (task.IsCompleted() || !(match?.Invoke(task) ?? true))
                {
                    continue;
                }

                task.AddProgress(amount);
                IsModified = true;

                if (task.IsCompleted())
                {
                    TaskUpdated?.Invoke(GetCompletedTaskCount());
                }
            }
        }

        #endregion Daily tasks

        #region Hooks

        public void CashEarn(int amount)
        {
            CountProgress<EarnCashTask>(amount);
            // Re-checks beginner task 5, whose condition reads Game.Stats.CashEarn.
            CheckBeginnerTasks(5);
        }

        public void CashSpent(int amount)
        {
            CountProgress<SpendCashTask>(amount);
        }

        public void ItemSold(string name, int amount)
        {
            // Sales count only toward sell tasks for the same plain item name.
            CountProgress<SellTask>(amount, t => t.ItemName == name);
        }

        public void ItemBuy(string name, int amount)
        {
            CountProgress<BuyTask>(amount, t => t.ItemName == name);
        }

        public void FurnitureUpgrade()
        {
            CountProgress<UpgradeTask>(1);
            CheckBeginnerTasks(7);
        }

        public void OrderSpeedUp()
        {
            CountProgress<SpeedUpTask>(1);
            CheckBeginnerTasks(3);
        }

        public void ItemSlotUpdate()
        {
            // Beginner tasks 4 and 6 read the shelves' contents, which a slot change can alter.
            CheckBeginnerTasks(4, 6);
        }

        public void LayoutSave()
        {
            // Beginner task 1 counts the layout's furniture.
            CheckBeginnerTasks(1);
        }

        // On start and resume: the tasks that read the shop's state may have been reached while away or in the tutorial.
        public void OffTimeCalculate()
        {
            CheckBeginnerTasks(1, 4, 5, 6, 7);
        }

        #endregion Hooks

        #region Beginner tasks

        public IEnumerable<BeginnerTask> GetBeginnerTasks()
        {
            return beginnerTasks;
        }

        public BeginnerTask GetBeginnerTask(int id)
        {
            // Returns null for an id that is not in the list.
            return beginnerTasks.Find(t => t.Id == id);
        }

        public void BeginnerTaskCompleted(int id)
        {
            // The status is changed in place; an id without a status throws KeyNotFoundException.
            BeginnerTaskStatus[id].Completed = true;
            IsModified = true;
        }

        public void BeginnerTaskRewardCollected(int id)
        {
            BeginnerTaskStatus[id].RewardCollected = true;
            IsModified = true;
        }

        private void CheckBeginnerTasks(params int[] ids)
        {
            foreach (var id in ids)
            {
                // Each id must be in the list, because GetBeginnerTask returns null otherwise.
                GetBeginnerTask(id).Check();
            }
        }

        #endregion Beginner tasks
    }
}
