/*
 * Shows the player's cash, golden tickets, level and experience in a top bar, and passes its
 * button presses on as events. Level and experience are read from the global player info when the
 * node becomes ready, then kept current through its XpChanged and LevelChanged events. Cash and
 * ticket totals are kept here and shown through a short tween that counts the label from the old
 * value to the new one. The starting totals are applied by a deferred call, as increments from
 * zero.
 */
using Godot;
using Audio;
using System;

public sealed class StatusBar : Control
{
	private Label labelCash;
	private Label labelTicket;
	private Label lblLevel;
	private Label lblExp;
	private TextureProgress xpBar;
	private Tween tween;

	public event Action MenuButtonPressed;
	public event Action CashPlusButtonPressed;
	public event Action TicketPlusButtonPressed;

	/// <summary>
	/// Last target values sent to the labels; each tween starts from these, so they are updated
	/// only after the tween has begun.
	/// </summary>
	private int cash;
	private int ticket;

	public override void _Ready()
	{
		tween = GetNode<Tween>("Tween");

		labelCash = GetNode<Label>("HBox/CashDisplay/HBox/Cash");
		labelTicket = GetNode<Label>("HBox/TicketDisplay/HBox/Ticket");

		lblLevel = GetNode<Label>("HBox/LevelDisplay/HBox/IconOffset/Icon/Level");
		lblExp = GetNode<Label>("HBox/LevelDisplay/HBox/Exp");
		xpBar = GetNode<TextureProgress>("HBox/LevelDisplay/XpBar");

		// Setup level & xp UIs
		lblLevel.Text = Game.PlayerInfo.Level.ToString();
		xpBar.Value = Game.PlayerInfo.Xp;
		xpBar.MaxValue = PlayerInfo.GetMaxExperience(Game.PlayerInfo.Level);
		lblExp.Text = $"{xpBar.Value}/{xpBar.MaxValue}";

		// Subscribe events
		Game.PlayerInfo.XpChanged += OnXpChanged;
		Game.PlayerInfo.LevelChanged += OnLevelChanged;

		CallDeferred("AfterReady");
	}

	/// <summary>
	/// Runs deferred from _Ready; since cash and ticket start at 0, adding the stored totals counts
	/// the labels up from zero.
	/// </summary>
	public void AfterReady()
	{
		UpdateCashBy(Game.PlayerInfo.Cash);
		UpdateTicketBy(Game.PlayerInfo.GoldenTicket);
	}

	/// <summary>
	/// Adds a delta: with cash at 1000 and a value of 250, the label counts from 1000 up to 1250.
	/// </summary>
	public void UpdateCashBy(int value)
	{
		TweenLabelText(nameof(SetCashText), cash, cash + value);
		cash += value;
	}

	/// <summary>
	/// Sets an absolute total instead of adding a delta.
	/// </summary>
	public void UpdateCash(int value)
	{
		TweenLabelText(nameof(SetCashText), cash, value);
		cash = value;
	}

	public void UpdateTicketBy(int value)
	{
		TweenLabelText(nameof(SetTicketText), ticket, ticket + value);
		ticket += value;
	}

	public void UpdateTicket(int value)
	{
		TweenLabelText(nameof(SetTicketText), ticket, value);
		ticket = value;
	}

	private void OnLevelChanged(float newValue)
	{
		lblLevel.Text = $"{newValue}";
		xpBar.MaxValue = PlayerInfo.GetMaxExperience(Game.PlayerInfo.Level);
		lblExp.Text = $"{xpBar.Value}/{xpBar.MaxValue}";
		// From level 20 upward the bar is drawn full and the text reads MAX.
		if (Game.PlayerInfo.Level >= 20)
		{
			xpBar.Value = xpBar.MaxValue;
			lblExp.Text = "MAX";
		}
	}

	private void OnXpChanged(float newValue)
	{
		xpBar.Value = newValue;
		lblExp.Text = $"{xpBar.Value}/{xpBar.MaxValue}";
		if (Game.PlayerInfo.Level >= 20)
		{
			xpBar.Value = xpBar.MaxValue;
			lblExp.Text = "MAX";
		}
	}

	/// <summary>
	/// Over 0.25 s, calls the setter named in method with integers taken between from and to, so
	/// that method must be on this node and take an int.
	/// </summary>
	private void TweenLabelText(string method, int from, int to)
	{
		tween.InterpolateMethod(
		this, method, from, to, 0.25f,
		Tween.TransitionType.Sine, Tween.EaseType.Out
		);
		tween.Start();
	}

	private void SetCashText(int value)
	{
		// N0 adds group separators and drops decimals; for example, 20000 is shown as 20,000 under
		// an English culture.
		labelCash.Text = value.ToString("N0");
	}

	private void SetTicketText(int value)
	{
		labelTicket.Text = value.ToString("N0");
	}

	private void OnMenuButton_Pressed()
	{
		MenuButtonPressed?.Invoke();
	}

	private void OnPlusButton_Pressed()
	{
		AudioManager.Play("ButtonPop");
		CashPlusButtonPressed?.Invoke();
	}

	private void OnTicketPlusButton_Pressed()
	{
		AudioManager.Play("ButtonPop");
		TicketPlusButtonPressed?.Invoke();
	}
}
