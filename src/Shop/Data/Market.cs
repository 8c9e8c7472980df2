/*
 * Derives per-item prices from a shared seed by reseeding one generator with the item name's hash
 * plus that seed before each draw, which ties an item's spread to the seed rather than to call
 * order. NextPrice draws a fresh seed from a second generator. It then stores the old and new
 * seeds and a refresh time four hours ahead in Game.Data, and flags that data modified.
 */
using Godot;
using System;

public static class Market
{
    private static readonly RandomNumberGenerator _rng;
    private static readonly RandomNumberGenerator _rsg;

    public static uint Seed { get; set; }

    static Market()
    {
        Seed = 1;

        _rsg = new RandomNumberGenerator();
        _rng = new RandomNumberGenerator();
    }

    public static void NextPrice()
    {
        // Prepare for save file
        Game.Data.MarketSeedOld = Seed;

        // Invoke new seed
        _rsg.Randomize();
        Seed = _rsg.Randi();

        // Prepare for save file
        Game.Data.MarketSeed = Seed;
        Game.Data.MarketRefresh = Utils.GetCurrentDateTimeUTC().AddHours(4d);
        Game.Data.IsModified = true;
    }

    public static int UnitPriceOf(Item item)
    {
        uint seed = Seed;
        // The overload takes the seed by `in`, so the static property is copied into a local
        // first.
        return UnitPriceOf(item, in seed);
    }

    public static int UnitPriceOf(Item item, in uint seed)
    {
        return item.BasePrice * 10 + SpreadOf(item, in seed);
    }

    private static int SpreadOf(Item item, in uint seed)
    {
        _rng.Seed = GetSeed(item, in seed);
        // The spread runs from minus BasePrice up to 75% of it, rounded up: with BasePrice 20 the
        // base term is 200 and the price lands between 180 and 215.
        return _rng.RandiRange(-item.BasePrice, Mathf.CeilToInt(item.BasePrice * 0.75F));
    }

    private static ulong GetSeed(Item item, in uint seed)
    {
        // The name's hash is made non-negative before the seed is added to it.
        return Convert.ToUInt64(Math.Abs(GD.Hash(item.Name)) + seed);
    }
}
