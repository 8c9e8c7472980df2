/*
 * Checks both starts: without a save the game shows Profile and has no LevelManager, while a saved
 * shop brings LevelManager and InGameUI and no Profile.
 */
using System.IO;
using Godot;
using Xunit;

public class StartTests
{
    [Fact]
    public void NewGameShowsProfileAndSavedGameOpensTheShop()
    {
        var host = Host.NewGame();
        host.Until(() => host.Game.GetNodeOrNull("Profile") != null);
        Assert.True(host.Game.IsNewGame);
        Assert.Null(host.Game.GetNodeOrNull("LevelManager"));

        host = Host.Shop();
        Assert.False(host.Game.IsNewGame);
        Assert.IsType<LevelManager>(host.Game.GetNodeOrNull("LevelManager"));
        Assert.IsType<InGameUI>(host.Game.GetNodeOrNull("InGameUI"));
        Assert.Null(host.Game.GetNodeOrNull("Profile"));
    }
}
