/*
 * Checks the new-game path and the shop's toolbar and camera input on a hosted game: each test
 * starts a game through Host, sends touch, drag and wheel events to nodes' gui_input signals,
 * steps frames, then checks game state, node visibility and files in the user folder. StartNewGame
 * fills the Profile form and presses start by handler name. PlayTutorial walks each tutorial step
 * by step, waiting for the overlay's timers before each action and for the step to change after
 * it. PlayStep sets the pickers' colliders and collision points before sending a swipe, since
 * physics is not simulated.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Godot;
using Tutorial;
using Xunit;

public class NewGameTests
{
    [Fact]
    public void ProfileStartsTheShopWithTheChosenPlayerAndTheTutorialAndSavesNothing()
    {
        // StartNewGame steps two frames after the start press, so GameStarted is expected to be
        // set by then.
        var host = StartNewGame(PlayerSkin.Genders.Female, "Ann");

        Assert.True(host.Game.GameStarted);
        Assert.True(host.Game.IsNewGame);
        Assert.Null(host.Game.GetNodeOrNull("Profile"));
        Assert.Equal("Ann", Game.PlayerInfo.Name);
        var player = LevelManager.Current.GetNode("Player").GetChild(0);
        Assert.IsType<PlayerWoman>(player);
        var shirt = player.GetNode<MeshInstance>("Armature/Skeleton/Upper").Mesh.SurfaceGetMaterial(0) as SpatialMaterial;
        Assert.Equal(Game.PlayerInfo.PlayerSkin.ShirtColor, shirt.AlbedoColor);
        Assert.IsType<TutorialOverlay>(InGameUI.Current.GetNodeOrNull("TutorialOverlay"));
        // While the game is still new, nothing is written to the user folder.
        Assert.Empty(Directory.GetFiles(host.UserDir));
    }

    // TutorialList is built once per process, from the game whose overlay begins first (its BeginTimer runs out 1 s
    // after the start), as in a run of the engine with its one game: these tests run first (Host.FirstTests).
    [Fact]
    public void TutorialsPlayedAsTheOverlayAsksBuyAndPlaceAShelfAndEndTheNewGame()
    {
        // Unhandled exceptions raised during the whole tutorial run are collected here, and the
        // test fails at the end if there are any.
        var errors = new List<string>();
        void OnError(object sender, UnhandledExceptionArgs e) => errors.Add(e.Exception.ToString());
        // The handler is removed in finally, so a failed assertion does not leave it attached to
        // the static event for later tests.
        GD.UnhandledException += OnError;
        try
        {
            var host = StartNewGame(PlayerSkin.Genders.Male, "Bob");
            var overlay = TutorialOverlay.Current;
            int cash = Game.PlayerInfo.Cash;

            // TutorialList.Tutorials is read only after BeginTimer stops, because the list is
            // built when the overlay begins.
            host.Until(() => overlay.GetNode<Timer>("BeginTimer").IsStopped());
            var tutorials = TutorialList.Tutorials;
            // The list was built from this game's nodes.
            Assert.Same(InGameUI.Toolbar.TabBar.GetTabButton(Toolbar.Tabs.Furniture), ((TouchStep)tutorials[0].CurrentStep).Target);

            // The first tutorial buys a shelf and places it with a Swipe3dStep.
            PlayTutorial(host, overlay, tutorials[0]);
            var shelf = Assert.IsType<Shelf>(LevelManager.Layout.GetChild(0));
            // This is the point that PlayStep gives the ground picker during the drag of a
            // Swipe3dStep.
            Assert.Equal(new Vector3(-2, 0, 0.5f), shelf.Translation);
            Assert.Equal(cash - Shelf.MetaData.BasePrice, Game.PlayerInfo.Cash);
            // No furniture count in the inventory is above zero: the bought shelf was placed
            // rather than kept.
            Assert.DoesNotContain(Game.Inventory.Furniture.Values.SelectMany(levels => levels.Values), quantity => quantity > 0);

            // Before each later tutorial, the game must still count as new and the folder must
            // still be empty.
            foreach (var tutorial in tutorials.Skip(1))
            {
                Assert.True(host.Game.IsNewGame);
                Assert.Empty(Directory.GetFiles(host.UserDir));
                PlayTutorial(host, overlay, tutorial);
            }
            // Until asserts if the overlay is still visible after its frame limit.
            host.Until(() => !overlay.Visible); // the overlay ends the last tutorial after its timer
            host.Frames(1);

            // Once the overlay hides, the new-game flag is cleared and each data file below must
            // exist in the user folder.
            Assert.False(host.Game.IsNewGame);
            Assert.False(Game.TaskTracker.BeginnerTaskEnd);
            foreach (var file in new[] { GameData.DefaultName, PlayerInfo.DefaultName, Inventory.DefaultName, UserLayout.DefaultName,
                ChunkInfo.DefaultName, OrderList.DefaultName, GameTasks.TaskTracker.DefaultName, Stats.DefaultName })
                Assert.True(System.IO.File.Exists(Path.Combine(host.UserDir, file)), file);
            Assert.Empty(errors);
        }
        finally
        {
            GD.UnhandledException -= OnError;
        }
    }

    [Fact]
    public void ToolbarShowsPagesByTabAndChangesStateByDragDistance()
    {
        // Host.Shop returns a game that has been saved and restarted as a non-new game, so the
        // toolbar starts minimized.
        var host = Host.Shop();
        var toolbar = InGameUI.Toolbar;
        var furniture = toolbar.GetNode<TabPageFurniture>("BackPanel/FrontPanel/ToolbarPages/TabPageFurniture");
        var stock = toolbar.GetNode<TabPageStock>("BackPanel/FrontPanel/ToolbarPages/TabPageStock");
        Assert.Equal(Toolbar.States.Minimize, toolbar.State);

        PressTab(host, toolbar, Toolbar.Tabs.Furniture);
        Assert.Same(furniture, toolbar.Page);
        Assert.True(furniture.Visible);
        Assert.False(stock.Visible);
        Assert.Equal(Toolbar.States.Half, toolbar.State);
        Assert.Equal(furniture.HalfSizeY, toolbar.RectSize.y);
        // In the half state, the 3D input is offset by the device offset. In the full state, the
        // offset becomes 0.
        Assert.Equal(InGameUI.DeviceInputOffset, InGameUI.InputOffset);

        // DragToolbar splits dy into two events, so -30 sends two moves of -15, and -60 sends two
        // moves of -30.
        DragToolbar(host, toolbar, -30); // less than the drag force: stays
        Assert.Equal(Toolbar.States.Half, toolbar.State);
        DragToolbar(host, toolbar, -60);
        Assert.Equal(Toolbar.States.Full, toolbar.State);
        Assert.Equal(furniture.FullSizeY, toolbar.RectSize.y);
        Assert.Equal(0, InGameUI.InputOffset);
        Assert.True(furniture.GetNode<Control>("FurnitureShop").Visible);
        DragToolbar(host, toolbar, 60);
        Assert.Equal(Toolbar.States.Half, toolbar.State);
        DragToolbar(host, toolbar, 60);
        Assert.Equal(Toolbar.States.Minimize, toolbar.State);
        // Once minimized, only the page's Header remains visible. The shop part is hidden.
        Assert.True(furniture.GetNode<Control>("Header").Visible);
        Assert.False(furniture.GetNode<Control>("FurnitureShop").Visible);
        DragToolbar(host, toolbar, -60);
        Assert.Equal(Toolbar.States.Half, toolbar.State);

        PressTab(host, toolbar, Toolbar.Tabs.Stock);
        Assert.Same(stock, toolbar.Page);
        Assert.False(furniture.Visible);

        // The Properties page locks the full state: a drag up stays half.
        PressTab(host, toolbar, Toolbar.Tabs.Properties);
        // FullStateLocked is read from whichever page the Properties tab shows.
        Assert.True(toolbar.Page.FullStateLocked);
        DragToolbar(host, toolbar, -100);
        Assert.Equal(Toolbar.States.Half, toolbar.State);
    }

    [Fact]
    public void DragOnTheInputAreaTurnsTheCameraAndHidesTheWallsOnItsSideAndTheWheelZoomsInRange()
    {
        var host = Host.Shop();
        var camera = LevelManager.CameraController;
        var shop = LevelManager.Current.Scene;
        var inputArea = InGameUI.Current.GetNode("InputArea3D");

        // 400 px to the left turns the view by 110° (RotateRate -0.275°/px): walls B and C face the camera.
        inputArea.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = true });
        inputArea.EmitSignal("gui_input", new InputEventScreenDrag { Index = 0, Relative = new Vector2(-400, 0) });
        inputArea.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = false });
        // Thirty frames give the camera pivot time to reach its new angle before the walls are
        // checked.
        host.Frames(30);
        Assert.Equal(110f, camera.CameraPivot.RotationDegrees.y, 1);
        // At 110° only walls A and D stay visible, and only corner D.
        Assert.Equal(new[] { true, false, false, true }, new[] { shop.WallA.Visible, shop.WallB.Visible, shop.WallC.Visible, shop.WallD.Visible });
        Assert.Equal(new[] { false, false, false, true }, new[] { shop.CornerA.Visible, shop.CornerB.Visible, shop.CornerC.Visible, shop.CornerD.Visible });

        var main = camera.GetNode<Camera>("Viewport3D/CamPivot/MainCamera");
        // Twenty wheel-up clicks end at an FOV of 32, and twenty wheel-down clicks end at 47. The
        // pick camera's FOV follows the main camera's.
        for (int i = 0; i < 20; i++)
            inputArea.EmitSignal("gui_input", new InputEventMouseButton { ButtonIndex = (int)ButtonList.WheelUp, Pressed = true });
        Assert.Equal(32f, main.Fov);
        Assert.Equal(32f, camera.CameraPick.Fov);
        for (int i = 0; i < 20; i++)
            inputArea.EmitSignal("gui_input", new InputEventMouseButton { ButtonIndex = (int)ButtonList.WheelDown, Pressed = true });
        Assert.Equal(47f, main.Fov);
    }

    private static Host StartNewGame(PlayerSkin.Genders gender, string name)
    {
        var host = Host.NewGame();
        host.Until(() => host.Game.GetNodeOrNull("Profile") != null);
        var profile = host.Game.GetNode<Profile>("Profile");
        profile.GetNode<LineEdit>("NameEdit").Text = name;
        // Any gender other than Male calls the female handler.
        profile.Call(gender == PlayerSkin.Genders.Male ? "OnMale_Pressed" : "OnFemale_Pressed");
        profile.Call("OnStartButton_Pressed");
        host.Frames(2);
        return host;
    }

    // Each step is done as the overlay shows it: a tap in its pointer box, a swipe in its swipe area, the tips read.
    private static void PlayTutorial(Host host, TutorialOverlay overlay, Tutorial.Tutorial tutorial)
    {
        // The loop ends when CurrentStep is no longer a Step, for example when it is null.
        while (tutorial.CurrentStep is Step step)
        {
            // Both the step Timer and the BeginTimer must be stopped before the overlay is sent
            // input.
            host.Until(() => overlay.GetNode<Timer>("Timer").IsStopped() && overlay.GetNode<Timer>("BeginTimer").IsStopped());
            host.Frames(1);
            PlayStep(host, overlay, step);
            // Waits up to 600 frames for the tutorial to move past this step. Until fails the test
            // if it does not.
            host.Until(() => tutorial.CurrentStep != step, 600);
        }
    }

    private static void PlayStep(Host host, TutorialOverlay overlay, Step step)
    {
        var ground = LevelManager.World3dController.GetNode<RayCast>("GroundPicker");
        switch (step)
        {
            case TouchStep _:
            case Touch3dStep _:
                // Touch steps, both 2D and 3D, are completed by pressing the overlay's own touch
                // button in its pointer box.
                overlay.GetNode<Button>("PointerBox/TouchButton").EmitSignal("pressed");
                break;
            case SatisfyStep s when s.Target is TipsDialog tips:
                // Next is pressed repeatedly until the dialog reports that all of its tips are
                // completed.
                while (!tips.IsCompleted)
                    tips.GetNode<Button>("DialogContainer/ContentContainer/VBox/NextButton").EmitSignal("pressed");
                break;
            case SatisfyStep _:
                break; // a customer comes and picks from the shelf
            case SwipeStep s:
                // The physics' part: the touch falls on the shop's floor, at its centre.
                ground.Collider = LevelManager.Current.GetNode("NavigationMesh/MiniShop/Floor");
                Swipe(host, overlay, s.From, s.To);
                break;
            case Swipe3dStep _:
                // The physics' part: the touch falls on the shelf, then on the floor of the red area.
                var shelf = LevelManager.Layout.GetChild<Furniture>(0);
                // The object picker reports the shelf's TestArea, and the ground point starts at
                // the shelf. The point is then moved to (-2, 0, 0.5) before the drag event, so the
                // shelf lands there.
                LevelManager.World3dController.GetNode<RayCast>("ObjectPicker").Collider = shelf.GetNode("TestArea");
                ground.CollisionPoint = shelf.GlobalTranslation;
                SwipeArea(overlay, new InputEventScreenTouch { Index = 0, Pressed = true });
                ground.CollisionPoint = new Vector3(-2, 0, 0.5f);
                SwipeArea(overlay, new InputEventScreenDrag { Index = 0, Relative = new Vector2(-40, 10) });
                SwipeArea(overlay, new InputEventScreenTouch { Index = 0, Pressed = false });
                break;
        }
    }

    private static void Swipe(Host host, TutorialOverlay overlay, Vector2 from, Vector2 to)
    {
        // The swipe is sent in four equal moves, with one frame after each. For example, from
        // (0,0) to (400,0) gives positions 100, 200, 300 and 400, each with a Relative of (100,0).
        // The root's MousePosition tracks each position.
        host.Tree.Root.MousePosition = from;
        SwipeArea(overlay, new InputEventScreenTouch { Index = 0, Pressed = true, Position = from });
        host.Frames(1);
        for (int i = 1; i <= 4; i++)
        {
            host.Tree.Root.MousePosition = from + (to - from) * i / 4f;
            SwipeArea(overlay, new InputEventScreenDrag { Index = 0, Position = host.Tree.Root.MousePosition, Relative = (to - from) / 4f });
            host.Frames(1);
        }
        SwipeArea(overlay, new InputEventScreenTouch { Index = 0, Pressed = false, Position = to });
    }

    /// <summary>
    /// All tutorial swipes go to the overlay's SwipeArea, not to the game's input area.
    /// </summary>
    private static void SwipeArea(TutorialOverlay overlay, InputEvent ev) => overlay.GetNode("SwipeArea").EmitSignal("gui_input", ev);

    // A tap on a tab button: touch down and up.
    private static void PressTab(Host host, Toolbar toolbar, Toolbar.Tabs tab)
    {
        var button = toolbar.TabBar.GetTabButton(tab);
        // A touch down and up with no drag between them counts as a tap. Thirty frames then let
        // the toolbar settle.
        button.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = true });
        button.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = false });
        host.Frames(30);
    }

    // A drag on the tab bar by dy pixels (up is negative), then the toolbar's tween.
    private static void DragToolbar(Host host, Toolbar toolbar, float dy)
    {
        // The distance is sent as two equal drag events between the touch and the release.
        var tabs = toolbar.TabBar;
        tabs.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = true });
        tabs.EmitSignal("gui_input", new InputEventScreenDrag { Index = 0, Relative = new Vector2(0, dy / 2) });
        tabs.EmitSignal("gui_input", new InputEventScreenDrag { Index = 0, Relative = new Vector2(0, dy / 2) });
        tabs.EmitSignal("gui_input", new InputEventScreenTouch { Index = 0, Pressed = false });
        // Thirty frames let the toolbar's tween finish before its state and size are read.
        host.Frames(30);
    }
}
