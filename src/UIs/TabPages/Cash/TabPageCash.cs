/*
 * Runs the shop tab for cash and golden tickets, where paid packs go through Google Play Billing
 * and free packs through rewarded ad videos. When ready it creates and connects the billing node
 * and wires the buy button of every item rectangle. After connecting, it asks once for the details
 * of the six paid products, writes each formatted price onto the matching rectangle and enables
 * that button. Free items play a rewarded video and count toward MaxRewardCount. Paid currency is
 * granted only when a consumed purchase token matches a purchase stored in the player info; that
 * record is then removed and the save is written.
 */
using System;
using System.Linq;
using Godot;
using Android;

public sealed class TabPageCash : VBoxContainer, ITabPage
{
	/// <summary>
	/// These ids are compared with each rectangle's GetItemId and with the first product of a
	/// consumed purchase.
	/// </summary>
	public const string Product_FreeCash = "free_cash";
	public const string Product_Cash4000 = "cash_4000";
	public const string Product_Cash8500 = "cash_8500";
	public const string Product_Cash20000 = "cash_20000";
	public const string Product_TicketsFree = "free_tickets";
	public const string Product_Tickets500 = "tickets_500";
	public const string Product_Tickets1150 = "tickets_1150";
	public const string Product_Tickets2500 = "tickets_2500";

	/// <summary>
	/// Static readonly, so each texture is loaded once and shared by every instance.
	/// </summary>
	public static readonly Texture IconHalfStackCash = GD.Load<Texture>("res://UIs/TabPages/Cash/Textures/CashHalfStackIcon.png");
	public static readonly Texture IconFullStackCash = GD.Load<Texture>("res://UIs/TabPages/Cash/Textures/CashFullStackIcon.png");
	public static readonly Texture IconTwoStackCash = GD.Load<Texture>("res://UIs/Toolbar/Textures/CashStackIcon.png");

	public static readonly Texture IconGoldenTicket = GD.Load<Texture>("res://UIs/StatusBar/Textures/GoldenTicket.png");
	public static readonly Texture IconGoldenTicketX3 = GD.Load<Texture>("res://UIs/TabPages/Cash/Textures/GoldenTicketsX3.png");


	/// <summary>
	/// With a limit of 1, a single claim disables the matching free button.
	/// </summary>
	private readonly int MaxRewardCount = 1;

	private GridContainer cashList;
	private GridContainer ticketList;
	private AndroidIAP.GooglePlayBilling androidPayment;

	private ItemRectLarge freeCashRect;
	private ItemRectLarge freeTicketRect;

	public Toolbar.Tabs Tab
	{
		get { return Toolbar.Tabs.Cash; }
	}

	public float FullSizeY
	{
		get { return 775.0f; }
	}


	/// <summary>
	/// Stays null until the first details query returns, and once it is set, later reconnections
	/// skip the query.
	/// </summary>
	AndroidIAP.ProductDetails[] _productDetails = null;

	public override void _Ready()
	{
		cashList = GetNode<GridContainer>("CashList");
		ticketList = GetNode<GridContainer>("TicketList");

		freeCashRect = GetNode<ItemRectLarge>("CashList/FreeCash");
		freeTicketRect = GetNode<ItemRectLarge>("TicketList/FreeTicket");

		androidPayment = new AndroidIAP.GooglePlayBilling();
		androidPayment.Connected += OnAndroidPayment_Connected;
		androidPayment.PurchaseConsumed += OnAndroidPayment_Consumed;
		androidPayment.ProductDetailsQueryCompleted += OnAndroidPayment_ProductDetailsQueryCompleted;
		AddChild(androidPayment);
		androidPayment.StartConnection();
		ListenItemPurchase();
		// Deferred so that both run after _Ready has finished.
		CallDeferred("SubscribeEvent");
		CallDeferred("QueryPurchases");
	}

	private void OnAndroidPayment_Connected()
	{
		if (_productDetails != null)
		{
			return;
		}

		androidPayment.QuerySkuDetails(
			new string[] { Product_Cash4000, Product_Cash8500, Product_Cash20000, Product_Tickets500, Product_Tickets1150, Product_Tickets2500 },
			AndroidIAP.PurchaseType.InApp
			);
	}

	private void OnAndroidPayment_ProductDetailsQueryCompleted(AndroidIAP.ProductDetails[] productDetails)
	{
		_productDetails = productDetails;

		GridContainer[] containers = new[] { cashList, ticketList };
		foreach (GridContainer container in containers)
		{
			// Every child of both grids is cast to ItemRectLarge; a rectangle whose product did
			// not come back keeps its button state.
			foreach (ItemRectLarge rect in container.GetChildren())
			{
				string itemId = rect.GetItemId();

				var item = productDetails.FirstOrDefault(p => p.Id == itemId);
				if (item != null)
				{
					rect.ButtonText = item.GetFormattedPrice();
					rect.ButtonDisabled = false;
				}
			}
		}

	}

	private void SubscribeEvent()
	{
		Game.AdMob.Rewarded += OnAdMob_Rewarded;
		Game.AdMob.RewardVideoLoaded += OnAdMob_RewardVideoLoaded;
	}

	private void QueryPurchases()
	{
		androidPayment.QueryPurchases(AndroidIAP.PurchaseType.InApp);
	}

	private void OnAdMob_RewardVideoLoaded()
	{
		// When a video has loaded, each free button is enabled only while its claim counter is
		// below MaxRewardCount.
		freeCashRect.ButtonDisabled = Game.Data.CashRewardCount >= MaxRewardCount;
		freeTicketRect.ButtonDisabled = Game.Data.TicketRewardCount >= MaxRewardCount;
	}

	private void OnAdMob_Rewarded(string itemId, string currency, int amount)
	{
		// Free rewards are fixed: 500 cash or 50 tickets.
		if (itemId == Product_FreeCash)
		{
			Game.PlayerInfo.AddCash(500);
		}
		else if (itemId == Product_TicketsFree)
		{
			Game.PlayerInfo.AddTicket(50);
		}
		UpdateButton();
	}

	private void ListenItemPurchase()
	{
		foreach (ItemRectLarge rect in cashList.GetChildren())
		{
			rect.BuyButtonPressed += OnCashItem_Purchased;
		}

		foreach (ItemRectLarge rect in ticketList.GetChildren())
		{
			rect.BuyButtonPressed += OnTicketItem_Purchased;
		}
	}

	private void OnCashItem_Purchased(string itemId, ItemRectLarge rect)
	{
		switch (itemId)
		{
			case Product_FreeCash:
				{
					Game.AdMob.ShowRewardedVideo(Product_FreeCash);
					// The claim is counted when the video is requested, before any reward arrives,
					// and the data is marked for saving.
					Game.Data.CashRewardCount++;
					Game.Data.IsModified = true;
				}
				break;
			case Product_Cash4000:
			case Product_Cash8500:
			case Product_Cash20000:
				Purchase(itemId, rect);
				break;
			default:
				InGameUI.Dialog.ShowDialog("Error: Invalid item id.", null, Dialog.Button.Okay);
				break;
		}
	}

	private void OnTicketItem_Purchased(string itemId, ItemRectLarge rect)
	{
		switch (itemId)
		{
			case Product_TicketsFree:
				{
					Game.AdMob.ShowRewardedVideo(Product_TicketsFree);
					Game.Data.TicketRewardCount++;
					Game.Data.IsModified = true;
				}
				break;
			case Product_Tickets500:
			case Product_Tickets1150:
			case Product_Tickets2500:
				Purchase(itemId, rect);
				break;
			default:
				InGameUI.Dialog.ShowDialog("Error: Invalid item id.", null, Dialog.Button.Okay);
				break;
		}
	}

	private void OnTabPageCash_GUI_Input(InputEvent @event)
	{
		Toolbar.Current.ApplyInput(@event);
	}

	public void ShowPage()
	{
		// Showing the tab reconnects billing if it has dropped and asks for a new rewarded video
		// if none is ready.
		if (androidPayment.GetConnectionState() == AndroidIAP.BillingClient.ConnectionState.Disconnected)
		{
			androidPayment.StartConnection();
		}
		if (!Game.AdMob.IsRewardedVideoLoaded())
		{
			Game.AdMob.LoadRewardedVideo();
		}
		UpdateButton();
		Show();
	}

	private void UpdateButton()
	{
		// Update button state
		bool videoLoaded = Game.AdMob.IsRewardedVideoLoaded();
		// Enabled only when a video is loaded and the count is below the limit; for example, a
		// count of 1 with a limit of 1 keeps the button disabled.
		freeCashRect.ButtonDisabled = !(videoLoaded && (Game.Data.CashRewardCount < MaxRewardCount));
		freeTicketRect.ButtonDisabled = !(videoLoaded && (Game.Data.TicketRewardCount < MaxRewardCount));
	}

	private void Purchase(string itemId, ItemRectLarge rect)
	{
		var result = androidPayment.Purchase(itemId);
		// A null result shows no dialog, and any status other than Ok shows its code and message.
		// No currency is granted here; that happens in OnAndroidPayment_Consumed.
		if ((result != null) && (result.Status != AndroidIAP.BillingResult.Result.Ok))
		{
			InGameUI.Dialog.ShowDialog($"Purchase error ({result.ResponseCode}): {result.DebugMessage}", null, Dialog.Button.Okay);
		}
	}

	private void OnAndroidPayment_Consumed(string purchaseToken)
	{
		var playerInfo = Game.PlayerInfo;
		void PurchaseCompleteCash(int amount, Texture icon)
		{
			playerInfo.AddCash(amount);
			InGameUI.ItemBoughtDialog.ShowDialog("PURCHASED", "Cash", $"+{amount}", icon, 0.0f);
		}

		void PurchaseCompleteTicket(int amount, Texture icon)
		{
			playerInfo.AddTicket(amount);
			InGameUI.ItemBoughtDialog.ShowDialog("PURCHASED", "Golden Tickets", $"+{amount}", icon, 0.0f);
		}

		// Tokens that are not in the player's stored purchases are ignored.
		if (playerInfo.Purchases.TryGetValue(purchaseToken, out AndroidIAP.Purchase purchase))
		{
			try
			{
				// The reward is decided by the purchase's first product alone.
				switch (purchase.Products[0])
				{
					case Product_Cash4000:
						PurchaseCompleteCash(4000, IconHalfStackCash);
						break;
					case Product_Cash8500:
						PurchaseCompleteCash(8500, IconFullStackCash);
						break;
					case Product_Cash20000:
						PurchaseCompleteCash(20000, IconTwoStackCash);
						break;
					case Product_Tickets500:
						PurchaseCompleteTicket(500, IconGoldenTicket);
						break;
					case Product_Tickets1150:
						PurchaseCompleteTicket(1150, IconGoldenTicket);
						break;
					case Product_Tickets2500:
						PurchaseCompleteTicket(2500, IconGoldenTicket);
						break;
					default:
						// Unknown products return early, so their record stays in Purchases and
						// nothing is saved.
						GD.Print($"Product consumed error: Unhandled Sku {purchase.Products[0]}.");
						return;
				}
				// Finish the transaction
				playerInfo.Purchases.Remove(purchaseToken);
				((ISaveFile)playerInfo).Save();
			}
			catch (Exception error)
			{
				// An exception thrown while crediting or saving is shown in a dialog instead of
				// being passed on.
				InGameUI.Dialog.ShowDialog(error.Message, null, Dialog.Button.Okay);
			}
		}
	}
}
