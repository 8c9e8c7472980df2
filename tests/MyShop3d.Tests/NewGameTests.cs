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
        InGameUI.Dialog.Visible = false; // hidden in its scene
        TabPageProperties.Current.GetNode<Control>("ItemSection").RectPosition = new Vector2(0, 200); // the page's layout: items under the slots
        host.Until(() => overlay.GetNode<Timer>("BeginTimer").IsStopped());
        foreach (var first in TutorialList.Tutorials)
        {
        int guard = 0;
        while (first.CurrentStep != null && guard++ < 20)
        {
            var step = first.CurrentStep;
            host.Until(() => overlay.GetNode<Timer>("Timer").IsStopped());
            host.Frames(2);
            output.WriteLine($"{first.Name} step {first.StepCount}: {step.GetType().Name} {step.Name}");
            Play(host, overlay, step);
            if (step is Swipe3dStep) output.WriteLine("shelf at " + LevelManager.Layout.GetChild<Spatial>(0).Translation);
            host.Until(() => first.CurrentStep != step, 300);
        }
        output.WriteLine($"layout {LevelManager.Layout.GetChildCount()} cash {Game.PlayerInfo.Cash} cart {Game.Inventory.Cart.TotalItem} orders {Game.OrderList.Orders.Count} pending {InGameUI.PendingOrders.GetChildCount()} dialog {InGameUI.Dialog.Visible} cartdlg {InGameUI.CartDialog.Visible}");
        }
        host.Frames(60);
        output.WriteLine($"new {host.Game.IsNewGame} end {Game.TaskTracker.BeginnerTaskEnd} files {string.Join(",", Directory.GetFiles(host.UserDir).Select(Path.GetFileName))}");
    }

    private void Play(Host host, TutorialOverlay overlay, Step step)
    {
        switch (step)
        {
            case TouchStep _:
            case Touch3dStep _:
                overlay.GetNode<Button>("PointerBox/TouchButton").EmitSignal("pressed");
                break;
            case SatisfyStep s when s.Target is TipsDialog tips:
                while (!tips.IsCompleted)
                    tips.GetNode<Button>("DialogContainer/ContentContainer/VBox/NextButton").EmitSignal("pressed");
                break;
            case SatisfyStep _:
                // The customer's pick animation calls PickRandomAmount, as the engine plays it.
                var customers = LevelManager.Current.GetNode("Customers");
                host.Until(() => customers.GetChildCount() > 0, 1200);
                var customer = customers.GetChild<Customer>(0);
                customer.GetNode("AnimationPlayer").Connect("animation_finished", new AnimationCalls(customer), nameof(AnimationCalls.Finished));
                host.Until(() => ((SatisfyStep)step).IsSatisfied(), 1200);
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

    // Plays the method calls that a customer's animations make.
    private sealed class AnimationCalls : Godot.Object
    {
        private readonly Customer customer;

        public AnimationCalls(Customer customer) => this.customer = customer;

        public void Finished(string animation)
        {
            if (animation.StartsWith("Pick")) customer.Call("PickRandomAmount");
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
