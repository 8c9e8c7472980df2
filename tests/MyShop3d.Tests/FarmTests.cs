using System;
using System.Linq;
using Godot;
using Xunit;

public class FarmTests
{
    [Fact]
    public void FarmButtonThenPlantWaterGrowAndHarvest()
    {
        var host = Host.Shop();
        var farmButton = InGameUI.Current.GetNode<SceneButton>("SceneButton");
        // The Farm button stays hidden until the shop is open.
        Assert.False(farmButton.Visible);
        LevelManager.Current.OpenShop(); // the Farm button shows while the shop is open
        Assert.True(farmButton.Visible);
        farmButton.EmitSignal("pressed");
        Assert.True(LevelManager.Current.InFarmLand);
        var tabs = InGameUI.Toolbar.TabBar;
        Assert.All(new[] { Toolbar.Tabs.Plant, Toolbar.Tabs.Farm, Toolbar.Tabs.Craft }, t => Assert.True(tabs.GetTabButton(t).Visible));
        Assert.All(new[] { Toolbar.Tabs.Furniture, Toolbar.Tabs.Misc, Toolbar.Tabs.Properties }, t => Assert.False(tabs.GetTabButton(t).Visible));

        var plot = FarmLand.Current.Chunks[0];
        // This plot gets Wheat but is never watered, so it must not grow.
        var dry = FarmLand.Current.Chunks[1];
        UseTool(host, "Wheat", plot);
        Assert.Equal("Wheat", Game.Chunks.Data[0].Plant);
        // A plot that already has a plant refuses a second one: the Wheat and its saved name stay.
        UseTool(host, "Apple", plot);
        Assert.IsType<Wheat>(plot.Plant);
        Assert.Equal("Wheat", Game.Chunks.Data[0].Plant);
        UseTool(host, "Wheat", dry);
        // Each can adds 0.4 water up to 1: 0.4, 0.8, then 1.2 capped to 1.
        foreach (var water in new[] { 0.4f, 0.8f, 1f })
        {
            UseTool(host, "Watering Can", plot);
            Assert.Equal(water, plot.Data.Water, 4);
        }

        // Three ticks of FarmLand's timer reach every plot once (12 plots a tick).
        host.Frames(3, FarmLand.Current.GetNode<Timer>("Timer").WaitTime);
        // One growth tick lies between 0.01 and 0.1, and it uses up some of the water.
        Assert.InRange(plot.Data.Progress, 0.01f, 0.1f);
        Assert.Equal(plot.Data.Progress, plot.Plant.Progress);
        Assert.True(plot.Data.Water < 1f);
        // Without water the plot does not grow.
        Assert.Equal(0f, dry.Data.Progress);

        plot.Data.Progress = 1f; // ripe, as some 75 growth ticks would make it
        UseTool(host, "Sickle", plot);
        // A harvest gives 2 or 3 wheat as a material, not as a stock item.
        Assert.InRange(Game.Inventory.GetMaterialQuantity("Wheat"), 2, 3);
        Assert.Equal(0, Game.Inventory.GetItemQuantity("Wheat"));
        // The plot goes back to bare Farmland and loses its plant node.
        Assert.Equal("Farmland", Game.Chunks.Data[0].Plant);
        Assert.Null(plot.Plant);

        // The Plant tab: a tap on a plot shows it; Collect puts fruit into the stock.
        var tree = FarmLand.Current.Chunks[2];
        var apples = Game.Inventory.GetItemQuantity("Apple");
        UseTool(host, "Apple", tree);
        tree.Data.Progress = 1f;
        Tap(tree);
        PlantTabButton("CollectButton").EmitSignal("pressed");
        // Collecting gives 1 or 2 apples, and the tree's plot returns to Farmland.
        Assert.InRange(Game.Inventory.GetItemQuantity("Apple") - apples, 1, 2);
        Assert.Equal("Farmland", Game.Chunks.Data[2].Plant);

        // Remove asks first; the plant goes on Yes.
        UseTool(host, "Orange", tree);
        Tap(tree);
        PlantTabButton("RemoveButton").EmitSignal("pressed");
        Assert.Equal("Orange", Game.Chunks.Data[2].Plant);
        // One frame passes, so the dialog opened by Remove is in place before Yes is pressed.
        host.Frames(1);
        InGameUI.Dialog.GetNode<BaseButton>("DialogContainer/ContentContainer/VBox/Buttons/AcceptButton").EmitSignal("pressed");
        Assert.Equal("Farmland", Game.Chunks.Data[2].Plant);
        Assert.Null(tree.Plant);
    }

    [Fact]
    public void WateredPlantGrowsWhileTheGameIsClosed()
    {
        var host = Host.Shop(h =>
        {
            Game.Chunks.Data[0].Plant = "Wheat";
            Game.Chunks.Data[0].Water = 1f;
            Game.Chunks.Data[1].Plant = "Apple";
            Game.Chunks.InfoUpdate();
            // The game was quit two hours before this start, so growth for that time is worked out
            // on loading.
            Game.Data.QuitTime = DateTime.UtcNow - TimeSpan.FromHours(2);
        });

        // At least the first 20 of the tries grow it: its water stays at 0.8 or above until then.
        Assert.True(Game.Chunks.Data[0].Progress >= 0.2f);
        Assert.Equal(Game.Chunks.Data[0].Progress, FarmLand.Current.Chunks[0].Plant.Progress);
        // The unwatered Apple tree has not grown offline, yet it still loads as a FruitTree.
        Assert.Equal(0f, Game.Chunks.Data[1].Progress);
        Assert.IsType<FruitTree>(FarmLand.Current.Chunks[1].Plant);
    }

    [Fact]
    public void CraftingUsesUpTheIngredientsAndStopsAtWhatTheyAllow()
    {
        var host = Host.Shop();
        Game.Inventory.AddMaterialQuantity("Wheat", 2);
        Game.Inventory.AddItemQuantity("Milk", 2);
        Game.Inventory.AddItemQuantity("Eggs", 3);
        int bread = Game.Inventory.GetItemQuantity("Bread");
        var dialog = InGameUI.CraftingDialog;
        var craft = InGameUI.Toolbar.GetNode("BackPanel/FrontPanel/ToolbarPages/TabPageCraft/Bread/CraftButton"); // the Bread recipe's card

        craft.EmitSignal("pressed");
        // The dialog opens at one unit.
        dialog.Call("OnPlusButton_Pressed"); // the Plus button's "pressed": two units
        dialog.Call("OnPlusButton_Pressed"); // a third: only two wheat
        dialog.GetNode<BaseButton>("DialogContainer/ContentContainer/VBox/CraftButton").EmitSignal("pressed");

        // Each unit takes one wheat, one milk and one egg and gives 5 bread: wheat 2→0, milk 2→0,
        // eggs 3→1, bread +10.
        Assert.Equal(bread + 2 * 5, Game.Inventory.GetItemQuantity("Bread"));
        Assert.Equal(0, Game.Inventory.GetMaterialQuantity("Wheat"));
        Assert.Equal(0, Game.Inventory.GetItemQuantity("Milk"));
        Assert.Equal(1, Game.Inventory.GetItemQuantity("Eggs"));
        Assert.Equal(0, Game.Inventory.GetItemQuantity("Wheat")); // no negative wheat entry in the stock

        // With more in the stock, the card opens the dialog on the stock's counts (one unit taken).
        Game.Inventory.AddMaterialQuantity("Wheat", 3);
        Game.Inventory.AddItemQuantity("Milk", 25);
        Game.Inventory.AddItemQuantity("Eggs", 25);
        host.Frames(1);
        craft.EmitSignal("pressed");
        var counts = new[] { "Item1", "Item2", "Item3" }.Select(i => dialog.GetNode<Label>($"DialogContainer/ContentContainer/VBox/ContentMargin/Content/Materials/{i}/Count").Text);
        // The counts are the stock less one unit: wheat 3−1=2, milk 25−1=24, eggs 1+25−1=25.
        Assert.Equal(new[] { "x2", "x24", "x25" }, counts);
        Assert.False(dialog.GetNode<BaseButton>("DialogContainer/ContentContainer/VBox/CraftButton").Disabled);

        // A recipe whose third slot is empty crafts from its two ingredients, and again after that.
        for (int i = 0; i < 2; i++)
        {
            dialog.ShowDialog(ItemList.GetWithPrefix("C_Wheat"), ItemList.Get("Milk"), Item.NoItem, ItemList.Get("Bread"), 5);
            dialog.GetNode<BaseButton>("DialogContainer/ContentContainer/VBox/CraftButton").EmitSignal("pressed");
            host.Frames(1);
        }
        // Two units from 3 wheat and 25 milk leave 1 and 23, and add another 2 × 5 bread.
        Assert.Equal((1, 23, bread + 2 * 5 + 2 * 5), (Game.Inventory.GetMaterialQuantity("Wheat"), Game.Inventory.GetItemQuantity("Milk"), Game.Inventory.GetItemQuantity("Bread")));

        // After a restart the crafted bread flies to this game's Stock tab, which swells as it lands.
        host.Game.SaveAllData();
        host = host.Restart();
        // The game after Restart has its own toolbar and dialog, so they are looked up afresh.
        InGameUI.Toolbar.GetNode("BackPanel/FrontPanel/ToolbarPages/TabPageCraft/Bread/CraftButton").EmitSignal("pressed");
        InGameUI.CraftingDialog.GetNode<BaseButton>("DialogContainer/ContentContainer/VBox/CraftButton").EmitSignal("pressed");
        host.Frames(60);
        Assert.Equal(new Vector2(1.1f, 1.1f), InGameUI.Toolbar.TabBar.GetTabButton(Toolbar.Tabs.Stock).RectScale);
    }

    // Drags a Farm tool from its rect up onto a plot. The test plays the physics' part: the picker's ray hits
    // the plot's mesh, a node the plot owns, as its scene's body was.
    private static void UseTool(Host host, string tool, Chunk plot)
    {
        // Cast throws if any child of Tools is not a ToolsRect.
        var rect = TabPageFarm.Current.GetNode("ScrollContainer/Tools").GetChildren().Cast<ToolsRect>().Single(r => r.ToolName == tool);
        LevelManager.World3dController.GetNode<RayCast>("ObjectPicker").Collider = plot.GetNode("Chunk");
        rect.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = true });
        // The pointer is moved 100 pixels above the rect before the frame step, which makes this a
        // drag up onto the plot.
        host.Tree.Root.MousePosition = rect.RectGlobalPosition - new Vector2(0, 100);
        // The frame between the press and the release lets the drag be processed.
        host.Frames(1);
        rect.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = false });
    }

    // A tap on a plot through InGameUI's input area (the picker's ray hits the plot, as above).
    private static void Tap(Chunk plot)
    {
        LevelManager.World3dController.GetNode<RayCast>("ObjectPicker").Collider = plot.GetNode("Chunk");
        var area = InGameUI.Current.GetNode("InputArea3D");
        area.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = true });
        area.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = false });
    }

    private static BaseButton PlantTabButton(string name) => TabPagePlant.Current.GetNode<BaseButton>("HBox/Functions/VBox/" + name);
}
