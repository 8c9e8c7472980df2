// The start: plays the engine's part. It creates the stand-in SceneTree, adds Game under the root as the
// engine's autoload does, steps frames at 60 a second for the seconds given (default 5), prints the tree and quits.
using System;
using System.Globalization;
using Godot;

public static class Program
{
    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 5f;

        var tree = new SceneTree();
        Scenes.Attach(tree);
        tree.Root.AddChild(new Game { Name = "Game" });

        for (int frame = 0; frame < seconds * 60 && !tree.Quitting; frame++)
        {
            tree.Step(1f / 60f);
            System.Threading.Thread.Sleep(1);
        }

        Print(tree.Root, string.Empty);
    }

    private static void Print(Node node, string parent)
    {
        string path = parent + "/" + node.Name;
        Console.WriteLine($"{path} ({node.GetType().Name})");
        foreach (Node child in node.GetChildren())
            Print(child, path);
    }
}
