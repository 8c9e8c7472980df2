using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using Godot;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Host+FirstTests", "MyShop3d.Tests")]

// Plays the engine's part for a test: a stand-in SceneTree with Game as its autoload, in a user folder of its own.
public sealed class Host
{
    public SceneTree Tree { get; private set; }

    public Game Game { get; private set; }

    public string UserDir { get; }

    private Host(string userDir)
    {
        UserDir = userDir;
    }

    // A start with an empty user folder: the new-game path.
    public static Host NewGame()
    {
        // Each host gets a fresh folder, so no test reads another test's saves.
        var dir = Path.Combine(Path.GetTempPath(), "myshop3d-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var host = new Host(dir);
        host.Start();
        return host;
    }

    // A game past the new-game stage, saved and started again: the shop with LevelManager and InGameUI.
    public static Host Shop(Action<Host> beforeSave = null)
    {
        var host = NewGame();
        host.Until(() => host.Game.GetNodeOrNull("Profile") != null);
        host.Game.GetNode<Profile>("Profile").Call("OnStartButton_Pressed");
        host.Until(() => host.Game.GameStarted);
        // Marks the new-game stage as passed, so the save restarts into the shop without the
        // tutorial.
        host.Game.IsNewGame = false;
        Game.TaskTracker.BeginnerTaskEnd = false;
        // Runs before SaveAllData, so its changes are part of what the restart loads.
        beforeSave?.Invoke(host);
        host.Game.SaveAllData();
        return host.Restart();
    }

    // Quits this tree and starts a new Game on the same user folder.
    public Host Restart()
    {
        // Existing comment kept; nothing to add.
        Frames(1); // the engine ends the frame (its deferred calls) before it quits: none is left for the next tree
        Tree.Quit();
        var host = new Host(UserDir);
        host.Start();
        // A new game (empty folder) is returned without waiting; only a loaded shop waits until
        // its level is ready.
        if (!host.Game.IsNewGame) host.Until(() => host.Game.GameStarted && LevelManager.Current.IsReady);
        return host;
    }

    public void Frames(int count, float delta = 1f / 60f)
    {
        for (int i = 0; i < count; i++) Tree.Step(delta);
    }

    // Steps frames until the condition holds (the game loads on a worker thread).
    public void Until(Func<bool> condition, int maxFrames = 3000)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition()) return;
            Tree.Step(1f / 60f);
            // Gives the loading thread time to run between frames.
            Thread.Sleep(1);
        }
        // Checked once more after the last frame, so a timeout fails with this message.
        Assert.True(condition(), "condition not met in time");
    }

    private void Start()
    {
        // The variable is process-wide, so two hosts at once would share it; the assembly turns
        // off parallel test runs.
        Environment.SetEnvironmentVariable("GODOT_USER_DIR", UserDir);
        Tree = new SceneTree();
        Scenes.Attach(Tree);
        // Added under the root as "Game", the name by which paths find it.
        Game = new Game { Name = "Game" };
        Tree.Root.AddChild(Game);
    }

    // Runs NewGameTests first: the static TutorialList is built from the first game whose tutorial begins.
    public sealed class FirstTests : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
            => testCollections.OrderBy(c => c.DisplayName.Contains(nameof(NewGameTests)) ? 0 : 1);
    }
}
