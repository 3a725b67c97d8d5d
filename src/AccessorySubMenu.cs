/*
 * Builds and runs the garage accessory list for the player's selected bus. On Awake it creates one
 * hidden item view for each pair of a catalogue accessory whose type is in AccessoryTypes and a
 * container that type may use on that bus. Views are grouped by container under one ToggleGroup
 * per container, and the list is rebuilt whenever the garage menu reports a new bus. While the tab
 * is shown, MenuPin events reveal the views of the picked container. Flipping a view's purchase
 * toggle goes through PurchaseAccessory, which spawns or removes the model and posts cart and
 * selection events. Purchase IDs throughout are the accessory id, a '-', then the container ID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Core;
using System.Linq;

public class AccessorySubMenu : GarageSubMenu
{
    /// <summary>
    /// Accessory type codes this submenu lists: only catalogue entries whose type is in this array
    /// get views. The same array is sent with every OnAccessoryTabOpened event.
    /// </summary>
    public int[] AccessoryTypes;
    public GameObject contentParent;
    public GameObject accessoryItemViewPrefab;
    public GameObject defaultPanel;
    public ScrollRect scrollRect;
    public GameObject root;
    public GarageMenu garageMenu;

    public Transform listToggleGroupParent;
    /// <summary>
    /// One ToggleGroup per container ID, made when that container's first view is built. At most
    /// one purchase toggle per container can be on, and allowSwitchOff lets all of them be off.
    /// </summary>
    Dictionary<string, ToggleGroup> listToggleGroupByContainerID = new Dictionary<string, ToggleGroup>();

    /// <summary>
    /// Every built view, keyed by container ID; showing, resetting and destroying the list all walk
    /// this map.
    /// </summary>
    Dictionary<string, List<AccessoryItemView>> accessoryItemViewsByContainerID = new Dictionary<string, List<AccessoryItemView>>();

    /// <summary>
    /// Last pin shown; cleared on every hide and replayed by RefreshUI.
    /// </summary>
    UIEvent.MenuPin latestPinAccessed;

    LoadBusModel loadBus;
    Database database;

    /// <summary>
    /// Subscribes to onBusSet before building, so later bus changes rebuild the list. Reads
    /// GameController and TitleScreenController singletons, which must already exist when this
    /// Awake runs.
    /// </summary>
    private void Awake()
    {
        garageMenu.onBusSet += ReInstantiateListView;
        database = GameController.Instance.database;
        loadBus = TitleScreenController.Instance.LoadBus;

        InstantiateAccessoryItemListView(GameController.Instance.player.selectedBusID);
    }

    /// <summary>
    /// Destroys the old views first, so views for the previous bus don't stay next to the new ones.
    /// </summary>
    public void ReInstantiateListView(string busID)
    {
        DestroyItemListView();
        InstantiateAccessoryItemListView(busID);
    }

    /// <summary>
    /// Shows the tab and its parents and restores the default panel, which a shown pin hides. It
    /// starts listening for MenuPin, so pins picked while open fill the list; the hide methods
    /// remove that listener.
    /// </summary>
    public override void ShowTab()
    {
        
        gameObject.SetActive(true);
        tabIndicator.SetActive(true);
        transform.parent.gameObject.SetActive(true);
        root.gameObject.SetActive(true);
        defaultPanel.SetActive(true);
        EventManager.AddListener<UIEvent.MenuPin>(ShowAccessoryListView);
        EventManager.TriggerEvent(new UIEvent.OnAccessoryTabOpened(AccessoryTypes, true, true));
        if (MenuId == "InteriorSubMenu")
        {
            EventManager.TriggerEvent(new UIEvent.OnInteriorTabOpened(true));
        }
    }

    /// <summary>
    /// Full hide, the mirror of ShowTab. It also forgets the last pin and finally resets every
    /// purchase toggle.
    /// </summary>
    public override void HideTab()
    {
        gameObject.SetActive(false);
        tabIndicator.SetActive(false);
        transform.parent.gameObject.SetActive(false);
        root.SetActive(false);
        latestPinAccessed = null;
        EventManager.TriggerEvent(new UIEvent.OnAccessoryTabOpened(AccessoryTypes, false, false));
        if (MenuId == "InteriorSubMenu")
        {
            EventManager.TriggerEvent(new UIEvent.OnInteriorTabOpened(false));
        }
        EventManager.RemoveListener<UIEvent.MenuPin>(ShowAccessoryListView);
        ResetPurchaseToggle();
    }

    /// <summary>
    /// Brings back the default panel. It re-announces the open tab only while this object is
    /// active.
    /// </summary>
    public void RefreshTab()
    {
        defaultPanel.SetActive(true);
        if(gameObject.activeSelf)
            EventManager.TriggerEvent(new UIEvent.OnAccessoryTabOpened(AccessoryTypes, true, true));
    }

    /// <summary>
    /// Leaving for the bus, colour or sticker tab with items in the cart defers the switch to the
    /// unsaved-changes popup, whose confirm callback hides this tab, switches tabs and reapplies
    /// the selected bus's accessories through SetBusAccessories. Other targets hide only this panel
    /// without the prompt, keep root active, hide the parent only for the home page, and don't
    /// reset purchase toggles.
    /// </summary>
    public override void HideTab(int targetTab)
    {
        if(targetTab == (int)TabMenuIndex.MENU_BUS 
            ||targetTab == (int)TabMenuIndex.MENU_COLOR 
            ||targetTab == (int)TabMenuIndex.MENU_STICKER)
        {
            if(!cart.IsEmpty())
            {
                tabHandler.SetUnsavedChangesPopupParam(()=> 
                {
                    HideTab();
                    tabHandler.OnTabClicked(targetTab);
                    loadBus.SetBusAccessories(GameController.Instance.player.selectedBusID);
                }, null);
            }
            else
            {
                HideTab();
                tabHandler.ResetUnsavedChangesPopupParam();
            }
        }
        else
        {
            gameObject.SetActive(false);
            tabIndicator.SetActive(false);
            if (targetTab == (int)TabMenuIndex.MENU_HOMEPAGE)
            {
                transform.parent.gameObject.SetActive(false);
            }
            latestPinAccessed = null;
            EventManager.TriggerEvent(new UIEvent.OnAccessoryTabOpened(AccessoryTypes, false, false));
            if (MenuId == "InteriorSubMenu")
            {
                EventManager.TriggerEvent(new UIEvent.OnInteriorTabOpened(false));
            }
            EventManager.RemoveListener<UIEvent.MenuPin>(ShowAccessoryListView);
            tabHandler.ResetUnsavedChangesPopupParam();
        }
    }

    /// <summary>
    /// The bus ID must be a key of ContainerIDListDictionaryByBusID and
    /// VAccessoryControllerByBusID. Example: an accessory of type 3 on a bus mapping type 3 to
    /// containers "A" and "B" yields two views, one joining A's group and one B's.
    /// </summary>
    void InstantiateAccessoryItemListView(string playerBusID)
    {
        Dictionary<int, List<string>> containerIDListDictionary = loadBus.ContainerIDListDictionaryByBusID[playerBusID];

        for (int i = 0; i <database.accessoryList.accessoryList.Count; i++)
        {
            Accessory accessory = database.accessoryList.accessoryList[i];
            if(!AccessoryTypes.Contains(accessory.type))
            {
                continue;
            }
            

            List<string> containerIDList;
            if (containerIDListDictionary.TryGetValue(accessory.type, out containerIDList))
            {
                for (int j = 0; j < containerIDList.Count; j++)
                {
                    string containerID = containerIDList[j];

                    // Created inactive; nothing shows until a pin selects this view's container.
                    GameObject accessoryView = Instantiate(accessoryItemViewPrefab, contentParent.transform, false);
                    accessoryView.SetActive(false);
                    AccessoryItemView itemView = accessoryView.GetComponent<AccessoryItemView>();
                    itemView.AddListeners();

                    itemView.Set(accessory, containerID, accessory.icon, Database.GetAccessoryPrice(accessory.priceID));

                    AccessoryContainer container = loadBus.VAccessoryControllerByBusID[playerBusID].ContainerByID[containerID];
                    // accessory, container and itemView are declared inside the loop, so each
                    // lambda captures its own set.
                    itemView.PurchaseToggle.onValueChanged.AddListener((isOn) =>
                    {
                        PurchaseAccessory(accessory, container, itemView, isOn);
                    });

                    List<AccessoryItemView> containerViews;
                    // The first view of a container creates its map entry and ToggleGroup; later
                    // views for that container join the existing group.
                    bool canAdd = accessoryItemViewsByContainerID.TryGetValue(containerID, out containerViews);
                    if (canAdd)
                    {
                        containerViews.Add(itemView);
                        itemView.PurchaseToggle.group = listToggleGroupByContainerID[containerID];
                    }
                    else
                    {
                        // first to add
                        accessoryItemViewsByContainerID.Add(containerIDList[j], new List<AccessoryItemView>() { itemView });
                        
                        // The group object is named by accessory type and parented under
                        // listToggleGroupParent.
                        GameObject toggleGroup_go = new GameObject("ToggleGroup" + accessory.type);
                        toggleGroup_go.transform.SetParent(listToggleGroupParent);
                        listToggleGroupByContainerID[containerID] = toggleGroup_go.AddComponent<ToggleGroup>();
                        listToggleGroupByContainerID[containerID].allowSwitchOff = true;

                        itemView.PurchaseToggle.group = listToggleGroupByContainerID[containerID];
                    }
                }
            }
        }
        foreach (string containerID in accessoryItemViewsByContainerID.Keys)
        {
            AddToggleListeners(containerID);
        }
    }

    /// <summary>
    /// Removes every view's runtime toggle listeners before TogglePurchaseButton(false), so any
    /// toggle change it makes doesn't reach PurchaseAccessory and post cart events. Each
    /// container's listeners are added back afterwards.
    /// </summary>
    void ResetPurchaseToggle()
    {
        foreach(KeyValuePair<string, List<AccessoryItemView>> viewsByContainerID in accessoryItemViewsByContainerID)
        {
            foreach(AccessoryItemView view in viewsByContainerID.Value)
            {
                view.PurchaseToggle.onValueChanged.RemoveAllListeners();
                view.TogglePurchaseButton(false);
            }
            AddToggleListeners(viewsByContainerID.Key);
        }
    }

    /// <summary>
    /// Does nothing for a container ID with no views. The accessory is looked up again in the
    /// catalogue by the view's associated id.
    /// </summary>
    private void AddToggleListeners(string containerID)
    {
        List<AccessoryItemView> itemViews;
        string playerBusID = GameController.Instance.player.selectedBusID;
        if (accessoryItemViewsByContainerID.TryGetValue(containerID, out itemViews))
        {
            for (int i = 0; i < itemViews.Count; i++)
            {
                // for preventing reference
                int idx = i;
                Accessory accessory = database.accessoryList.GetAccessory(itemViews[i].associatedAccessory.id);

                // Resolved through the bus selected now, which must have an accessory controller
                // containing this container ID.
                AccessoryContainer container = loadBus.VAccessoryControllerByBusID[playerBusID].ContainerByID[containerID];
                itemViews[i].PurchaseToggle.onValueChanged.AddListener((isOn) =>
                {
                    PurchaseAccessory(accessory, container, itemViews[idx], isOn);
                });
            }
        }
    }

    /// <summary>
    /// Removes each view's listeners before destroying its object. Unity's Destroy takes effect at
    /// the end of the frame, while the map is emptied at once.
    /// </summary>
    private void DestroyItemListView()
    {
        foreach(var viewSet in accessoryItemViewsByContainerID)
        {
            foreach(var view in viewSet.Value)
            {
                view.RemoveListeners();
                Destroy(view.gameObject);
            }
        }
        accessoryItemViewsByContainerID.Clear();
    }

    /// <summary>
    /// Views of other containers are hidden. In the pin's container a view is hidden when the bus
    /// is incompatible with its accessory or marks the view's ID as default. The rest get installed
    /// and purchased flags and are shown. busAccessoryModel may be null, which makes every view
    /// unpurchased.
    /// </summary>
    public void ShowAccessoryListView(UIEvent.MenuPin e)
    {
        string playerBusID = GameController.Instance.player.selectedBusID;
        Bus bus = Database.GetBus(playerBusID);
        BusAccessoryData busAccessoryData = GameController.Instance.player.busAccessory;
        BusAccessoryModel busAccessoryModel = null;
        if (busAccessoryData != null)
        {
            busAccessoryModel = busAccessoryData.GetBusAccessoryModel(playerBusID);
        }
        foreach (string containerID in accessoryItemViewsByContainerID.Keys.ToArray())
        {
            List<AccessoryItemView> viewsInContainer = accessoryItemViewsByContainerID[containerID];
            if (containerID == e.pin.container.ID)
            {
                for (int i = 0; i < viewsInContainer.Count; i++)
                {
                    // check bus compat
                    if (!bus.IsCompatible(viewsInContainer[i].associatedAccessory.id) || bus.IsDefault(viewsInContainer[i].ID))
                    {
                        viewsInContainer[i].gameObject.SetActive(false);
                        continue;
                    }

                    Accessory acc = database.accessoryList.GetAccessory(viewsInContainer[i].associatedAccessory.id);

                    // Example: accessory "A12" in container "C3" gives "A12-C3".
                    string purchaseID = acc.id + '-' + e.pin.container.ID;
                    bool isPurchased = busAccessoryModel != null && busAccessoryModel.purchaseIDs.Contains(purchaseID);
                    // Installed means the pin's container currently has this very accessory
                    // spawned.
                    bool isInstalled = e.pin.container.SpawnedAccessory != null && e.pin.container.SpawnedAccessory == acc;
                    viewsInContainer[i].Set(isInstalled, isPurchased);
                    viewsInContainer[i].gameObject.SetActive(true);
                }
            }
            else
            {
                for (int i = 0; i < viewsInContainer.Count; i++)
                {
                    viewsInContainer[i].gameObject.SetActive(false);
                }
            }
        }
        defaultPanel.SetActive(false);
        // 1.0 is the top of a ScrollRect's vertical range, so each pin starts the list from its
        // first item.
        scrollRect.verticalNormalizedPosition = 1.0f;

        latestPinAccessed = e;
    }

    /// <summary>
    /// selectedInstallID is the purchase ID the saved model records for this container, or empty
    /// when there is no model or none is recorded. On: the same ID means the owned accessory is
    /// picked again, so RemoveAccessory drops its pending cart entry and saved colour, text and
    /// strobe come back. A different ID is added to the cart as a purchase. Off: the model is
    /// removed, then the bus definition's own accessory for the container, if any, is respawned
    /// with defaults. OnAccessorySelected is raised in every case.
    /// </summary>
    public void PurchaseAccessory(Accessory accessory, AccessoryContainer container, AccessoryItemView itemView, bool isToggleOn)
    {
        BusAccessoryModel busAccessoryModel = null;
        BusAccessoryColor busAccessoryColor = null;
        BusAccessoryText busAccessoryText = null;
        BusStrobeColor busStrobeColor = null;

        string selectedInstallID = string.Empty;

        string playerBusID = GameController.Instance.player.selectedBusID;
        BusAccessoryData busAccessoryData = GameController.Instance.player.busAccessory;
        if (busAccessoryData != null)
        {
            busAccessoryModel = busAccessoryData.GetBusAccessoryModel(playerBusID);
            busAccessoryColor = busAccessoryData.GetBusAccessoryColor(playerBusID);
            busAccessoryText = busAccessoryData.GetBusAccessoryText(playerBusID);
            busStrobeColor = busAccessoryData.GetBusStrobeColor(playerBusID);
        }

        if(busAccessoryModel != null)
        {
            selectedInstallID = busAccessoryModel.GetPurchaseID(container.ID);
        }
        


        string PREinstalledPurchaseID = accessory.id + '-' + container.ID;
        if (isToggleOn)
        {
            //Spawn accessory model
            container.SpawnAccessory(accessory);

            // check if you are about to remove preinstalled accessory
            if(PREinstalledPurchaseID == selectedInstallID)
            {
                // With the toggle on, RemoveAccessory only posts a CartUpdate carrying this
                // purchase ID.
                RemoveAccessory(accessory, container, selectedInstallID, isToggleOn);
                // Set color to default if the accessory has default color?
                if (accessory.customizableColor)
                {
                    if (busAccessoryColor != null)
                    {
                        // Saved customisations are looked up by purchase ID; a missing entry or
                        // missing colour data falls back to the accessory's defaults, and the text
                        // and strobe branches below do the same.
                        BusAccessoryColor.CustomColor customColor = busAccessoryColor.GetCustomColor(selectedInstallID);
                        if (customColor != null)
                        {
                            container.SetColor(customColor.color);
                        }
                        else
                        {
                            container.SetColor(accessory.defaultColor);
                        }
                    }
                    else
                    {
                        container.SetColor(accessory.defaultColor);
                    }
                }
                // Set text to default if the accessory has default text?
                if (accessory.customizableText)
                {
                    if (busAccessoryText != null)
                    {
                        BusAccessoryText.CustomText customText = busAccessoryText.GetCustomText(selectedInstallID);
                        if (customText != null)
                        {
                            container.SetText(customText.text, customText.color);
                        }
                        else
                        {
                            container.SetText(accessory.defaultText, accessory.defaultTextColor);
                        }
                    }
                    else
                    {
                        container.SetText(accessory.defaultText, accessory.defaultTextColor);
                    }
                }
                // check if the accessory has a strobe
                Strobe s = container.spawnedAccessoryObject.GetComponent<Strobe>();
                if (s != null)
                {
                    if (busStrobeColor != null)
                    {
                        BusStrobeColor.CustomColor customStrobeColor = busStrobeColor.GetCustomColor(selectedInstallID);
                        if (customStrobeColor != null)
                        {
                            s.SetColor(customStrobeColor.color1, customStrobeColor.color2, customStrobeColor.color3);
                        }
                        else
                        {
                            s.SetDefaultColor();
                        }
                    }
                    else
                    {
                        s.SetDefaultColor();
                    }
                }
            }
            else
            {
                // INSTALL NEW ACCESSORY
                CartItem item = new CartItem();

                item.id = PREinstalledPurchaseID;
                item.purchaseType = CartItem.Type.Purchase;
                item.name = accessory.name;
                item.priceID = accessory.priceID;
                // Full catalogue price for a new purchase, looked up by priceID as the item views
                // do.
                item.price = Database.GetAccessoryPrice(accessory.priceID);
                item.icon = accessory.icon;

                EventManager.TriggerEvent(new UIEvent.CartUpdate(item));

                if (accessory.customizableColor)
                {
                    container.SetColor(accessory.defaultColor);
                }
                if (accessory.customizableText)
                {
                    container.SetText(accessory.defaultText, accessory.defaultTextColor);
                }
            }
        }
        else
        {
            //Destroy accessory model
            container.DestroyAccessory(accessory);

            if (PREinstalledPurchaseID == selectedInstallID)
            {
                // Turning off the owned accessory makes a refund item; turning off an unowned one
                // posts the bare purchase ID, the same CartUpdate form used when an owned
                // accessory is re-picked.
                RemoveAccessory(accessory, container, selectedInstallID, isToggleOn);
            }
            else
            {
                EventManager.TriggerEvent(new UIEvent.CartUpdate(PREinstalledPurchaseID));
            }

            EventManager.TriggerEvent(new UIEvent.CosmeticQueueRemoval(container.ID));


            // get original accessory if there was one
            Bus playerBus = Database.GetBus(playerBusID);
            // Null or empty means the bus definition has nothing in this container, so it stays
            // empty.
            string originalInstallID = playerBus.GetPurchaseID(container.ID);
            if(!string.IsNullOrEmpty(originalInstallID))
            {
                // Takes the text before the first '-': "A12-C3" gives "A12". This recovers the
                // accessory id only when that id has no '-' itself.
                string acc_id = originalInstallID.Split('-')[0];
                Accessory orig_accessory = database.accessoryList.GetAccessory(acc_id);
                if (orig_accessory != null)
                {
                    container.SpawnAccessory(orig_accessory);
                    if (orig_accessory.customizableColor)
                    {
                        container.SetColor(orig_accessory.defaultColor);
                    }
                    if (orig_accessory.customizableText)
                    {
                        container.SetText(orig_accessory.defaultText, orig_accessory.defaultTextColor);
                    }
                }
                else
                {
                    Debug.LogError("NO ACCESSORY FOUND");
                }
            }
        }
        EventManager.TriggerEvent(new UIEvent.OnAccessorySelected(accessory.id, container, isToggleOn));
    }

    /// <summary>
    /// Does nothing for an empty ID. Its two callers pass it only when the toggled accessory's
    /// purchase ID equals currentInstallID, so accessory and current_accessory name the same
    /// catalogue entry there.
    /// </summary>
    private void RemoveAccessory(Accessory accessory, AccessoryContainer container, string currentInstallID, bool isToggleOn)
    {
        if (!string.IsNullOrEmpty(currentInstallID))
        {
            if(isToggleOn)
            {
                EventManager.TriggerEvent(new UIEvent.CartUpdate(currentInstallID));
            }
            else
            {
                // REFUND
                string acc_id = currentInstallID.Split('-')[0];
                Accessory current_accessory = database.accessoryList.GetAccessory(acc_id);

                //Refund cart item
                CartItem refundItem = new CartItem();
                refundItem.id = currentInstallID;
                refundItem.purchaseType = CartItem.Type.Refund;
                refundItem.name = current_accessory.name;
                refundItem.priceID = accessory.priceID;
                // Negative price: refundRate times the full price, truncated toward zero by the
                // cast. Example: rate 0.3 and price 999 give -299.7, stored as -299.
                refundItem.price = (int)(database.accessoryList.accessoryPrice.refundRate * Database.GetAccessoryPrice(current_accessory.priceID) * -1);
                refundItem.icon = current_accessory.icon;
                EventManager.TriggerEvent(new UIEvent.CartUpdate(refundItem));
            }
        }
    }
    /// <summary>
    /// Needs a pin shown since the last hide; hides set latestPinAccessed to null and
    /// ShowAccessoryListView reads e.pin.
    /// </summary>
    private void RefreshUI()
    {
        ShowAccessoryListView(latestPinAccessed);
    }
}
