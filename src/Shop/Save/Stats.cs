/// <summary>
/// Saved running totals of cash earned, cash spent and items sold, kept as unsigned counters. Every
/// setter marks the file modified so that ISaveFile.Save writes it. A new instance starts at zero
/// and already marked modified, so the first Save writes it under its default name.
/// </summary>
public class Stats : ISaveFile
{
    public static readonly string DefaultName = "stats.dat";

    private uint _cashEarn;
    private uint _cashSpent;
    private uint _itemSold;

    public uint CashEarn
    {
        get => _cashEarn;
        set
        {
            _cashEarn = value;
            this.IsModified = true;
        }
    }

    public uint CashSpent
    {
        get => _cashSpent;
        set
        {
            _cashSpent = value;
            this.IsModified = true;
        }
    }

    public uint ItemSold
    {
        get => _itemSold;
        set
        {
            _itemSold = value;
            this.IsModified = true;
        }
    }

    public bool IsModified { get; set; }

    public string FileName { get; set; } = DefaultName;

    public Stats()
    {
        this.CashEarn = 0;
        this.CashSpent = 0;
        this.ItemSold = 0;
        this.IsModified = true;
    }
}
