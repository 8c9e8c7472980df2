// Plays the part of the game's scenes, which the engine stand-in does not have (see shared/STANDIN.md):
// what a scene held for its nodes (exported values, start visibility, the children that scripts list, signal links,
// what the animations' tracks call) is set here as each node enters the tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Godot;

public sealed class Scenes : Godot.Object
{
    /// <summary>
    /// DeclaredOnly: the loops below walk each class of the chain themselves, so a base's private
    /// fields are found on that base's own pass.
    /// </summary>
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>
    /// The tab buttons and the tab pages are both made in this order, so the n-th button and the
    /// n-th page belong to the same tab.
    /// </summary>
    private static readonly Toolbar.Tabs[] Tabs = (Toolbar.Tabs[])Enum.GetValues(typeof(Toolbar.Tabs));

    // The children that a scene holds and that scripts find by listing, not by name.
    private static readonly Dictionary<Type, Action<Node>> Content = new Dictionary<Type, Action<Node>>
    {
        // The countdown to the next day's tasks ticks on the page's timer; the reward buttons start disabled.
        [typeof(TabPageTasks)] = node =>
        {
            node.AddChild(new Timer { Name = "Timer", WaitTime = 1f, Autostart = true });
            node.AddChild(Along("HBox/BonusReward/Background/HBox/RewardButton", DisabledButton()));
        },
        [typeof(TaskItemRect)] = node => node.AddChild(Along("Background/HBox/RewardButton", DisabledButton())),
        [typeof(BeginnerTaskRect)] = node => node.AddChild(Along("Background/HBox/RewardButton", DisabledButton())),
        [typeof(ToolbarTabs)] = node =>
        {
            foreach (var tab in Tabs)
                node.AddChild(Set(new TabButton { Name = "Tab" + tab }, "tab", tab));
        },
        [typeof(ToolbarPages)] = node =>
        {
            // Each page's script class must be named "TabPage" plus the tab's name, with no
            // namespace.
            foreach (var tab in Tabs)
                node.AddChild(NewScript("TabPage" + tab));
        },
        [typeof(FarmLand)] = node =>
        {
            var chunks = new Spatial { Name = "Chunks" };
            // Chunks are numbered from 1: Chunk1 up to Chunk<ChunkInfo.Count>.
            for (int i = 0; i < ChunkInfo.Count; i++)
                chunks.AddChild(new Chunk { Name = $"Chunk{i + 1}" });
            node.AddChild(chunks);
            node.AddChild(new Timer { Name = "Timer", Autostart = true }); // FarmLand's growth tick (OnTimer_Timeout)
        },
        [typeof(TabPageMisc)] = node =>
        {
            foreach (var list in new[] { "WallList", "FloorList" })
            {
                var grid = new GridContainer { Name = list };
                // The textures' names that TabPageMisc turns into indexes.
                var names = list == "WallList" ? new[] { "Default", "Bricks", "Black Stripe", "Wave", "Wooden Stripe" }
                    : new[] { "Default", "Checker", "Grey Tiles", "Carpet", "Wooden" };
                // Five tiles in each list, one per name above, so each array needs at least five
                // names.
                for (int i = 0; i < 5; i++)
                    grid.AddChild(new ItemRectSelect { Name = $"Item{i}", IsLocked = true, ItemName = names[i] });
                node.AddChild(grid);
            }
        },
        // The products start disabled: their product details (paid) or a loaded ad (free) enable them.
        [typeof(TabPageCash)] = node =>
        {
            node.AddChild(List("CashList", ("FreeCash", TabPageCash.Product_FreeCash), ("Cash4000", TabPageCash.Product_Cash4000),
                ("Cash8500", TabPageCash.Product_Cash8500), ("Cash20000", TabPageCash.Product_Cash20000)));
            node.AddChild(List("TicketList", ("FreeTicket", TabPageCash.Product_TicketsFree), ("Tickets500", TabPageCash.Product_Tickets500),
                ("Tickets1150", TabPageCash.Product_Tickets1150), ("Tickets2500", TabPageCash.Product_Tickets2500)));
        },
        [typeof(Selector)] = node =>
        {
            // The choices depend on the Selector's parent's name, and any other parent gets
            // Off/On. The node has a parent here because it has just entered the tree.
            Set(node, "items", node.GetParent().Name switch
            {
                "GraphicsQuality" => Enum.GetNames(typeof(GameSettings.Quality)),
                "FramesRate" => new[] { "30", "60" },
                _ => new[] { "Off", "On" },
            });
            node.AddChild(new TextureButton { Name = "ArrowBtnL" });
            node.AddChild(new TextureButton { Name = "ArrowBtnR" });
        },
        // The rating button, the Farm button, and the status bar's panel with the open-shop button: no script asks for them.
        [typeof(InGameUI)] = node =>
        {
            node.AddChild(new RatingButton { Name = "RatingButton" });
            node.AddChild(new SceneButton { Name = "SceneButton" });
            var statusBar = new StatusBar { Name = "StatusBar" };
            statusBar.AddChild(new OpenShopPanel { Name = "OpenShopPanel" });
            node.AddChild(statusBar);
        },
        [typeof(TabPageFarm)] = node =>
        {
            var tools = new HBoxContainer { Name = "Tools" };
            foreach (var tool in new[] { "Watering Can", "Sickle", "Apple", "Orange", "Wheat" })
                tools.AddChild(new ToolsRect { Name = tool.Replace(" ", string.Empty), ToolName = tool });
            var scroll = new ScrollContainer { Name = "ScrollContainer" };
            scroll.AddChild(tools);
            node.AddChild(scroll);
        },
        // The market's refresh countdown and an order's delivery countdown tick on a timer of their scenes.
        [typeof(TabPageStock)] = node => node.AddChild(new Timer { Name = "Timer", Autostart = true }),
        [typeof(OrderBlob)] = node => node.AddChild(new Timer { Name = "Timer", Autostart = true }),
        // The ten tiles that ReceivedScreen lists for the received items (Item10 it also asks for by name; the "+N" tile
        // "Items" is made on request).
        [typeof(ReceivedScreen)] = node =>
        {
            var content = new Control { Name = "Content" };
            var row1 = new HBoxContainer { Name = "Row1" };
            var row2 = new HBoxContainer { Name = "Row2" };
            for (int i = 1; i <= 10; i++)
                (i <= 5 ? row1 : row2).AddChild(new ItemReceivedRect { Name = "Item" + i });
            content.AddChild(row1);
            content.AddChild(row2);
            node.AddChild(content);
        },
        // The overlay's scene: its timers are one-shot, the BeginTimer starts the first tutorial.
        [typeof(Tutorial.TutorialOverlay)] = node =>
        {
            node.AddChild(new Timer { Name = "BeginTimer", OneShot = true, Autostart = true });
            node.AddChild(new Timer { Name = "Timer", OneShot = true });
        },
        // The furniture list scrolls in the page's header.
        [typeof(TabPageFurniture)] = node =>
        {
            var header = new HBoxContainer { Name = "Header" };
            header.AddChild(new ScrollContainer { Name = "ScrollContainer" });
            node.AddChild(header);
        },
        // The item section's nodes belong to the Properties page's scene, which lays the items out under the slots.
        [typeof(ItemSection)] = node =>
        {
            ((Control)node).RectPosition = new Vector2(0, 200);
            // Owned by the item section's own owner, so it counts as part of the Properties page's
            // scene rather than of the section.
            node.AddChild(new ScrollPage { Name = "ScrollPage", Owner = node.Owner });
        },
        // The Craft tab's recipe cards: the farm's wheat with stock items into bakery items.
        [typeof(TabPageCraft)] = node =>
        {
            node.AddChild(new CraftRect { Name = "Bread", Item1 = "C_Wheat", Item2 = "Milk", Item3 = "Eggs", Result = "Bread", Amount = 5 });
            node.AddChild(new CraftRect { Name = "Biscuit", Item1 = "C_Wheat", Item2 = "Butter", Item3 = "Eggs", Result = "Biscuit", Amount = 5 });
            node.AddChild(new CraftRect { Name = "Cake", Item1 = "C_Wheat", Item2 = "Butter", Item3 = "Milk", Result = "Cake", Amount = 2 });
        },
    };

    // Buttons that a tap shows start hidden in their scenes: (the scene's script, the button's name).
    private static readonly (Type Owner, string Name)[] HiddenButtons =
    {
        (typeof(ItemRectManage), "BuyButton"),
        (typeof(SlotItemDisplay), "FillButton"),
        (typeof(SlotItemDisplay), "ClearButton"),
    };

    // Handlers that the scenes linked to nodes of other names: handler's name -> the nodes' names (or ends of paths).
    private static readonly Dictionary<string, string[]> LinkedNodes = new Dictionary<string, string[]>
    {
        ["ArrivedNowButton"] = new[] { "ArriveNowButton" },
        ["FreeArrivedNowButton"] = new[] { "FreeArriveNowButton" },
        ["AcceptButton"] = new[] { "AcceptButton", "OkayButton" }, // the Dialog's Okay accepts its message
        ["MusicSlider"] = new[] { "MusicVolume/HSlider" },
        ["SoundSlider"] = new[] { "SoundVolume/HSlider" },
        ["ArrowBtn"] = new[] { "ArrowBtnL", "ArrowBtnR" },
    };

    private static readonly ConditionalWeakTable<Node, Linker> Linkers = new ConditionalWeakTable<Node, Linker>();

    /// <summary>
    /// Every node that enters the tree after this call passes through OnTree_NodeAdded; nodes
    /// already in the tree do not.
    /// </summary>
    public static void Attach(SceneTree tree) => tree.Connect("node_added", new Scenes(), nameof(OnTree_NodeAdded));

    /// <summary>
    /// Runs each time a node enters the tree, also when it re-enters, so each step here must hold
    /// up when repeated.
    /// </summary>
    private void OnTree_NodeAdded(Node node)
    {
        // Exported node paths point at the child named like the field: TestAreaPath -> "TestArea".
        for (var type = node.GetType(); type != typeof(Node); type = type.BaseType)
        {
            // Only exported NodePath fields that are still null are filled. The last four letters
            // of the field's name are cut whatever they are, so the name must end in "Path".
            foreach (var field in type.GetFields(Members).Where(f => f.FieldType == typeof(NodePath) && f.GetCustomAttribute<ExportAttribute>() != null))
            {
                if (field.GetValue(node) == null)
                    field.SetValue(node, new NodePath(field.Name.Substring(0, field.Name.Length - "Path".Length)));
            }
        }

        // A scene's nodes are owned by its root: a node made on the way by a plain node belongs to that node's owner.
        if (node.Owner?.Owner != null && node.Owner.GetType().Assembly == typeof(Node).Assembly)
            node.Owner = node.Owner.Owner;

        // The 3D view's overlay holds the outline shader (CameraController.ToggleOutlineColor).
        if (node is ViewportContainer overlay && overlay.Material == null)
            overlay.Material = new ShaderMaterial();

        // Matched on the exact class, not on subclasses. A node that already has children (filled
        // before, or re-entering) is left as it is.
        if (Content.TryGetValue(node.GetType(), out var addContent) && node.GetChildCount() == 0)
            addContent(node);

        // A node gets its Linkers entry only once it is ready (Linker.Link), so the steps below
        // run once per node, not again on re-entry.
        if (!Linkers.TryGetValue(node, out _)) // the node enters the tree for the first time
        {
            // The dialogs and the received screen start hidden, as do the buttons that a tap shows.
            if (node is CanvasItem item && (item is BaseDialog || item is BubbleDialog || item is ReceivedScreen || HiddenButtons.Contains((item.Owner?.GetType(), item.Name))))
                item.Visible = false;

            // The parent test always matches and only names the parent. The player must be a
            // direct child of the customer or dialog, which is passed on as the handler's extra
            // argument.
            if (node is AnimationPlayer && node.GetParent() is var owner && (owner is Customer || owner is BaseDialog))
                node.Connect("animation_finished", this, nameof(OnAnimationPlayer_AnimationFinished), new Godot.Collections.Array { owner });

            // Linking on ready runs after the script's _Ready. Children made there or added by
            // Content can then be found, and connections _Ready made itself are seen.
            node.Connect("ready", new Linker(node), nameof(Linker.Link));
        }

        // A node of a scene that a script first asks for after the scene was ready is linked as the scene had it.
        for (var parent = node.GetParent(); parent != null; parent = parent.GetParent())
        {
            // Every linked ancestor gets the chance, so a handler waiting for a deep node is
            // linked whichever ancestor holds it.
            if (Linkers.TryGetValue(parent, out var linker))
                linker.LinkLate(node);
        }
    }

    // What the animations' tracks did (the stand-in's animations have none), as each animation ends: a dialog's
    // "Show" and "Hide" show and hide it; a customer's pick animations pick from the slot, "Bill" and "Pay" pay and leave.
    private void OnAnimationPlayer_AnimationFinished(string animation, Node owner)
    {
        switch (owner)
        {
            case BaseDialog dialog when animation == "Show":
                dialog.Show();
                break;
            case BaseDialog dialog when animation == "Hide":
                dialog.Hide();
                break;
            // PickRandomAmount and Pay are private to Customer, so they are called by name.
            case Customer customer when animation.StartsWith("Pick") || animation == "FillContainer":
                customer.Call("PickRandomAmount");
                break;
            case Customer customer when animation == "Bill" || animation == "Pay":
                // Pay comes before Leave, so the cart is billed and checked out before the
                // customer turns to the door.
                customer.Call("Pay");
                customer.Call("Leave");
                break;
        }
    }

    private static Node NewScript(string name)
    {
        // The type is looked up by its bare name; an unknown name gives null and CreateInstance
        // then throws.
        var node = (Node)Activator.CreateInstance(typeof(Game).Assembly.GetType(name));
        node.Name = name;
        return node;
    }

    private static T Set<T>(T node, string field, object value) where T : Node
    {
        // The field must be declared on the node's own class (DeclaredOnly), not inherited. A
        // missing field gives a null FieldInfo and throws.
        node.GetType().GetField(field, Members).SetValue(node, value);
        return node;
    }

    private static ToolboxButton DisabledButton()
    {
        var button = new ToolboxButton();
        ((BaseButton)button).Disabled = true; // the scene's value, set before the script's _Ready
        return button;
    }

    // The given node at the end of a path of plain nodes (as GetNode would create them); returns the path's first node.
    private static Node Along(string path, Node last)
    {
        // For "Background/HBox/RewardButton" the node is named RewardButton and put under a plain
        // HBox under a plain Background, and Background is returned. A one-name path returns the
        // given node itself.
        var names = path.Split('/');
        last.Name = names[names.Length - 1];
        Node node = last;
        for (int i = names.Length - 2; i >= 0; i--)
        {
            var parent = new Node { Name = names[i] };
            parent.AddChild(node);
            node = parent;
        }
        return node;
    }

    private static GridContainer List(string name, params (string Name, string Id)[] items)
    {
        var grid = new GridContainer { Name = name };
        // ItemId goes through Set, so it must be a field declared on ItemRectLarge itself.
        foreach (var (itemName, id) in items)
            grid.AddChild(Set(new ItemRectLarge { Name = itemName, ButtonDisabled = true }, "ItemId", id));
        return grid;
    }

    // Links each On<Node>_<Signal> handler of a node to the signal of the node of that name, as the scenes did.
    private sealed class Linker : Godot.Object
    {
        private readonly Node _node;

        // Handlers whose node did not exist yet: (node name, signal, method).
        private readonly List<(string Source, string Signal, string Method)> _unlinked = new List<(string, string, string)>();

        public Linker(Node node)
        {
            _node = node;
        }

        public void Link()
        {
            // Base classes are scanned too, up to but not including Node.
            for (var type = _node.GetType(); type != typeof(Node); type = type.BaseType)
            {
                foreach (var method in type.GetMethods(Members))
                {
                    // The lazy group stops at the first underscore. OnTestArea_AreaExited gives
                    // node "TestArea" and signal "area_exited"; OnButton_GUI_Input gives "Button"
                    // and "GUI_Input".
                    var match = Regex.Match(method.Name, @"^On(\w+?)_(\w+)$");
                    if (!match.Success) continue;
                    string name = match.Groups[1].Value;
                    string signal = SignalName(match.Groups[2].Value);
                    // A handler named after the node's own scene is linked to the node itself, whatever it is called.
                    if (name == type.Name)
                    {
                        Connect(_node, signal, method.Name);
                        continue;
                    }
                    // A handler listed in LinkedNodes is linked to every node it lists. Any node
                    // not found yet waits in _unlinked for LinkLate.
                    foreach (var path in LinkedNodes.TryGetValue(name, out var linked) ? linked : new[] { name })
                    {
                        var source = Find(_node, path);
                        if (source == null)
                            _unlinked.Add((path, signal, method.Name));
                        else
                            Connect(source, signal, method.Name);
                    }
                }
            }
            // Registered only after linking; this marks the node as seen in OnTree_NodeAdded and
            // lets later descendants reach LinkLate.
            Linkers.AddOrUpdate(_node, this);
        }

        public void LinkLate(Node source)
        {
            // Copied with ToList because matches are removed from the list inside the loop.
            foreach (var handler in _unlinked.Where(h => IsAt(source, h.Source)).ToList())
            {
                source.Connect(handler.Signal, _node, handler.Method);
                _unlinked.Remove(handler);
            }
        }

        private void Connect(Node source, string signal, string method)
        {
            // Some scripts connect these handlers in their own _Ready (Customer's AnimationPlayer,
            // Furniture's test area). Godot refuses a second identical connection, so it is
            // checked first.
            if (!source.IsConnected(signal, _node, method))
                source.Connect(signal, _node, method);
        }

        // The nearest node at the end of the path: the node itself, then its children, then theirs.
        private static Node Find(Node node, string path)
        {
            // Breadth-first: a shallower match wins over a deeper one with the same path.
            var nodes = new Queue<Node>();
            nodes.Enqueue(node);
            while (nodes.Count > 0)
            {
                var next = nodes.Dequeue();
                if (IsAt(next, path)) return next;
                foreach (Node child in next.GetChildren())
                    nodes.Enqueue(child);
            }
            return null;
        }

        // Whether the node's name is the path's last name, its parent's the one before, and so on.
        private static bool IsAt(Node node, string path)
        {
            // "MusicVolume/HSlider" matches a node named HSlider whose parent is MusicVolume.
            // Running out of parents before running out of names fails.
            foreach (var name in path.Split('/').Reverse())
            {
                if (node?.Name != name) return false;
                node = node.GetParent();
            }
            return true;
        }

        /// <summary>
        /// Down and Up are not their signals' names split by underscores, so they are mapped by
        /// hand. Other names split before each capital that follows a lowercase letter or digit:
        /// AreaExited becomes area_exited, ValueChanged becomes value_changed.
        /// </summary>
        private static string SignalName(string handler) => handler switch
        {
            "Down" => "button_down",
            "Up" => "button_up",
            "GUI_Input" => "gui_input",
            _ => Regex.Replace(handler, "(?<=[a-z0-9])([A-Z])", "_$1").ToLowerInvariant(),
        };
    }
}
