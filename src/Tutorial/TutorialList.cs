/*
 * Builds every onboarding tutorial once, in the static constructor, the first time the class is
 * used. Each builder creates a Tutorial, appends it to Tutorials and adds its steps in the order
 * the player must perform them; TutorialOverlay walks the list by index, so the constructor's call
 * order is the play order. Most UI nodes are looked up by path while building, so InGameUI, its
 * toolbar and its dialogs must already exist then, while lambda selectors look their nodes up when
 * the step uses them. Touch steps pair a target control with a callback that performs its action,
 * usually by emitting its pressed signal.
 */
using System;
using System.Collections.Generic;
using Godot;

namespace Tutorial
{
    public static class TutorialList
    {
        /// <summary>
        /// Only the static constructor adds to this list; a tutorial's position here is its index
        /// in TutorialOverlay.
        /// </summary>
        public static readonly List<Tutorial> Tutorials;

        static TutorialList()
        {
            Tutorials = new List<Tutorial>();
            PurchaseAndPlaceShelf();
            PurchaseItem();
            CheckAndReceiveOrder();
            PlaceItemOnShelf();
            OpenShop();
            Restock();
            CheckTasks();
        }

        private static void PurchaseAndPlaceShelf()
        {
            var tutorial = new Tutorial("Buy a shelf and put it in your shop.");
            Tutorials.Add(tutorial);
            var toolbar = InGameUI.Toolbar;
            var tabButton = toolbar.TabBar.GetTabButton(Toolbar.Tabs.Furniture);
            // These paths are resolved when the class is first used, so a renamed or moved node
            // under the toolbar makes the lookup fail at that moment.
            var furniturePage = toolbar.GetNode<TabPageFurniture>("BackPanel/FrontPanel/ToolbarPages/TabPageFurniture");

            // TutorialOverlay shows its opening bubble only for a step named "First", so this name
            // must stay.
            tutorial.AddStep(new TouchStep("First", tabButton, c => c.GetParent<ToolbarTabs>().ActiveTab(Toolbar.Tabs.Furniture)));

            var shopButton = furniturePage.GetNode<Control>("Header/ButtonsContainer/ShopButton");
            tutorial.AddStep(new TouchStep("Tap the Shop Button", shopButton, c => c.EmitSignal("pressed"), 0, 0.3f));

            var unlocked = furniturePage.GetNode<Control>("FurnitureShop/VBox/Unlocked");
            // The Buy button is reached through the first child of the Unlocked list when the step
            // needs it, not at build time.
            tutorial.AddStep(new RelativeTouchStep("Tap the Buy Button", unlocked, c => c.GetChild(0).GetNode<Control>("VBox/BuyButton"), c => c.EmitSignal("pressed")));

            var purchaseButton = InGameUI.FurniturePurchaseDialog.GetNode<Control>("DialogContainer/ContentContainer/VBox/PurchaseButton");
            tutorial.AddStep(new TouchStep("Tap the Buy Button", purchaseButton, c => c.EmitSignal("pressed"), 0, 0.3f));

            // The hint runs from 100 px above the toolbar's centre to 100 px below; a toolbar at y
            // 800 with height 400 gives y 900 to 1100. Input goes to Toolbar.ApplyInput, and the
            // step completes once the toolbar reports the Half state.
            tutorial.AddStep(new SwipeStep("Swipe down to minimize the toolbox"
                , toolbar
                , c => c.GetGlobalRect()
                , c => new Vector2(c.RectGlobalPosition.x + c.RectSize.x / 2f, c.RectGlobalPosition.y + c.RectSize.y / 2f - 100)
                , c => new Vector2(c.RectGlobalPosition.x + c.RectSize.x / 2f, c.RectGlobalPosition.y + c.RectSize.y / 2f + 100)
                , (c, i) => (c as Toolbar).ApplyInput(i)
                , c => (c as Toolbar).State == Toolbar.States.Half));

            // Opens the tips dialog with the "Furniture" key and returns it as the object the
            // condition checks; the step ends when the dialog reports IsCompleted, and the last
            // callback does nothing.
            tutorial.AddStep(new SatisfyStep("Show tips"
                , () =>
                {
                    var tipsDialog = TutorialOverlay.Current.GetNode<TipsDialog>("TipsDialog");
                    tipsDialog.ShowDialog("Furniture");
                    return tipsDialog;
                }
                , t => (t as TipsDialog).IsCompleted
                , () => { }));

            var displayContainer = furniturePage.GetNode<Control>("Header/ScrollContainer/FurnitureContainer");
            // The display at child index 2 is both drag source and input target; the hint runs
            // from its centre 250 px upward, and the step completes once the container holds two
            // children or fewer.
            tutorial.AddStep(new SwipeStep("Drag the shelf into the shop"
                , displayContainer
                , c => c.GetChild<FurnitureDisplay>(2).GetGlobalRect()
                , c =>
                {
                    var item = c.GetChild<FurnitureDisplay>(2);
                    return new Vector2(item.RectGlobalPosition.x + item.RectSize.x / 2, item.RectGlobalPosition.y + item.RectSize.y / 2);
                }
                , c =>
                {
                    var item = c.GetChild<FurnitureDisplay>(2);
                    return new Vector2(item.RectGlobalPosition.x + item.RectSize.x / 2, item.RectGlobalPosition.y + item.RectSize.y / 2 - 250);
                }
                , (c, i) =>
                {
                    var child = c.GetChild<FurnitureDisplay>(2);
                    child.ApplyInput(i);
                }
                , c => c.GetChildCount() <= 2
                , 0.5f));

            // Same tips pattern as above, with the "Control" key.
            tutorial.AddStep(new SatisfyStep("Show tips"
                , () =>
                {
                    var tipsDialog = TutorialOverlay.Current.GetNode<TipsDialog>("TipsDialog");
                    tipsDialog.ShowDialog("Control");
                    return tipsDialog;
                }
                , t => (t as TipsDialog).IsCompleted
                , () => { }));

            // The target is child 0 of the node the step is given, and the step completes only
            // when its Translation equals (-2, 0, 0.5) exactly. The first callback shows the
            // target hint with a bubble 150 px above it; the second hides the hint and resets the
            // camera rotation.
            tutorial.AddStep(new Swipe3dStep("Move the shelf to the red area"
                , l => l.GetChild<Spatial>(0)
                , s => s.Translation == new Vector3(-2, 0, 0.5f)
                , () =>
                {
                    LevelManager.Current.SetTargetPositionHintVisible(true);
                    Vector2 pos = LevelManager.Current.GetUnprojectedHintPosition() + new Vector2(0, -150);
                    TutorialOverlay.Current.ShowBubble("MOVE_SHELF_AREA", pos, false);
                }
                , () =>
                {
                    LevelManager.Current.SetTargetPositionHintVisible(false);
                    LevelManager.Current.ResetCameraRotation();
                }));
        }

        private static void PurchaseItem()
        {
            var tutorial = new Tutorial("Buy items.");
            Tutorials.Add(tutorial);
            var toolbar = InGameUI.Toolbar;

            var tabButton = toolbar.TabBar.GetTabButton(Toolbar.Tabs.Stock);
            tutorial.AddStep(new TouchStep("Tap on the tab", tabButton, c => c.GetParent<ToolbarTabs>().ActiveTab(Toolbar.Tabs.Stock)));

            var stockPage = toolbar.GetNode<TabPageStock>("BackPanel/FrontPanel/ToolbarPages/TabPageStock");

            var itemList = stockPage.GetNode<Control>("ScrollContainer/StockItem");
            // The stock list's first entry is captured at build time, so that list must already
            // have a child then.
            var firstItem = itemList.GetChild<ItemRectManage>(0);
            tutorial.AddStep(new TouchStep("Tap the Bread", firstItem, c => (c as ItemRectManage).Click(), 0, 0.3f));

            var buyButton1 = firstItem.GetNode<Control>("Body/ContentMargin/Content/Margin/BuyButton");
            tutorial.AddStep(new TouchStep("Tap the Buy Button", buyButton1, c =>
            {
                c.EmitSignal("pressed");
                firstItem.Click();
            }, 0, 0.3f));

            var buyButton2 = InGameUI.ItemPurchaseDialog.GetNode<Control>("DialogContainer/ContentContainer/VBox/BuyButton");
            tutorial.AddStep(new TouchStep("Tap the Buy Button", buyButton2, c => c.EmitSignal("pressed")));

            var cart = InGameUI.PendingOrders.GetCartBlob();
            tutorial.AddStep(new TouchStep("Tap the Cart Button", cart, c => c.EmitSignal("pressed")));

            var buyButton3 = InGameUI.CartDialog.GetNode<Control>("DialogContainer/ContentContainer/VBox/Footer/HBox/BuyButton");
            tutorial.AddStep(new TouchStep("Tap the Buy Button", buyButton3, c => c.EmitSignal("pressed")));

            // InGameUI.Dialog is a shared confirmation dialog; OpenShop targets the same
            // AcceptButton path.
            var orderButton = InGameUI.Dialog.GetNode<Control>("DialogContainer/ContentContainer/VBox/Buttons/AcceptButton");
            tutorial.AddStep(new TouchStep("Tap the Yes Button", orderButton, c => c.EmitSignal("pressed")));
        }

        private static void CheckAndReceiveOrder()
        {
            var tutorial = new Tutorial("Check and receive your order.");
            Tutorials.Add(tutorial);

            // Child index 2 of PendingOrders is looked up each time the step runs; the same step
            // appears again after Arrive Now, first to open the order details and then once more
            // after the order has arrived.
            tutorial.AddStep(new RelativeTouchStep("Tap the Order Button", InGameUI.PendingOrders, c => c.GetChild<Control>(2), c => c.EmitSignal("pressed")));

            var arriveNowButton = InGameUI.OrderDetailsDialog.GetNode<Control>("DialogContainer/ContentContainer/VBox/Buttons/ArriveNowButton");
            tutorial.AddStep(new TouchStep("Use golden tickets to speed up your order", arriveNowButton, c => c.EmitSignal("pressed")));

            tutorial.AddStep(new RelativeTouchStep("Tap the Order Button", InGameUI.PendingOrders, c => c.GetChild<Control>(2), c => c.EmitSignal("pressed")));

            var receivedButton = InGameUI.ReceivedScreen.GetNode<Control>("Content/Button/OkButton");
            tutorial.AddStep(new TouchStep("Tap the Ok Button", receivedButton, c => c.EmitSignal("pressed"), 0, 3));
        }

        private static void PlaceItemOnShelf()
        {
            // 選擇商品放上去
            var tutorial = new Tutorial("Put items on shelf.");
            Tutorials.Add(tutorial);
            var toolbar = InGameUI.Toolbar;

            // Child 0 of the node the step is given is cast to Furniture and selected through
            // World3dController.
            tutorial.AddStep(new Touch3dStep("Tap on the shelf to select it"
                , l => l.GetChild<Spatial>(0)
                , s => LevelManager.World3dController.SelectFurniture(s as Furniture)));

            var propertyPage = toolbar.GetNode<TabPageProperties>("BackPanel/FrontPanel/ToolbarPages/TabPageProperties");
            var editButton = propertyPage.GetNode<Control>("TopBar/Margin/HBox/EditButton");
            tutorial.AddStep(new TouchStep("Tap on the Edit Button", editButton, c => c.EmitSignal("pressed")));

            var itemList = propertyPage.GetNode<Control>("ItemSection/ScrollPage");
            // Drags the first entry on page 0 of the item scroll page to the image frame of
            // SlotItemDisplay1, found through the page's Owner, ending 5 px left of its centre.
            // The step completes when any of the first three item slots holds an item, so at least
            // three slots must exist.
            tutorial.AddStep(new SwipeStep("Drag the item into the slot", itemList
                , c => (c as ScrollPage).GetPage(0).GetChild<Control>(0).GetGlobalRect()
                , c =>
                {
                    var control = (c as ScrollPage).GetPage(0).GetChild<Control>(0);
                    return new Vector2(control.RectGlobalPosition.x + control.RectSize.x / 2f, control.RectGlobalPosition.y + control.RectSize.y / 2f);
                }
                , c =>
                {
                    var item = c.Owner.GetNode<Control>("ItemSlots/SlotItemDisplay1/ContentBox/ImageFrame");
                    return new Vector2(item.RectGlobalPosition.x + item.RectSize.x / 2f - 5, item.RectGlobalPosition.y + item.RectSize.y / 2f);
                }
                , (c, i) =>
                {
                    var itemRect = (c as ScrollPage).GetPage(0).GetChild<ItemRect>(0);
                    itemRect.ApplyInput(i);
                }
                , c =>
                {
                    var itemSlots = c.Owner.GetNode("ItemSlots");
                    return itemSlots.GetChild<SlotItemDisplay>(0).HasItem
                        || itemSlots.GetChild<SlotItemDisplay>(1).HasItem
                        || itemSlots.GetChild<SlotItemDisplay>(2).HasItem;
                }
                , 0.5f));

            // This is the same EditButton path as the edit step, pressed a second time.
            var doneButton = propertyPage.GetNode<Control>("TopBar/Margin/HBox/EditButton");
            tutorial.AddStep(new TouchStep("Tap Done", doneButton, c => c.EmitSignal("pressed"), 0, 1));
        }

        private static void OpenShop()
        {
            var tutorial = new Tutorial("Open shop.");
            Tutorials.Add(tutorial);

            var openShopButton = InGameUI.Current.GetNode<Control>("StatusBar/OpenShopPanel/VBox/OpenShopButton");
            tutorial.AddStep(new TouchStep("Tap the Open Shop button", openShopButton, c => c.EmitSignal("pressed")));

            var acceptButton = InGameUI.Dialog.GetNode<Control>("DialogContainer/ContentContainer/VBox/Buttons/AcceptButton");
            // TutorialMode is set on LevelManager before the confirm press goes through.
            tutorial.AddStep(new TouchStep("Tap the Yes Button", acceptButton, c =>
            {
                LevelManager.Current.TutorialMode = true;
                c.EmitSignal("pressed");
            }, 0, 0.3f));

            // Spawns one customer and watches child 0 of LevelManager.Layout as Furniture. It is
            // satisfied when the first non-empty slot holds fewer than 6, for instance when 6 goes
            // down to 5, and at once if it already holds fewer; GetSlotsNotEmpty()[0] needs at
            // least one filled slot.
            tutorial.AddStep(new SatisfyStep("Wait a item sold"
                    , () =>
                    {
                        LevelManager.Current.SpawnCustomer();
                        return LevelManager.Layout.GetChild(0);
                    }
                    , t => (t as Furniture).ItemSlots.GetSlotsNotEmpty()[0].Quantity < 6
                    , () => { }));
        }

        private static void Restock()
        {
            var tutorial = new Tutorial("Fill the shelf.");
            Tutorials.Add(tutorial);

            tutorial.AddStep(new SatisfyStep("Show tips"
                , () =>
                {
                    var tipsDialog = TutorialOverlay.Current.GetNode<TipsDialog>("TipsDialog");
                    tipsDialog.ShowDialog("Restock");
                    return tipsDialog;
                }
                , t => (t as TipsDialog).IsCompleted
                , () => { }));

            var container = InGameUI.Toolbar.GetNode<TabPageProperties>("BackPanel/FrontPanel/ToolbarPages/TabPageProperties").GetNode<GridContainer>("ItemSlots");
            // Targets the first slot that holds an item and throws when none does; its callback
            // makes that slot's Fill button visible for the next step.
            tutorial.AddStep(new RelativeTouchStep("Tap on the slot.", container, c =>
            {
                foreach (SlotItemDisplay control in c.GetChildren())
                {
                    if (control.HasItem)
                    {
                        return control;
                    }
                }

                throw new Exception("No item slot founded.");
            }, c => (c as SlotItemDisplay).SetFillButtonVisible(true)));

            // Finds the Fill button inside the same first filled slot, which the previous step's
            // callback has already made visible.
            tutorial.AddStep(new RelativeTouchStep("Tap on the Fill Button.", container, c =>
            {
                foreach (SlotItemDisplay control in c.GetChildren())
                {
                    if (control.HasItem)
                    {
                        return control.GetNode<Control>("ContentBox/FillButton");
                    }
                }

                throw new Exception("No item slot founded.");
            }, c => c.EmitSignal("pressed")));
        }

        private static void CheckTasks()
        {
            var tutorial = new Tutorial("Check tasks");
            Tutorials.Add(tutorial);

            var tabButton = InGameUI.Toolbar.TabBar.GetTabButton(Toolbar.Tabs.Tasks);
            // The last tutorial; once it ends, TutorialOverlay finishes the whole sequence.
            tutorial.AddStep(new TouchStep("Check tasks", tabButton, c => c.GetParent<ToolbarTabs>().ActiveTab(Toolbar.Tabs.Tasks), 0, 0.5f));
        }
    }
}
