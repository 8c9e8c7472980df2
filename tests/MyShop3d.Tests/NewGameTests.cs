using System;
using System.IO;
using System.Linq;
using Godot;
using Tutorial;
using Xunit;
using Xunit.Abstractions;

public class NewGameTests
{
    private readonly ITestOutputHelper output;

    public NewGameTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    [Fact]
    public void FirstTutorialBuysAndPlacesAShelf()
    {
        GD.UnhandledException += (_, e) => output.WriteLine("UNHANDLED " + e.Exception);
        var host = Start("OnMale_Pressed");
        var overlay = TutorialOverlay.Current;
        var first = TutorialList.Tutorials.Count > 0 ? null : (Tutorial.Tutorial)null;
        host.Until(() => overlay.GetNode<Timer>("BeginTimer").IsStopped());
        first = TutorialList.Tutorials[0];
        int guard = 0;
        while (first.CurrentStep != null && guard++ < 20)
        {
            var step = first.CurrentStep;
            host.Until(() => overlay.GetNode<Timer>("Timer").IsStopped());
            host.Frames(2);
            output.WriteLine($"step {first.StepCount}: {step.GetType().Name} {step.Name}");
            Play(host, overlay, step);
            if (step is Swipe3dStep) output.WriteLine("shelf at " + LevelManager.Layout.GetChild<Spatial>(0).Translation);
            host.Until(() => first.CurrentStep != step, 300);
        }
        output.WriteLine("layout " + LevelManager.Layout.GetChildCount());
    }

    private void Play(Host host, TutorialOverlay overlay, Step step)
    {
        switch (step)
        {
            case TouchStep _:
                overlay.GetNode<Button>("PointerBox/TouchButton").EmitSignal("pressed");
                break;
            case SatisfyStep s when s.Target is TipsDialog tips:
                while (!tips.IsCompleted)
                    tips.GetNode<Button>("DialogContainer/ContentContainer/VBox/NextButton").EmitSignal("pressed");
                break;
            case SwipeStep s:
                // The physics' part: the touch falls on the shop's floor at the centre.
                LevelManager.World3dController.GetNode<RayCast>("GroundPicker").Collider = LevelManager.Current.GetNode("NavigationMesh/MiniShop/Floor");
                Swipe(host, overlay, s.From, s.To);
                break;
            case Swipe3dStep s:
                var shelf = LevelManager.Layout.GetChild<Furniture>(0);
                var picker = LevelManager.World3dController.GetNode<RayCast>("ObjectPicker");
                picker.Collider = shelf.GetNode("TestArea");
                var ground = LevelManager.World3dController.GetNode<RayCast>("GroundPicker");
                ground.CollisionPoint = shelf.GlobalTranslation;
                Hand(overlay, new InputEventScreenTouch { Index = 0, Pressed = true });
                ground.CollisionPoint = new Vector3(-2, 0, 0.5f);
                Hand(overlay, new InputEventScreenDrag { Index = 0, Relative = new Vector2(-40, 10) });
                Hand(overlay, new InputEventScreenTouch { Index = 0, Pressed = false });
                break;
        }
    }

    private static void Hand(TutorialOverlay overlay, InputEvent ev) => overlay.GetNode("SwipeArea").EmitSignal("gui_input", ev);

    private static void Swipe(Host host, TutorialOverlay overlay, Vector2 from, Vector2 to)
    {
        host.Tree.Root.MousePosition = from;
        Hand(overlay, new InputEventScreenTouch { Index = 0, Pressed = true, Position = from });
        host.Frames(1);
        for (int i = 1; i <= 4; i++)
        {
            var pos = from + (to - from) * i / 4f;
            host.Tree.Root.MousePosition = pos;
            Hand(overlay, new InputEventScreenDrag { Index = 0, Position = pos, Relative = (to - from) / 4f });
            host.Frames(1);
        }
        Hand(overlay, new InputEventScreenTouch { Index = 0, Pressed = false, Position = to });
    }

    private static Host Start(string gender)
    {
        var host = Host.NewGame();
        host.Until(() => host.Game.GetNodeOrNull("Profile") != null);
        var profile = host.Game.GetNode<Profile>("Profile");
        profile.Call(gender);
        profile.Call("OnStartButton_Pressed");
        host.Frames(2);
        return host;
    }
}
