/*
 * A small badge that shows a fractional rate as a signed whole percentage, green for zero or more
 * and red below zero. Create it with New, so the rate is stored before _Ready formats it.
 */
using Godot;

public sealed class RateDisplay : PanelContainer
{
	public static readonly string Path = "res://UIs/Dialog/FurniturePurchase/RateDisplay/RateDisplay.tscn";

	public static readonly PackedScene Scene = GD.Load<PackedScene>(Path);

	public static readonly Color Positive = new Color("45CD3C");

	public static readonly Color Negative = new Color("E94621");

	private float rate;

	private Label label;

	public override void _Ready()
	{
		label = GetNode<Label>("Label");
		// The three-section format maps 0.25 to "+25%", -0.1 to "-10%" and 0 to "0%".
		label.Text = $"{rate * 100f:+#;-#;0}%";
		SelfModulate = (rate >= 0f) ? Positive : Negative;
	}

	public static RateDisplay New(float rate)
	{
		RateDisplay rateDisplay = Scene.Instance<RateDisplay>();
		rateDisplay.rate = rate;
		return rateDisplay;
	}
}
