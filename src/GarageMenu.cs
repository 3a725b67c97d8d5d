/*
 * Drives the bus garage screen: each time it is enabled it loads the shop data, then fills the bus
 * chooser with the player's inventory and current bus. The Select button saves the bus shown in
 * the chooser to the backend. Only after that succeeds does it store the bus locally, apply its
 * livery, load its horn and call onBusSet. SetUIByBusID runs on chooser changes and after a save,
 * and enables the tab buttons only while the shown bus is the saved one. Shop load errors offer a
 * retry or close the menu.
 */
using BusSimulator.Core;
using BusSimulator.Menu;
using BusSimulator.Shop;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

using Debug = UnityEngine.Debug;

public class GarageMenu : MenuController
{
    private Database _database;

    public ChooseBus ChooseBusMenu;

    [SerializeField] private Button _SelectButton;
    [SerializeField] private Button _SelectedButton;
    [SerializeField] private CanvasGroup _TabButtons;

    public System.Action<string> onBusSet;

    private List<ShopBusModel> _busModels = new List<ShopBusModel>();

    private void Start()
    {
        // The chooser reports the previous and the new bus id on each change, keeping the
        // Select/Selected buttons and the tabs in step.
        ChooseBusMenu.OnBusChanged += SetUIByBusID;
    }

    private void Awake()
    {
        // The database is cached in Awake, which runs before the first OnEnable that uses it.
        _database = GameController.Instance.database;

        _SelectButton.onClick.AddListener(SelectButton_OnClick);
    }

    private void OnEnable()
    {
        LoadShopDatabase();
    }

    private void LoadShopDatabase()
    {
        // The first callback fills the chooser once loading completes. The catalog and store
        // success handlers do nothing, and the two error handlers open retry popups.
        _database.LoadShop(() =>
        {
            DisplayBus();
        },
        OnCompleteLoadCatalogItem,
        OnErrorLoadCatalogItem,
        OnCompleteLoadStoreItem,
        OnErrorLoadStoreItem);
    }

    private void DisplayBus()
    {
        Bus playerBus = Database.GetBus(GameController.Instance.player.selectedBusID);
        
        // The ids of the player's inventory items, in inventory order, become the bus list given
        // to the chooser.
        ItemInstance[] busInstanceItemArr = GameController.Instance.player.inventory.ToArray();
        string[] busIdArr = new string[busInstanceItemArr.Length];
        for (int i = 0; i < busInstanceItemArr.Length; i++)
        {
            ItemInstance busInstanceItem = busInstanceItemArr[i];
            busIdArr[i] = busInstanceItem.ItemId;
        }

        ShopBusModel shopBusModel = _database.GetBusModel(GameController.Instance.player.selectedBusID);
        // When a shop model exists for the saved bus, the chooser starts on it with the bus's
        // default livery. Otherwise it starts on the first inventory item with no livery, which
        // requires the inventory to hold at least one item.
        if (shopBusModel != null)
            ChooseBusMenu.SetBuses(busIdArr, shopBusModel.BusId, playerBus.defaultLivery, true);
        else
            ChooseBusMenu.SetBuses(busIdArr, busIdArr[0], string.Empty, true);
    }

    public void OpenDownloadLivery()
    {
        // Looks up the external link by key and opens its browser link through the platform.
        Application.OpenURL(Database.GetExternalLink("LiveryTemplate").BrowserLink);
    }

    public void OpenEditLiveryTutorial()
    {
        Application.OpenURL(Database.GetExternalLink("EditLiveryTutorial").BrowserLink);
    }

    public void OpenDownloadTeloletMaker()
    {
        Application.OpenURL(Database.GetExternalLink("TeloletMaker").BrowserLink);
    }

    private void SelectButton_OnClick()
    {
        SaveCurrentBus();
    }

    private void OnCompleteLoadStoreItem(List<StoreItem> storeItemArr)
    {
    }

    private void OnErrorLoadStoreItem(string error)
    {
        // "popup_tryagain" reloads the shop data, and "popup_cancel" finishes this menu.
        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
        {
            mode = PopupMode.Error,
            title = "popuptitle_shop",
            message = "popup_loadshop_error",
            actions = new List<PopupAction>
                {
                    new PopupAction("popup_tryagain", LoadShopDatabase),
                    new PopupAction("popup_cancel", CloseShop)
                }
        }));
    }

    private void OnCompleteLoadCatalogItem(Database.ShopCatalogResult result, List<CatalogItem> catalogItemArr)
    {
    }

    private void OnErrorLoadCatalogItem(string error)
    {
        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
        {
            mode = PopupMode.Error,
            title = "popuptitle_shop",
            message = "popup_loadcatalog_error",
            actions = new List<PopupAction>
                {
                    new PopupAction("popup_tryagain", LoadShopDatabase),
                    new PopupAction("popup_cancel", CloseShop)
                }
        }));
    }

    private void CloseShop()
    {
        Finish();
    }

    private void SaveCurrentBus()
    {
        EventManager.TriggerEvent(new UIEvent.ShowLoading("savebus_title"));
        // The id is read before the backend call, and both callbacks use this captured value even
        // if the chooser moves meanwhile.
        var busId = ChooseBusMenu.BusGarage.CurrentActiveBusId;

        EventManager.TriggerEvent(new BackendEvent.SetPlayerBus(busId, () =>
        {
            // The local selection changes only after the backend confirms, and is then saved to
            // player preferences.
            GameController.Instance.player.selectedBusID = busId;
            GameController.Instance.player.SaveToPlayerPref();

            ChooseBusMenu.BusGarage.SetActiveLivery(busId);
            // The UI refresh, the "liveryChanged" flag and onBusSet all wait until the horn has
            // loaded.
            ChooseBusMenu.BusGarage.LoadPlayerHorn(() =>
            {
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));

                // The previous id is passed as empty; SetUIByBusID only compares the new id with
                // the saved selection.
                SetUIByBusID(string.Empty, GameController.Instance.player.selectedBusID);
                Debug.Log("Bus changed");
                PlayerPrefs.SetInt("liveryChanged", 1);
                if (onBusSet != null)
                {
                    onBusSet(GameController.Instance.player.selectedBusID);
                }
            });
        }, () =>
        {
            // On failure the local selection is left unchanged and only an error popup appears.
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
            {
                mode = PopupMode.Error,
                title = "savebus_title",
                message = "savebus_error",
                actions = new List<PopupAction>
                {
                    new PopupAction("popup_yes", null)
                }
            }));
        }));
    }

    void SetUIByBusID(string prevSelectedBusId, string selectedBusId)
    {
        // Compares the shown bus with the saved selection. An unsaved bus shows Select, and its
        // tab buttons are made invisible (alpha 0) and non-interactable.
        if (GameController.Instance.player.selectedBusID == selectedBusId)
        {
            _SelectButton.gameObject.SetActive(false);
            _SelectedButton.gameObject.SetActive(true);
            _TabButtons.interactable = true;
            _TabButtons.alpha = 1f;
        }
        else
        {
            _SelectButton.gameObject.SetActive(true);
            _SelectedButton.gameObject.SetActive(false);
            _TabButtons.interactable = false;
            _TabButtons.alpha = 0.0f;
        }
    }

    public override void Show()
    {
        // Sets the back navigator before activating. Activation triggers OnEnable, which reloads
        // the shop data.
        Holder.SetupNavigator(BusSimulator.Menu.MenusHolder.NavigatorType.Back);
        gameObject.SetActive(true);
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
    }
}
