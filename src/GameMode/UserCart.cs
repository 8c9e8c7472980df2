/// <summary>
/// Prices and sizes the cart from its item and amount pairs: cost uses Market's current-seed unit
/// price, size is Space × amount × Item.MinPurchase, and fees are 25 plus 8 per full 100 size
/// units, so size 250 gives 25 + 2 × 8 = 41.
/// </summary>
public sealed class UserCart : Cart
{
    public override int TotalPrice()
    {
        int cost = 0;

        foreach ((Item item, int amount) in this.ToItemEnumerable())
        {
            cost += amount * Market.UnitPriceOf(item);
        }

        return cost;
    }

    public override int TotalSize()
    {
        int sum = 0;

        foreach ((Item item, int amount) in this.ToItemEnumerable())
        {
            sum += item.Space * amount * Item.MinPurchase;
        }

        return sum;
    }

    public int TotalFees()
    {
        return 25 + ((this.TotalSize() / 100) * 8);
    }
}
