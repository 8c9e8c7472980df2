/*
 * Collects every child as an ITabPage and, for a given tab, shows the matching page and hides all
 * the others.
 */
using Godot;
using System.Collections.Generic;

public class ToolbarPages : MarginContainer
{
	private List<ITabPage> tabPages = new List<ITabPage>();

	public override void _Ready()
	{
		foreach (ITabPage item in GetChildren())
		{
			tabPages.Add(item);
		}
	}

	/// <summary>
	/// Returns null when no page matches; if several match, all of them are shown and the last one
	/// is returned.
	/// </summary>
	public ITabPage ShowPage(Toolbar.Tabs tab)
	{
		ITabPage page = null;
		foreach (ITabPage tabPage in tabPages)
		{
			if (tabPage.Tab == tab)
			{
				ShowPage(tabPage);
				page = tabPage;
			}
			else
			{
				tabPage.HidePage();
			}
		}
		return page;
	}

	private void ShowPage(ITabPage page)
	{
		page.ShowPage();
	}
}
