/*
 * Persisted game state with defaults for a new save. Setters that affect saving raise IsModified
 * so the data is known to need writing. OffTime is derived from the recorded quit time and feeds
 * the level's offline catch-up of sales and plant growth.
 */
using System;
using System.Collections.Generic;

public sealed class GameData : ISaveFile
{
    public static readonly string DefaultName = "game.dat";
    public string FileName { get; set; } = DefaultName;

    public int DataCode { get; set; }
    public DateTime QuitTime { get; set; }
    public TimeSpan OffTime { get; set; }
    public LevelManager.Status LevelStatus
    {
        get => _levelStatus;
        set
        {
            _levelStatus = value;
            // Closing is stored as Closed, so a reloaded shop never resumes mid-close.
            if (_levelStatus == LevelManager.Status.Closing)
                _levelStatus = LevelManager.Status.Closed;
            IsModified = true;
        }
    }
    public int CashRewardCount { get; set; }
    public int TicketRewardCount { get; set; }
    public int SelectedWall { get; set; }
    public int SelectedFloor { get; set; }
    public uint MarketSeed { get; set; }
    public uint MarketSeedOld { get; set; }
    public DateTime MarketRefresh { get; set; }
    public DateTime TaskDate { get; set; }
    public int[] UnlockedWalls { get; set; }
    public int[] UnlockedFloors { get; set; }
    public List<int> NotificationIds { get; set; }
    public Cart TempCart { get; set; }
    public bool IsUserRated { get; set; }

    private LevelManager.Status _levelStatus;

    public bool IsModified { get; set; }

    public GameData()
    {
        DataCode = 2;
        LevelStatus = LevelManager.Status.Closed;
        // Each array starts with a single entry of 0, the same index SelectedWall and
        // SelectedFloor start at.
        UnlockedWalls = new int[1];
        UnlockedFloors = new int[1];
        CashRewardCount = 0;
        TicketRewardCount = 0;
        SelectedWall = 0;
        SelectedFloor = 0;
        TaskDate = Utils.GetCurrentDateTimeUTC();
        QuitTime = Utils.GetCurrentDateTimeUTC();
        MarketRefresh = Utils.GetCurrentDateTimeUTC();
        NotificationIds = new List<int>();
        TempCart = new Cart();
        IsUserRated = false;
        IsModified = true;
    }

    public void RecordQuitTime()
    {
        QuitTime = Utils.GetCurrentDateTimeUTC();
        IsModified = true;
    }

    public void CalculateOffTime()
    {
        DateTime current = Utils.GetCurrentDateTimeUTC();
        // Time since the last RecordQuitTime. LevelManager divides it into sale and growth tries,
        // and a negative span yields none.
        OffTime = current.Subtract(QuitTime);
        IsModified = true;
        Game.TaskTracker.OffTimeCalculate();
    }
    
    public void ResetRewardLimit()
    {
        CashRewardCount = 0;
        TicketRewardCount = 0;
    }
}
