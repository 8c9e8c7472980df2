/*
 * A ToolButton with a tinted nine-patch background that runs in the editor too. The background
 * takes ColorDisabled while disabled and Color otherwise. On press it plays a sound and tweens
 * down to 95% around its centre, and on release it plays another sound and tweens back.
 */
using Godot;

[Tool]
public class ToolboxButton : ToolButton
{
	private Color _color = new Color(1f, 1f, 1f, 1f);

	private Tween tween;

	private NinePatchRect background;

	[Export]
	public Color Color
	{
		get
		{
			return _color;
		}
		set
		{
			_color = value;
			// background is null until _Ready, so an earlier assignment only stores the colour,
			// which _Ready then applies.
			if (background != null)
			{
				background.SelfModulate = (base.Disabled ? ColorDisabled : Color);
			}
		}
	}

	[Export]
	public Color ColorDisabled { get; set; } = new Color(0.45f, 0.45f, 0.45f, 1f);


	/// <summary>
	/// Hides the base property, so the tint updates only when set through this type; it must be set
	/// after _Ready because background is not null-checked here.
	/// </summary>
	public bool Disabled
	{
		get
		{
			return base.Disabled;
		}
		set
		{
			base.Disabled = value;
			background.SelfModulate = (base.Disabled ? ColorDisabled : Color);
		}
	}

	public override void _Ready()
	{
		tween = this.GetNode<Tween>("Tween");
		background = GetNode<NinePatchRect>("Background");
		// A centred pivot makes the scale tween shrink toward the middle; it uses the size at
		// ready time.
		base.RectPivotOffset = new Vector2(base.RectSize.x / 2f, base.RectSize.y / 2f);
		background.SelfModulate = (Disabled ? ColorDisabled : Color);
		Connect("button_up", this, "OnToolboxButton_Up");
		Connect("button_down", this, "OnToolboxButton_Down");
	}

	private void OnToolboxButton_Down()
	{
		Audio.AudioManager.Play("ButtonPush");
		tween.InterpolateProperty(this, "rect_scale", null, new Vector2(0.95f, 0.95f), 0.1f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
		tween.Start();
	}

	private void OnToolboxButton_Up()
	{
		Audio.AudioManager.Play("ButtonPop");
		tween.InterpolateProperty(this, "rect_scale", null, new Vector2(1f, 1f), 0.1f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
		tween.Start();
	}
}
