/*
 * The shop screen for buying buses. Each time it is enabled it sets a back navigator and asks the
 * database to load the shop with five callbacks. When loading finishes, the bus list goes to the
 * bus chooser and default accessories are set per bus. Load errors show a popup offering retry or
 * close. Buying sends a purchase event for the chooser's current bus and price. On success, the
 * player's inventory, cash, saved prefs and UI are updated, and the buy button is switched to the
 * bought state. The two buttons are toggled whenever the chooser reports a bus change.
 */
using System.Collections.Generic;
using BusSimulator.CustomEVP;
using BusSimulator.Menu;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

namespace BusSimulator.Shop {
    public class ShopMenu : MenuController {
        [Header("Object References")]
        [SerializeField] private ShopChooseBus _shopChooseBusMenu = null;
        [SerializeField] private Button _buyButton = null;
        [SerializeField] private Button _boughtButton = null;

        /// <summary>
        /// Set in Awake from GameController. Awake runs before OnEnable, so it is available when
        /// the first LoadShopDatabase runs.
        /// </summary>
        private Database _database;

        private void Start() {
            _shopChooseBusMenu.OnBusChanged += ShopChooseBus_OnBusChanged;
        }

        #region ShopMenu Overidden Function
        public override void Show() {
            gameObject.SetActive(true);
        }

        public override void Hide() {
            gameObject.SetActive(false);
        }
        #endregion

        #region ShopMenu Functions

        /// <summary>
        /// Must run before OnEnable, which uses _database, and it adds the buy listener once for
        /// the object's lifetime.
        /// </summary>
        void Awake() {
            _database = GameController.Instance.database;
            _buyButton.onClick.AddListener(BuyButton_OnClick);
        }

        /// <summary>
        /// Runs on every activation, so the shop data is reloaded each time the menu is shown.
        /// </summary>
        void OnEnable() {
            Holder.SetupNavigator(MenusHolder.NavigatorType.Back);
            LoadShopDatabase();
        }

        /// <summary>
        /// The argument order is: finish, catalog success, catalog error, store success, store
        /// error.
        /// </summary>
        void LoadShopDatabase() {
            _database.LoadShop(
                OnFinishLoadShop,
                OnCompleteLoadCatalogItem,
                OnErrorLoadCatalogItem,
                OnCompleteLoadStoreItem,
                OnErrorLoadStoreItem
            );
        }

        /// <summary>
        /// The chooser receives the data first, then default accessories are applied for every shop
        /// bus by ID.
        /// </summary>
        void OnFinishLoadShop() {
            _shopChooseBusMenu.SetBuses(_database.shopBusData);
            foreach (var bus in _database.shopBusData)
            {
                TitleScreenController.Instance.LoadBus.SetDefaultBusAccessories(bus.BusId);
            }
        }

        void OnCompleteLoadStoreItem(List<StoreItem> storeItems) {

        }
        
        /// <summary>
        /// Hides the loading indicator before showing the popup. "Try again" reruns the full load,
        /// and "cancel" closes via Finish.
        /// </summary>
        void OnErrorLoadStoreItem(string error) {
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));

            EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam {    
                mode            = PopupMode.Error,
                title           = "popuptitle_shop",
                message         = "popup_loadshop_error",
                actions         = new List<PopupAction> {
                    new PopupAction( "popup_tryagain", LoadShopDatabase),
                    new PopupAction( "popup_cancel", CloseShop)
                }
            }));
        }

        void OnCompleteLoadCatalogItem(Database.ShopCatalogResult result, List<CatalogItem> catalogItemArr) {
            
        }

        /// <summary>
        /// Same popup as the store error, with a catalog-specific message key.
        /// </summary>
        void OnErrorLoadCatalogItem(string error) {
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));

            EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam {    
                mode            = PopupMode.Error,
                title           = "popuptitle_shop",
                message         = "popup_loadcatalog_error",
                actions         = new List<PopupAction> {
                    new PopupAction( "popup_tryagain", LoadShopDatabase),
                    new PopupAction( "popup_cancel", CloseShop)
                }
            }));
        }

        void CloseShop() {
            Finish();
        }

        void BuyButton_OnClick() {
            EventManager.TriggerEvent(new UIEvent.ShowLoading("Load Store"));
            ShopBusModel busModel = _shopChooseBusMenu.GetCurrentBusModel();
            // The price is truncated to int. The same value is sent to the backend and later
            // subtracted locally.
            int price = (int) _shopChooseBusMenu.GetCurrentBusPrice();
            string itemId = _shopChooseBusMenu.BusGarage.CurrentActiveBusId;
            // The catalog, store and currency codes are fixed strings sent with every purchase.
            PurchaseModel purchaseModel = new PurchaseModel{
                        CatalogVersion  = "bus-main",
                        ItemId          = itemId,
                        Price           = price,
                        StoreId         = "bus",
                        VirtualCurrency = "RP"
                    };
            EventManager.TriggerEvent(new BackendEvent.PurchaseItem(
                purchaseModel,
                delegate(PurchaseItemResult purchaseResult) {
                    Debug.Log("OK");
                    ItemInstance itemInventory = new ItemInstance();
                    itemInventory.ItemId = itemId;
                    GameController.Instance.player.inventory.Add(itemInventory);
                    busModel.IsInInventory = true;
                    UpdateBuyButton(busModel);

                    // Local cash drops by the same price. For example, a cash value of 1000 and a
                    // price of 300 leave 700, which is then saved to player prefs.
                    GameController.Instance.player.cash = (ObscuredInt)(GameController.Instance.player.cash - price);
                    GameController.Instance.player.SaveToPlayerPref();
                    EventManager.TriggerEvent(new UIEvent.SetPlayerDataUI((int)GameController.Instance.player.cash, -1));
                    EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                },
                delegate(PlayFabError error) {
                    // Only an InsufficientFunds error hides the loading indicator and shows the
                    // out-of-money popup. Other errors take no action here.
                    if(error != null && (error.Error == PlayFabErrorCode.InsufficientFunds)) {
                        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));

                        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam {
                            mode        = PopupMode.Error,
                            title       = "popuptitle_shop",
                            message     = "warning_shop_error_out_money",
                            actions     = new List<PopupAction>{
                                new PopupAction(    "popup_yes"),
                            }
                        }));
                    }
                }
            ));
        }

        void ShopChooseBus_OnBusChanged(ShopBusModel currentBusModel) {
            UpdateBuyButton(currentBusModel);
        }

        /// <summary>
        /// Exactly one of the two buttons is active: bought when the bus is in the inventory, buy
        /// otherwise.
        /// </summary>
        void UpdateBuyButton(ShopBusModel currentBusModel) {
            if(currentBusModel.IsInInventory) {
                _buyButton.gameObject.SetActive(false);
                _boughtButton.gameObject.SetActive(true);
            }else {
                _buyButton.gameObject.SetActive(true);
                _boughtButton.gameObject.SetActive(false);
            }
        }
        #endregion
    }
}
