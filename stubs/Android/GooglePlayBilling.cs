// Stand-in for Google Play billing (see README): it connects, has no products to sell (but those a test's own call lists),
// and every purchase comes back not Ok.
using Godot;

namespace AndroidIAP
{
    public enum PurchaseType { InApp }

    public static class BillingClient
    {
        public enum ConnectionState { Disconnected, Connected }
    }

    public class ProductDetails
    {
        public string Id { get; set; }

        public string FormattedPrice { get; set; }

        public string GetFormattedPrice() => FormattedPrice;
    }

    public class Purchase
    {
        public string[] Products { get; set; }
    }

    public class BillingResult
    {
        public enum Result { Ok = 0, ItemUnavailable = 4 }

        public Result Status { get; set; }

        public int ResponseCode => (int)Status;

        public string DebugMessage { get; set; }
    }

    public class GooglePlayBilling : Node
    {
        public delegate void ConnectedHandler();

        public delegate void PurchaseConsumedHandler(string purchaseToken);

        public delegate void ProductDetailsQueryCompletedHandler(ProductDetails[] productDetails);

        public event ConnectedHandler Connected;

        public event PurchaseConsumedHandler PurchaseConsumed;

        public event ProductDetailsQueryCompletedHandler ProductDetailsQueryCompleted;

        private BillingClient.ConnectionState _state = BillingClient.ConnectionState.Disconnected;

        public BillingClient.ConnectionState GetConnectionState() => _state;

        public void StartConnection()
        {
            _state = BillingClient.ConnectionState.Connected;
            Connected?.Invoke();
        }

        /// <summary>
        /// The ids and type are ignored: it always completes with no products, where Play returns
        /// the details of those asked.
        /// </summary>
        public void QuerySkuDetails(string[] productIds, PurchaseType type)
            => ProductDetailsQueryCompleted?.Invoke(new ProductDetails[0]);

        // For tests only: the store's details of products, which it lists here; buying them still fails.
        public void LoadTestProductDetails(params ProductDetails[] productDetails)
            => ProductDetailsQueryCompleted?.Invoke(productDetails);

        // No purchase is owned, so none is consumed.
        public void QueryPurchases(PurchaseType type) { }

        public BillingResult Purchase(string productId) => new BillingResult
        {
            Status = BillingResult.Result.ItemUnavailable,
            DebugMessage = $"The product '{productId}' is not sold here.",
        };
    }
}
