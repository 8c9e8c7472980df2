/*
 * Shows the plant on a selected plot in the toolbar tab: its name and icon, growth and water as
 * whole-number percentages with progress bars, and Collect and Remove buttons. Display stores both
 * the chunk and its Data object, then UpdateContent fills the labels and sets the button states.
 * The button handlers act on the stored chunk and then call Refresh. Refresh rereads the Data
 * object captured by Display rather than fetching chunk.Data again.
 */
using Godot;

public sealed class TabPagePlant : VBoxContainer, ITabPage
{
    public Toolbar.Tabs Tab => Toolbar.Tabs.Plant;
    /// <summary>
    /// Assigned in the constructor, so it refers to the most recently constructed page.
    /// </summary>
    public static TabPagePlant Current { get; private set; }

    public float HalfSizeY => 280.0f;
    public bool FullStateLocked => true;

    public static readonly Texture WheatIcon = GD.Load<Texture>("res://Plants/Wheat/Wheat.png");
    public static readonly Texture AppleIcon = GD.Load<Texture>("res://Plants/FruitTree/AppleTree.png");
    public static readonly Texture OrangeIcon = GD.Load<Texture>("res://Plants/FruitTree/OrangeTree.png");
    public static readonly Texture FarmLandIcon = GD.Load<Texture>("res://Scenes/FarmLand/FarmLand.png");

    private Chunk selectedChunk;
    private ChunkInfo.ChunkData chunkData;

    private Label lblName;
    private Label lblGrow;
    private Label lblWater;

    private ProgressBar growBar;
    private ProgressBar waterBar;

    private TextureRect icon;

    private ToolboxButton btnCollect;
    private ToolboxButton btnRemove;

    public TabPagePlant() => Current = this;

    public override void _Ready()
    {
        lblName = GetNode<Label>("HBox/Plant/VBox/Name");
        lblGrow = GetNode<Label>("HBox/Status/VBox/Details/HBox/Labels/Grow");
        lblWater = GetNode<Label>("HBox/Status/VBox/Details/HBox/Labels/Water");

        growBar = GetNode<ProgressBar>("HBox/Status/VBox/Details/HBox/Progress/Grow");
        waterBar = GetNode<ProgressBar>("HBox/Status/VBox/Details/HBox/Progress/Water");

        icon = GetNode<TextureRect>("HBox/Plant/VBox/Frame/Icon");

        btnCollect = GetNode<ToolboxButton>("HBox/Functions/VBox/CollectButton");
        btnRemove = GetNode<ToolboxButton>("HBox/Functions/VBox/RemoveButton");
    }

    public void Display(Chunk chunk)
    {
        lblName.Text = chunk.Data.Plant;
        icon.Texture = GetIconOf(chunk.Data.Plant);
        selectedChunk = chunk;
        chunkData = chunk.Data;

        UpdateContent();
    }

    public void UpdateContent()
    {
        // Returns early until Display has captured some chunk data.
        if (chunkData is null) return;

        // The label shows the value times 100, floored, so 0.734 shows "73"; the bar gets the
        // unscaled value.
        lblGrow.Text = Mathf.FloorToInt(chunkData.Progress * 100.0f).ToString();
        growBar.Value = chunkData.Progress;

        lblWater.Text = Mathf.FloorToInt(chunkData.Water * 100.0f).ToString();
        waterBar.Value = chunkData.Water;

        // Plain farmland cannot be removed, and Collect stays disabled until Progress reaches 1.0.
        btnRemove.Disabled = chunkData.Plant == "Farmland";
        btnCollect.Disabled = chunkData.Progress < 1.0f;
    }

    private void OnChangeButton_Pressed()
    {
        // Replaces whatever grows there with an apple fruit tree; does nothing before any Display.
        if (selectedChunk is not null)
            selectedChunk.SetPlant(FruitTree.New(FruitTree.Types.Apple));
    }

    private void OnRemoveButton_Pressed()
    {
        if (selectedChunk is null) return;

        // The removal runs only in the confirmation callback, which reads the selectedChunk field
        // when the user confirms.
        InGameUI.Dialog.ShowDialog("Do you want to remove it?", () =>
        {
            InGameUI.Current.ShowFlyout("Plant removed.");
            selectedChunk.RemovePlant();
            Refresh();
        }, Dialog.Button.YesNo);
    }

    private void OnCollectButton_Pressed()
    {
        if (selectedChunk is not null)
        {
            selectedChunk.Collect();
            Refresh();
        }
    }

    private void Refresh()
    {
        lblName.Text = chunkData.Plant;
        icon.Texture = GetIconOf(chunkData.Plant);
        UpdateContent();
    }

    private Texture GetIconOf(string name)
    {
        // Any unlisted name, including "Farmland", falls back to the farmland icon.
        return name switch
        {
            "Apple" => AppleIcon,
            "Orange" => OrangeIcon,
            "Wheat" => WheatIcon,
            _ => FarmLandIcon,
        };
    }

    public void ShowPage()
    {
        Show();
        // Reselects the last displayed chunk when the tab reopens; the null check covers opening
        // before any Display.
        selectedChunk?.Select();
    }
}
