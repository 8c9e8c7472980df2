/*
 * Picks how many units of a market item to add to a cart, or changes an existing cart entry.
 * ShowDialog starts at one unit and reports through ItemPurchased. ShowDialogEdit starts from an
 * existing count, reports to a one-off callback and also allows zero. Plus and minus change the
 * count, and holding either button repeats the step through a shared timer. The confirmed flag is
 * reset on each showing, so only one confirm or close goes through per showing.
 */
using Audio;
using Godot;

public sealed class ItemPurchaseDialog : BaseDialog
{
	/// <summary>
	/// Receives the item and the unit count; each unit is Item.MinPurchase pieces.
	/// </summary>
	public delegate void DialogConfirmHandler(Item item, int unit);

	public Vector2 IconGlobalPosition => itemIcon.RectGlobalPosition;

	private TextureRect itemIcon;

	private TextureRect roomIcon;

	private TextureRect freezeIcon;

	private TextureRect liquidIcon;

	private TextureRect plantIcon;

	private TextureRect meatIcon;

	private TextureRect noneIcon;

	private TextureRect size1;

	private TextureRect size2;

	private TextureRect size3;

	private TextureRect size4;

	private Label lblName;

	private Label lblCost;

	private Label lblTotal;

	private Label lblQty;

	private Label lblHint;

	private ToolboxButton btnBuy;

	private Timer holdTimer;

	private int unit = 1;

	private bool confirmed;

	private bool edit;

	private bool minusBtnDown;

	private bool plusBtnDown;

	private int marketPrice;

	private int holdCounter;

	private Item item;

	public event DialogConfirmHandler ItemPurchased;

	/// <summary>
	/// A one-shot callback for edit mode. It is cleared after use and on each normal showing, so a
	/// later purchase never reaches an old edit.
	/// </summary>
	private DialogConfirmHandler ItemEdited;

	public override void _Ready()
	{
		base._Ready();
		itemIcon = ContentGetNode<TextureRect>("VBox/Frame/Icon");
		lblName = ContentGetNode<Label>("VBox/Details/ItemName");
		lblCost = ContentGetNode<Label>("VBox/Details/Cost/Label");
		lblTotal = ContentGetNode<Label>("VBox/BuyButton/Cost/Label");
		lblHint = ContentGetNode<Label>("VBox/BuyButton/Hint");
		lblQty = ContentGetNode<Label>("VBox/ItemCount/HBox/Frame/LabelQuantity");
		btnBuy = ContentGetNode<ToolboxButton>("VBox/BuyButton");
		holdTimer = GetNode<Timer>("HoldTimer");
		noneIcon = ContentGetNode<TextureRect>("VBox/Details/Tags/None");
		roomIcon = ContentGetNode<TextureRect>("VBox/Details/Tags/Room");
		freezeIcon = ContentGetNode<TextureRect>("VBox/Details/Tags/Freeze");
		liquidIcon = ContentGetNode<TextureRect>("VBox/Details/Tags/Liquid");
		plantIcon = ContentGetNode<TextureRect>("VBox/Details/Tags/Plant");
		meatIcon = ContentGetNode<TextureRect>("VBox/Details/Tags/Meat");
		size1 = ContentGetNode<TextureRect>("VBox/Details/Tags/Size1");
		size2 = ContentGetNode<TextureRect>("VBox/Details/Tags/Size2");
		size3 = ContentGetNode<TextureRect>("VBox/Details/Tags/Size3");
		size4 = ContentGetNode<TextureRect>("VBox/Details/Tags/Size4");
	}

	public void ShowDialog(Item item)
	{
		unit = 1;
		edit = false;
		confirmed = false;
		ItemEdited = null;
		lblHint.Text = "ADD_TO_CART";
		btnBuy.Color = ItemRectManage.BuyColor;
		SetItem(item);
		UpdateContent();
		ShowDialog();
	}

	public void ShowDialogEdit(Item item, int unit, DialogConfirmHandler onEdited)
	{
		this.unit = unit;
		ItemEdited = onEdited;
		edit = true;
		confirmed = false;
		lblHint.Text = "UPDATE_CART";
		btnBuy.Color = ItemRectManage.EditColor;
		SetItem(item);
		UpdateContent();
		ShowDialog();
	}

	private void SetItem(Item item)
	{
		this.item = item;
		marketPrice = Market.UnitPriceOf(item);
		lblName.Text = item.Name;
		// Shows the batch size and its price; for example, MinPurchase 10 and a market price of 50
		// read "10 items / 50".
		lblCost.Text = Item.MinPurchase.ToString() + " items / " + marketPrice;
		itemIcon.Texture = item.Icon;
		// Several tag icons can show at once. A size icon shows only for Space 1 to 4.
		noneIcon.Visible = item.Tag == Item.Tags.None;
		roomIcon.Visible = item.Tag.HasFlag(Item.Tags.Room);
		freezeIcon.Visible = item.Tag.HasFlag(Item.Tags.Freeze);
		liquidIcon.Visible = item.Tag.HasFlag(Item.Tags.Liquid);
		plantIcon.Visible = item.Tag.HasFlag(Item.Tags.Plant);
		meatIcon.Visible = item.Tag.HasFlag(Item.Tags.Meat);
		size1.Visible = item.Space == 1;
		size2.Visible = item.Space == 2;
		size3.Visible = item.Space == 3;
		size4.Visible = item.Space == 4;
	}

	private void UpdateContent()
	{
		// Quantity is shown in pieces and the total in price; for example, 3 units with
		// MinPurchase 10 and price 50 show "30" and "Total: 150".
		lblQty.Text = (unit * Item.MinPurchase).ToString();
		lblTotal.Text = string.Format("Total: {0:N0}", unit * marketPrice);
		// Zero units can only be reached in edit mode, and then the button becomes a red remove
		// action.
		if (unit == 0)
		{
			lblHint.Text = "REMOVE_FROM_CART";
			btnBuy.Color = new Color(0.88f, 0.27f, 0.26f);
		}
		else if (edit)
		{
			lblHint.Text = "UPDATE_CART";
			btnBuy.Color = ItemRectManage.EditColor;
		}
		else
		{
			lblHint.Text = "ADD_TO_CART";
			btnBuy.Color = ItemRectManage.BuyColor;
		}
	}

	private void OnBuyButton_Pressed()
	{
		if (!confirmed)
		{
			confirmed = true;
			// The edit callback takes precedence over ItemPurchased and is cleared after the call,
			// so it fires at most once.
			if (ItemEdited != null)
			{
				ItemEdited(item, unit);
				ItemEdited = null;
			}
			else
			{
				this.ItemPurchased?.Invoke(item, unit);
			}
			HideDialog();
		}
	}

	private void OnMinusButton_Pressed()
	{
		// In normal mode the count stops at one unit; in edit mode it can go one lower, to zero.
		if (unit > 1)
		{
			unit--;
			UpdateContent();
		}
		else if (unit == 1 && edit)
		{
			unit = 0;
			UpdateContent();
		}
	}

	private void OnPlusButton_Pressed()
	{
		// The count is capped at 20 units.
		if (unit < 20)
		{
			unit++;
			UpdateContent();
		}
	}

	/// <summary>
	/// Both buttons share one hold timer. A press starts it; a release stops it and resets the
	/// counter.
	/// </summary>
	private void OnMinusButton_Down()
	{
		minusBtnDown = true;
		holdTimer.Start();
	}

	private void OnMinusButton_Up()
	{
		holdCounter = 0;
		minusBtnDown = false;
		holdTimer.Stop();
	}

	private void OnPlusButton_Down()
	{
		plusBtnDown = true;
		holdTimer.Start();
	}

	private void OnPlusButton_Up()
	{
		holdCounter = 0;
		plusBtnDown = false;
		holdTimer.Stop();
	}

	private void OnCloseButton_Pressed()
	{
		// Closing marks this showing as confirmed, so a late buy press does nothing.
		confirmed = true;
		HideDialog();
	}

	private void OnHoldTimer_Timeout()
	{
		// The post-increment skips the first three ticks (counter 0, 1, 2). From the fourth tick
		// on, each tick repeats one step. Minus wins if both flags are set.
		if (holdCounter++ >= 3)
		{
			if (minusBtnDown)
			{
				OnMinusButton_Pressed();
			}
			else if (plusBtnDown)
			{
				OnPlusButton_Pressed();
			}
			AudioManager.Play("ButtonPop");
		}
	}
}
