/*
 * Wall and floor texture picker for the level. Each list child stands for one texture index. The
 * same index is used for the unlocked lists in Game.Data, the selected texture and the MiniShop
 * texture arrays, so child order must match those arrays. Picking an unlocked item applies it at
 * once. Picking a locked one opens a purchase dialog whose preview applies the texture for a while
 * and makes the UI transparent. A purchase unlocks the index and refreshes the section titles.
 */
using System.Linq;
using Godot;

public sealed class TabPageMisc : VBoxContainer, ITabPage
{
    private TitleBar wallSection;
    private TitleBar floorSection;

    private GridContainer wallList;
    private GridContainer floorList;

    /// <summary>
    /// Cost of unlocking any wall or floor texture, charged in golden tickets through the confirm
    /// dialog.
    /// </summary>
    private readonly int TexturePrice = 150;

    public Toolbar.Tabs Tab => Toolbar.Tabs.Misc;

    public float HalfSizeY => 450f;

    public bool FullStateLocked => true;

    public override void _Ready()
    {
        wallSection = GetNode<TitleBar>("WallSection");
        floorSection = GetNode<TitleBar>("FloorSection");
        wallList = GetNode<GridContainer>("WallList");
        floorList = GetNode<GridContainer>("FloorList");
        // Unlock also sets the section titles and icons from the saved selection.
        Unlock();
        ListenWallSelected();
        ListenFloorSelected();

        // Deferred until the current ready pass ends, when the InGameUI purchase dialog is looked
        // up.
        CallDeferred(nameof(AfterReady));
    }

    private void AfterReady()
    {
        InGameUI.PurchaseConfirmDialog.ItemPurchased += OnPurchaseConfirmDialog_ItemPurchased;
        InGameUI.PurchaseConfirmDialog.PreviewStart += OnPurchaseConfirmDialog_PreviewStart;
        InGameUI.PurchaseConfirmDialog.PreviewEnd += OnPurchaseConfirmDialog_PreviewEnd;
    }

    private void Unlock()
    {
        foreach (var index in Game.Data.UnlockedWalls)
        {
            wallList.GetChild<ItemRectSelect>(index).IsLocked = false;
        }

        foreach (var index in Game.Data.UnlockedFloors)
        {
            floorList.GetChild<ItemRectSelect>(index).IsLocked = false;
        }

        UpdateTitle();
    }

    private void UpdateTitle()
    {
        // Compares the number of stored unlocked walls with a fixed 5; for example, three unlocked
        // gives (3/5).
        wallSection.Title = $"{TranslationServer.Translate("WALL_TEXTURES")} ({Game.Data.UnlockedWalls.Length}/5)";
        wallSection.Icon = wallList.GetChild<ItemRectSelect>(Game.Data.SelectedWall).Icon;
        floorSection.Title = $"{TranslationServer.Translate("FLOOR_TEXTURES")} ({Game.Data.UnlockedFloors.Length}/5)";
        floorSection.Icon = floorList.GetChild<ItemRectSelect>(Game.Data.SelectedFloor).Icon;
    }

    private void OnPurchaseConfirmDialog_ItemPurchased(string tag, object arg)
    {
        if (tag == "Wall")
        {
            // arg is the index that ShowComfirmDialog passed to the dialog. Append builds a new
            // sequence, so the stored array is replaced rather than grown in place.
            var i = (int) arg;
            var unlockedList = Game.Data.UnlockedWalls.Append(i);

            Game.Data.UnlockedWalls = unlockedList.ToArray();
            wallList.GetChild<ItemRectSelect>(i).IsLocked = false;
        }
        else if (tag == "Floor")
        {
            var i = (int) arg;
            var unlockedList = Game.Data.UnlockedFloors.Append(i);

            Game.Data.UnlockedFloors = unlockedList.ToArray();
            floorList.GetChild<ItemRectSelect>(i).IsLocked = false;
        }

        UpdateTitle();
    }

    private void ListenWallSelected()
    {
        foreach (ItemRectSelect rect in wallList.GetChildren())
        {
            rect.ItemSelected += OnWall_Selected;
        }
    }

    private void ListenFloorSelected()
    {
        foreach (ItemRectSelect rect in floorList.GetChildren())
        {
            rect.ItemSelected += OnFloor_Selected;
        }
    }

    private void OnWall_Selected(string itemName, bool isLocked, Texture icon)
    {
        // Maps the display name to a texture index, and any other name gives 0. For example, Wave
        // gives 3, which picks both list child 3 and MiniShop.WallTextures[3].
        var idx = itemName switch
        {
            "Bricks" => 1,
            "Black Stripe" => 2,
            "Wave" => 3,
            "Wooden Stripe" => 4,
            _ => 0,
        };
        if (isLocked)
        {
            ShowComfirmDialog(itemName, icon, idx, "Wall");
        }
        else
        {
            wallSection.Icon = icon;
            // Storing the selection lets PreviewEnd restore it after a preview.
            Game.Data.SelectedWall = idx;
            LevelManager.Current.SetWallTexture(MiniShop.WallTextures[idx]);
        }
    }

    private void OnFloor_Selected(string itemName, bool isLocked, Texture icon)
    {
        var idx = itemName switch
        {
            "Checker" => 1,
            "Grey Tiles" => 2,
            "Carpet" => 3,
            "Wooden" => 4,
            _ => 0,
        };
        if (isLocked)
        {
            ShowComfirmDialog(itemName, icon, idx, "Floor");
        }
        else
        {
            floorSection.Icon = icon;
            Game.Data.SelectedFloor = idx;
            LevelManager.Current.SetFloorTexture(MiniShop.FloorTextures[idx]);
        }
    }

    private void ShowComfirmDialog(string title, Texture icon, int index, string tag)
    {
        InGameUI.PurchaseConfirmDialog.ShowDialog(
            title: title,
            desc: "PREVIEW_HINT",
            hint: "UNLOCK",
            cost: TexturePrice,
            currency: Game.Currencies.GoldenTicket,
            icon: icon,
            tag: tag,
            arg: index);
    }

    private void OnPurchaseConfirmDialog_PreviewEnd(string tag, object arg)
    {
        if (tag == "Floor")
        {
            LevelManager.Current.SetFloorTexture(MiniShop.FloorTextures[Game.Data.SelectedFloor]);
            SetUITranparent(false);
        }
        else if (tag == "Wall")
        {
            LevelManager.Current.SetWallTexture(MiniShop.WallTextures[Game.Data.SelectedWall]);
            SetUITranparent(false);
        }
    }

    private void OnPurchaseConfirmDialog_PreviewStart(string tag, object arg)
    {
        if (tag == "Floor")
        {
            // The preview applies the candidate texture without changing the stored selection;
            // PreviewEnd reapplies the stored one.
            LevelManager.Current.SetFloorTexture(MiniShop.FloorTextures[(int) arg]);
            SetUITranparent(true);
        }
        else if (tag == "Wall")
        {
            LevelManager.Current.SetWallTexture(MiniShop.WallTextures[(int) arg]);
            SetUITranparent(true);
        }
    }
    
    private void SetUITranparent(bool transparent)
    {
        // Transparent hides the toolbar and the dialog so the previewed texture can be seen; white
        // restores normal drawing.
        var color = transparent ? Colors.Transparent : Colors.White;
        InGameUI.Toolbar.Modulate = color;
        InGameUI.PurchaseConfirmDialog.Modulate = color;
    }

    private void OnTabPageMisc_GUI_Input(InputEvent @event)
    {
        // Unlike the furniture shop, this page passes every input to the toolbar, whatever the
        // scroll position.
        Toolbar.Current.ApplyInput(@event);
    }
}
