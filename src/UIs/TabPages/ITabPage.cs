/*
 * Contract for toolbar tab pages. Sizes and the lock flag have defaults, and show/hide assume the
 * page is a Control.
 */
using Godot;

public interface ITabPage
{
    Toolbar.Tabs Tab { get; }

    public float FullSizeY => 900f;
    public float HalfSizeY => 500f;
    public bool FullStateLocked => false;

    public void ShowPage() => (this as Control).Show();
    public void HidePage() => (this as Control).Hide();
}
