/*
 * Holds the player's saved name, cash, golden tickets, experience, level, skin and purchases. Each
 * value setter marks the file modified and raises its change event, and the cash setter also
 * reports the difference to Game.Stats and Game.TaskTracker. Setting Xp carries any overflow into
 * Level using GetMaxExperience, with level capped at 20. The JSON constructor fills the backing
 * fields directly, so loading raises no events and records no stats; Update then broadcasts all
 * four values.
 */
using AndroidIAP;
using Godot;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

public sealed class PlayerInfo : ISaveFile
{
    public delegate void ValueUpdateHandler(float newValue);

    public event ValueUpdateHandler XpChanged;

    public event ValueUpdateHandler LevelChanged;

    public event ValueUpdateHandler CashChanged;

    public event ValueUpdateHandler TicketChanged;

    public static readonly string DefaultName = "info.dat";

    private int _cash;

    private int _goldenTicket;

    private int _xp;

    private int _level;

    public string Name { get; set; }

    public int Cash
    {
        get => _cash;
        set
        {
            // This runs before the field is overwritten so that RecordStats still sees the old
            // amount.
            RecordStats(_cash, value);

            _cash = value;
            this.IsModified = true;
            this.CashChanged?.Invoke(_cash);
        }
    }

    public int GoldenTicket
    {
        get => _goldenTicket;
        set
        {
            _goldenTicket = value;
            this.IsModified = true;
            this.TicketChanged?.Invoke(_goldenTicket);
        }
    }

    public int Xp
    {
        get => _xp;
        set
        {
            // At the level cap, new XP is dropped and neither the flag nor the event is touched.
            if (this.Level >= 20)
            {
                return;
            }
            _xp = value;

            int maxXp = PlayerInfo.GetMaxExperience(this.Level);
            // Setting 35 XP at level 1 gives 35 − 10 = 25 at level 2, then 25 − 20 = 5 at level 3,
            // where 5 is below 30 and the loop stops.
            while (_xp >= maxXp)
            {
                _xp -= maxXp;
                this.Level += 1;

                maxXp = PlayerInfo.GetMaxExperience(this.Level);
            }

            // Whatever XP is left once level 20 is reached is cleared, so a capped player always
            // shows 0.
            if (this.Level >= 20)
            {
                _xp = 0;
            }
            this.IsModified = true;
            this.XpChanged?.Invoke(_xp);
        }
    }

    public int Level
    {
        get => _level;
        set
        {
            _level = value;
            // Values above 20 are clamped, and lower values, including zero or negatives, are
            // stored as given.
            if (_level >= 20)
            {
                _level = 20;
            }
            this.IsModified = true;
            this.LevelChanged?.Invoke(_level);
        }
    }

    public PlayerSkin PlayerSkin { get; set; }

    public Dictionary<string, Purchase> Purchases { get; set; }

    public bool IsModified { get; set; }

    public string FileName { get; set; } = DefaultName;

    public PlayerInfo()
    {
        this.Name = string.Empty;
        // Xp is set while Level is still 0, where GetMaxExperience falls back to 999, so the zero
        // value triggers no level-up. Level is only set afterwards.
        this.Xp = 0;
        this.Level = 1;

        // An initial stack
        this.Cash = 3800;
        // Cash and GoldenTicket go through their setters here, so the starting amounts raise
        // change events and pass through RecordStats like any other change.
        this.GoldenTicket = 500;

        this.Purchases = new Dictionary<string, Purchase>();
        this.IsModified = true;
    }

    [JsonConstructor]
    public PlayerInfo(int cash, int goldenTicket, int xp, int level)
    {
        // Assigning fields rather than properties skips the level cap, the XP carry-over, the
        // events and the stats recording.
        _cash = cash;
        _goldenTicket = goldenTicket;
        _xp = xp;
        _level = level;
    }

    public void Update()
    {
        // Re-raises every event with the current value, without changing any value or the modified
        // flag.
        this.CashChanged?.Invoke(_cash);
        this.TicketChanged?.Invoke(_goldenTicket);
        this.XpChanged?.Invoke(_xp);
        this.LevelChanged?.Invoke(_level);
    }

    // For use, animate GUI
    public void AddCash(int amount)
    {
        // The status bar is given the change amount here, while TryPay and TryUse hand it the new
        // total instead.
        this.Cash += amount;
        InGameUI.StatusBar.UpdateCashBy(amount);
    }

    public void AddTicket(int amount)
    {
        this.GoldenTicket += amount;
        InGameUI.StatusBar.UpdateTicketBy(amount);
    }

    public bool HasEnoughCash(int amount)
    {
        // An amount equal to the balance passes, so paying can bring cash to exactly zero.
        return (_cash - amount >= 0);
    }

    public bool HasEnoughTicket(int amount)
    {
        return (_goldenTicket - amount >= 0);
    }

    // Use "TryPay" controlling cash value.
    public bool TryPay(int amount)
    {
        if (HasEnoughCash(amount))
        {
            // The Cash setter records the payment as cash spent before the status bar is
            // refreshed.
            this.Cash -= amount;
            InGameUI.StatusBar.UpdateCash(this.Cash);

            return true;
        }
        else return false;
    }

    // Use "TryUse" controlling ticket value.
    public bool TryUse(int amount)
    {
        if (HasEnoughTicket(amount))
        {
            this.GoldenTicket -= amount;
            InGameUI.StatusBar.UpdateTicket(this.GoldenTicket);

            return true;
        }
        else return false;
    }

    private void RecordStats(int oldValue, int newValue)
    {
        if (Game.Stats == null)
        {
            return;
        }

        // A positive difference counts as cash earned and a negative one as cash spent, both as
        // absolute values; an unchanged value records nothing.
        int result = newValue - oldValue;
        if (result > 0)
        {
            Game.Stats.CashEarn += Convert.ToUInt32(Math.Abs(result));
            Game.TaskTracker.CashEarn(Math.Abs(result));
        }
        else if (result < 0)
        {
            Game.Stats.CashSpent += Convert.ToUInt32(Math.Abs(result));
            Game.TaskTracker.CashSpent(Math.Abs(result));
        }
    }

    public static int GetMaxExperience(int level)
    {
        // Levels outside 1 to 20, including the 0 used during construction, fall back to 999.
        switch (level)
        {
            case 1: return 10;
            case 2: return 20;
            case 3: return 30;
            case 4: return 50;

            case 5: return 70;
            case 6: return 100;
            case 7: return 130;
            case 8: return 170;
            case 9: return 210;

            case 10: return 260;
            case 11: return 310;
            case 12: return 370;
            case 13: return 430;
            case 14: return 500;

            case 15: return 570;
            case 16: return 650;
            case 17: return 630;
            case 18: return 720;
            case 19: return 810;

            case 20: return 900;
            default: return 999;
        }
    }
}
