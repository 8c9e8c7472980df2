/*
 * Keeps a bottom-anchored panel in one of three heights (minimized, half or full) and moves it
 * between them in response to touch input and tab changes. A touch press arms dragging, and each
 * drag event resizes and moves the container directly. The position is clamped at the bottom, and
 * movement is damped past the page's size limits. On release, SwitchState compares the summed drag
 * distance with dragForce to choose the next state, which a single shared Tween animates. Tab
 * changes from ToolbarTabs swap the visible page through ToolbarPages, and the State and Page
 * setters raise their events only when the value actually changes.
 */
using Godot;
using System;

public sealed class Toolbar : MarginContainer
{
	/// <summary>
	/// Added to every target Y so the panel's top sits lower than its size alone would put it; e.g.
	/// a 500-high half page on a 1000-high viewport gets Y 535.
	/// </summary>
	private static readonly float offset = 35.0f;

	/// <summary>
	/// Summed drag in pixels that counts as a swipe; negative values mean dragging upward.
	/// </summary>
	private static readonly float dragForce = 45.0f;

	private static readonly float animTime = 0.3f;

	private bool isPressed;

	/// <summary>
	/// Raw sum of vertical drag deltas since the last touch release; reset to zero on release.
	/// </summary>
	private float dragDistance;

	private Tabs _currentTab;

	private States _toolbarState;

	private ITabPage _currentPage;

	private Tween tween;

	private ToolbarTabs toolbarTabs;

	private ToolbarPages toolBarPages;

	private FloatButtons floatButtons;

	private FloatTools floatTools;

	public delegate void PageChangedHandler(ITabPage page);

	public event PageChangedHandler PageChanged;

	public delegate void StateChangedHandler(States state);

	public event StateChangedHandler StateChanged;

	public enum States
	{
		Minimize,
		Half,
		Full
	}

	public enum Tabs
	{
		Stock,
		Properties,
		Furniture,
		Misc,
		Cash,
		Tasks,
		Plant,
		Farm,
		Craft
	}

	/// <summary>
	/// Set by the constructor, so it refers to the most recently created instance.
	/// </summary>
	public static Toolbar Current { get; private set; }

	private float MinSizeY => 320.0f;

	/// <summary>
	/// Falls back to 95% of the viewport height when no page is shown.
	/// </summary>
	private float MaxSizeY => Page?.FullSizeY ?? ViewportHeight * 0.95f;

	/// <summary>
	/// Minimized top edge; e.g. a 1000-high viewport gives 915.
	/// </summary>
	private float MinPosY => ViewportHeight - 120.0f + offset;

	private float MaxPosY => ViewportHeight - MaxSizeY + offset;

	private float ViewportHeight => GetViewportRect().Size.y;

	public States State
	{
		get
		{
			return _toolbarState;
		}
		private set
		{
			if (_toolbarState != value)
			{
				_toolbarState = value;
				StateChanged?.Invoke(_toolbarState);
			}
		}
	}

	public ITabPage Page
	{
		get
		{
			return _currentPage;
		}
		private set
		{
			if (_currentPage != value)
			{
				_currentPage = value;
				PageChanged?.Invoke(_currentPage);
			}
		}
	}

	public Tabs CurrentTab => _currentTab;

	public ToolbarTabs TabBar => toolbarTabs;

	private bool IsCurrentPageFullStateLocked => Page?.FullStateLocked ?? false;

	private Vector2 Size
	{
		get
		{
			return RectSize;
		}
		set
		{
			RectSize = value;
		}
	}

	private Vector2 Position
	{
		get
		{
			return RectPosition;
		}
		set
		{
			RectPosition = value;
		}
	}

	public Toolbar()
	{
		Current = this;
	}

	public override void _Ready()
	{
		tween = GetNode<Tween>("Tween");
		floatTools = GetNode<FloatTools>("BackPanel/FloatTools");
		toolBarPages = GetNode<ToolbarPages>("BackPanel/FrontPanel/ToolbarPages");
		toolbarTabs = GetNode<ToolbarTabs>("BackPanel/FrontPanel/ToolbarTabs");
		toolbarTabs.TabChanged += OnTabChanged;
		floatButtons = GetNode<FloatButtons>("BackPanel/FloatButtons");
		floatButtons.Init(this, tween);
		TabPageProperties.Current.SetFloatButtons(floatButtons);
	}

	public void ShowTab(Tabs tab)
	{
		toolbarTabs.ActiveTab(tab);
	}

	private void OnTabChanged(Tabs tab)
	{
		_currentTab = tab;
		Page = toolBarPages.ShowPage(tab);
		// An upward drag already past the swipe threshold is left for the release handler to
		// resolve.
		if (State != States.Full && dragDistance > -dragForce)
		{
			ShowHalf();
		}
	}

	public void ApplyInput(InputEvent @event)
	{
		OnToolbarTabs_GUI_Input(@event);
	}

	private void OnToolbarTabs_GUI_Input(InputEvent @event)
	{
		if (@event is InputEventScreenTouch && @event.IsPressed())
		{
			isPressed = true;
		}
		else if (@event is InputEventScreenTouch && !@event.IsPressed())
		{
			SwitchState();
			dragDistance = 0.0f;
			isPressed = false;
		}
		else if (@event is InputEventScreenDrag touchEvent && isPressed)
		{
			float dragPosY = touchEvent.Relative.y;
			Vector2 newPosition = new Vector2(0.0f, Position.y + dragPosY);
			Vector2 newSize = new Vector2(Size.x, Size.y - dragPosY);
			// The position and size limits are checked separately, so hitting one does not stop
			// the other from changing.
			if (newPosition.y > MinPosY)
			{
				newPosition = new Vector2(Position.x, MinPosY);
			}
			if (newSize.y < MinSizeY)
			{
				newSize = new Vector2(Size.x, MinSizeY);
			}
			else if (newSize.y > MaxSizeY)
			{
				// Past the maximum size, the delta is scaled by 1 - size/(MaxSizeY+500), so
				// resistance grows with overshoot; e.g. MaxSizeY 950 and size 1015 give 0.3, so a
				// 10-pixel drag moves 3.
				float dragRate = dragPosY * DeltaRateLimit(newSize.y, MaxSizeY);
				newSize = new Vector2(Size.x, Size.y - dragRate);
				newPosition = new Vector2(Position.x, Position.y + dragRate);
			}
			else if (IsCurrentPageFullStateLocked && State == States.Half && dragPosY < 0.0f)
			{
				// The same damping applies when the page blocks Full and the panel is pulled up
				// from Half, using the half size as the threshold.
				float dragRate = dragPosY * DeltaRateLimit(newSize.y, GetHalfSizePosY().Item1);
				newSize = new Vector2(Size.x, Size.y - dragRate);
				newPosition = new Vector2(Position.x, Position.y + dragRate);
			}
			Size = newSize;
			Position = newPosition;
			// Accumulates the undamped delta, so swipe detection ignores the resistance.
			dragDistance += dragPosY;
		}
		// Disposed after handling, so callers of ApplyInput must not use the event afterwards.
		@event.Dispose();
	}

	private float DeltaRateLimit(float value, float threshold, float overLimit = 500f)
	{
		return 1f - value / (threshold + overLimit);
	}

	private void SwitchState()
	{
		// A drag of 45 pixels or more moves one step; otherwise the panel snaps back to its
		// current state, and a downward drag while minimized re-minimizes.
		switch (State)
		{
		case States.Minimize:
			if (dragDistance <= -dragForce)
			{
				ShowHalf();
			}
			else
			{
				Minimize();
			}
			break;
		case States.Half:
			if (dragDistance >= dragForce)
			{
				Minimize();
			}
			else if (dragDistance <= -dragForce)
			{
				ShowFull();
			}
			else
			{
				ShowHalf();
			}
			break;
		case States.Full:
			if (dragDistance >= dragForce)
			{
				ShowHalf();
			}
			else
			{
				ShowFull();
			}
			break;
		}
	}

	public void Minimize()
	{
		State = States.Minimize;
		Vector2 newSize = new Vector2(Size.x, MinSizeY);
		Vector2 newPosition = new Vector2(0.0f, MinPosY);
		TweenSizePos(in newSize, in newPosition);
	}

	public void ShowHalf()
	{
		State = States.Half;
		var (halfSizeY, posY) = GetHalfSizePosY();
		Vector2 newSize = new Vector2(Size.x, halfSizeY);
		Vector2 newPosition = new Vector2(0.0f, posY);
		TweenSizePos(in newSize, in newPosition);
	}

	public void ShowFull()
	{
		// Pages that lock Full get the half layout instead.
		if (IsCurrentPageFullStateLocked)
		{
			ShowHalf();
		}
		else
		{
			State = States.Full;
			Vector2 newSize = new Vector2(Size.x, MaxSizeY);
			Vector2 newPosition = new Vector2(0.0f, MaxPosY);
			TweenSizePos(in newSize, in newPosition);
		}
	}

	private void TweenSizePos(in Vector2 size, in Vector2 pos)
	{
		tween.InterpolateProperty(this, "rect_size", null, size, animTime, Tween.TransitionType.Quint, Tween.EaseType.Out);
		tween.InterpolateProperty(this, "rect_position", null, pos, animTime, Tween.TransitionType.Quint, Tween.EaseType.Out);
		tween.Start();
	}

	private (float, float) GetHalfSizePosY()
	{
		// Uses a default half height of 500 without a page; e.g. a 1000-high viewport returns
		// (500, 535).
		float halfSizeY = Page?.HalfSizeY ?? 500f;
		return (halfSizeY, ViewportHeight - halfSizeY + offset);
	}

	public void InShop()
	{
		// Selecting the tab raises TabChanged, which shows its page and opens the half state.
		TabBar.ShowShopTabs();
		ShowTab(Tabs.Properties);
	}

	public void InFarmLand()
	{
		TabBar.ShowFarmLandTabs();
		ShowTab(Tabs.Plant);
	}
}
