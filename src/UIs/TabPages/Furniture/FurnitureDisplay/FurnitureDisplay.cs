/*
 * Shows one inventory entry, a furniture type at one level with its count, as a touchable card in
 * the FurnitureContainer's scroll strip. A first-finger press scales the card down and raises
 * Holding, and the matching release scales it back and raises Released. A drag scrolls the strip
 * unless an object is being placed. Remove takes one unit out of the inventory; at zero it fades
 * the card out and frees it, and the tree-exit handler then tells the container.
 */
using Godot;

public sealed class FurnitureDisplay : NinePatchRect
{
    public static readonly string Path = "res://UIs/TabPages/Furniture/FurnitureDisplay/FurnitureDisplay.tscn";
    public static readonly Font FontTitle = GD.Load<Font>("res://Fonts/FredokaOne_16px.tres");

    private bool isPressed;
    private TextureRect imagePreview;
    private Tween tween;
    private Label labelCount;
    private Label labelName;
    private FurnitureContainer furnitureContainer;
    private ScrollContainer scroll;

    public delegate void TouchHandler(FurnitureDisplay display);

    public event TouchHandler Holding;
    public event TouchHandler Released;

    public int Level { get; private set; } = 1;
    public int Quantity { get; set; }
    public Furniture.MetaData MetaData { get; private set; }

    public override void _Ready()
    {
        tween = GetNode<Tween>("Tween");
        furnitureContainer = GetParent<FurnitureContainer>();
        imagePreview = GetNode<TextureRect>("VBoxContainer/ImageFrame/ImagePreview");
        labelCount = GetNode<Label>("VBoxContainer/ImageFrame/LabelCount");
        labelName = GetNode<Label>("VBoxContainer/LabelName");
        // Assumes the parent is a FurnitureContainer whose own parent is a ScrollContainer, which
        // drags then scroll.
        scroll = furnitureContainer.GetParent<ScrollContainer>();
    }

    public void SetFurniture(Furniture.MetaData meta, int level, int quantity)
    {
        MetaData = meta;
        SetTitle(meta.DisplayName, level);
        labelCount.Text = "x" + quantity;
        imagePreview.Texture = meta.Icon;
        Quantity = quantity;
        Level = level;
    }

    private void SetTitle(string name, int level)
    {
        // Names wider than 85 pixels in the title font are cut by TrimLength to fit 85 pixels and
        // get two trailing dots.
        if (FontTitle.GetStringSize(name).x > 85f)
        {
            name = name.TrimLength(FontTitle, 85f) + "..";
        }

        labelName.Text = name + "\nLevel." + level;
    }

    public void Remove()
    {
        Game.Inventory.AddFurnitureQuantity(MetaData.TypeName, Level, -1);

        // The prefix decrement lowers the count before it is shown; for example, 3 is displayed as
        // x2.
        labelCount.Text = $"x{--Quantity}";
        if (Quantity <= 0)
        {
            FreeAnim();
        }
    }

    private void FreeAnim()
    {
        tween.InterpolateProperty(this, "modulate",
            null, new Color(1f, 1f, 1f, 0f),
            0.15f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
        // Freeing is scheduled at 0.15 s, when the fade to transparent ends.
        tween.InterpolateCallback(this, 0.15f,
            "queue_free");
        tween.Start();
    }

    public void ApplyInput(InputEvent @event)
    {
        OnFurnitureDisplay_GUI_Input(@event);
    }

    private void OnFurnitureDisplay_GUI_Input(InputEvent @event)
    {
        if (@event is InputEventScreenTouch {Pressed: true} touch && touch.Index == 0)
        {
            Audio.AudioManager.Play("ButtonPop");

            Holding?.Invoke(this);

            Vector2 toScale = new Vector2(0.95f, 0.95f);
            TweenScale(in toScale);
            isPressed = true;
        }
        else if (@event is InputEventScreenTouch {Index: 0} && isPressed)
        {
            Audio.AudioManager.Play("ButtonPush");

            Released?.Invoke(this);

            Vector2 toScale = new Vector2(1f, 1f);
            TweenScale(in toScale);
            isPressed = false;
        }
        else if (@event is InputEventScreenDrag drag)
        {
            if (!TabPageFurniture.Current.PlacingObject)
                scroll.ScrollHorizontal -= (int) drag.Relative.x;
        }

        @event.Dispose();
    }

    private void OnFurnitureDisplay_TreeExited()
    {
        furnitureContainer.OnItem_Remove();
    }

    private void TweenScale(in Vector2 toScale)
    {
        tween.InterpolateProperty(this, "rect_scale", null,
            toScale, 0.1f, Tween.TransitionType.Cubic, Tween.EaseType.Out);
        tween.Start();
    }
}
