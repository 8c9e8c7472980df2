/*
 * Declares a dialog whose _Ready override does nothing, not even calling base._Ready.
 */
using Godot;

public class OrderRequestDialog : BaseDialog
{
    public override void _Ready()
    {
    }
}
