/*
 * Gives the craft tab its toolbar identity, a half-open height of 405, and a locked full state.
 */
using Godot;
using Audio;

public sealed class TabPageCraft : VBoxContainer, ITabPage
{
	public Toolbar.Tabs Tab
	{
		get { return Toolbar.Tabs.Craft; }
	}

	public float HalfSizeY
	{
		get => 405.0f;
	}

	public bool FullStateLocked
	{
		get { return true; }
	}
}
