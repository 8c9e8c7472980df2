/*
 * Treats the TabButton children as a radio group: pressing one activates it, deactivates the rest
 * and raises TabChanged with its tab. ActiveTab selects a tab from code exactly as a press would.
 * The show methods swap between the shop subset and the farmland subset of the named buttons.
 */
using Godot;
using System;
using System.Collections.Generic;

public class ToolbarTabs : HBoxContainer
{
	public delegate void TabChangedHandler(Toolbar.Tabs tab);

	private List<TabButton> tabButtons = new List<TabButton>();

	private TabButton tabFurniture;

	private TabButton tabPlant;

	private TabButton tabProperties;

	private TabButton tabMisc;

	private TabButton tabFarm;

	private TabButton tabCraft;

	public event TabChangedHandler TabChanged;

	public override void _Ready()
	{
		tabFurniture = GetNode<TabButton>("TabFurniture");
		tabPlant = GetNode<TabButton>("TabPlant");
		tabProperties = GetNode<TabButton>("TabProperties");
		tabMisc = GetNode<TabButton>("TabMisc");
		tabFarm = GetNode<TabButton>("TabFarm");
		tabCraft = GetNode<TabButton>("TabCraft");
		// Every child must be a TabButton or the foreach cast throws; the first child is activated
		// without raising TabChanged.
		foreach (TabButton child in GetChildren())
		{
			child.Pressed +=  TabPressed;
			tabButtons.Add(child);
		}
		tabButtons[0].Active();
	}

	public TabButton GetTabButton(Toolbar.Tabs tab)
	{
		foreach (TabButton tabButton in tabButtons)
		{
			if (tabButton.Tab == tab)
			{
				return tabButton;
			}
		}
		// Thrown when no button carries the tab, including tabs that have no button.
		throw new Exception("Tab button not found.");
	}

	/// <summary>
	/// Does nothing if no button matches; hidden buttons can still be selected.
	/// </summary>
	public void ActiveTab(Toolbar.Tabs tab)
	{
		foreach (TabButton tabButton in tabButtons)
		{
			if (tabButton.Tab == tab)
			{
				TabPressed(tabButton);
				break;
			}
		}
	}

	private void TabPressed(TabButton tabButton)
	{
		foreach (TabButton button in tabButtons)
		{
			// The event fires inside the loop, so buttons after the pressed one are still active
			// when handlers run.
			if (button.Equals(tabButton))
			{
				button.Active();
				this.TabChanged?.Invoke(tabButton.Tab);
			}
			else
			{
				button.Deactive();
			}
		}
	}

	public void ShowFarmLandTabs()
	{
		tabFurniture.Hide();
		tabMisc.Hide();
		tabProperties.Hide();
		tabPlant.Show();
		tabFarm.Show();
		tabCraft.Show();
	}

	public void ShowShopTabs()
	{
		tabFurniture.Show();
		tabMisc.Show();
		tabProperties.Show();
		tabPlant.Hide();
		tabFarm.Hide();
		tabCraft.Hide();
	}
}
