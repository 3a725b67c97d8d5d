/*
 * Holds the garage shopping cart of bus accessory purchases and refunds, plus queued custom text,
 * accessory colour and strobe colour edits keyed by container. Event listeners add or remove cart
 * items, spawning or destroying one row view for each, and queue or drop cosmetic edits. Every add
 * or remove recomputes the rupiah total shown in all cost texts and enables the buy and empty
 * buttons only while the cart has items. Buying goes through a confirmation popup, then a purchase
 * event whose success callback writes the bought, refunded and cosmetic data into the player's
 * saved accessory data and clears the cart.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using BusSimulator;
using BusSimulator.Modules;

public class Cart : MonoBehaviour {
    /// <summary>
    /// Sum of every cart item's price, rebuilt from zero by UpdatePriceText on each call rather
    /// than adjusted per item.
    /// </summary>
    private int totalCost;
    /// <summary>
    /// Both maps are keyed by cart item id and kept in step: UpdateCart adds to or removes from
    /// both, and ResetCart destroys each view object before clearing both.
    /// </summary>
    private Dictionary<string, CartItem> _cartItemByID = new Dictionary<string, CartItem>();
    private Dictionary<string, GameObject> _cartItemViewObjByID = new Dictionary<string, GameObject>();

    /// <summary>
    /// key: containerID, value: CustomText
    /// </summary>
    private Dictionary<string, BusAccessoryText.CustomText> _accTextByContainerID = new Dictionary<string, BusAccessoryText.CustomText>();
    /// <summary>
    /// Keyed by container ID like the text map; a later queued edit for the same container replaces
    /// the earlier one.
    /// </summary>
    private Dictionary<string, BusAccessoryColor.CustomColor> _accColorByContainerID = new Dictionary<string, BusAccessoryColor.CustomColor>();
    private Dictionary<string, BusStrobeColor.CustomColor> _strobeColorByContainerID = new Dictionary<string, BusStrobeColor.CustomColor>();

    /// <summary>
    /// Every Text here shows the same total; ConfirmCheckout reads the first entry, so the array
    /// needs at least one.
    /// </summary>
    [SerializeField] private Text[] costText;

    [SerializeField] private GameObject cartPopup;
    [SerializeField] private GameObject contentParent;
    [SerializeField] private GameObject cartItemViewPrefab;
    [SerializeField] private Button purchaseButton;
    [SerializeField] private GarageTabs garageTabs;

    public Button emptyCartButton;
    private static System.Action yo;

    #region PUBLIC METHODS

    /// <summary>
    /// Returns null when no cart item has this id.
    /// </summary>
    public CartItem GetCartItem(string id) {
        CartItem item = null;
        _cartItemByID.TryGetValue(id, out item);
        return item;
    }

    #endregion
    /// <summary>
    /// These listeners stay registered from Awake until OnDestroy, not just while the object is
    /// enabled.
    /// </summary>
    private void Awake() {
        EventManager.AddListener<UIEvent.CartUpdate>(UpdateCart);
        EventManager.AddListener<UIEvent.AccessoryCosmeticQueue>(AddCosmeticQueue);
        EventManager.AddListener<UIEvent.CosmeticQueueRemoval>(RemoveCosmeticQueue);

        purchaseButton.onClick.AddListener(ConfirmCheckout);
        emptyCartButton.onClick.AddListener(ConfirmCancelModification);
    }

    private void Start() {
        totalCost = 0;
        // The id-ID culture groups thousands with dots, so 0 shows as "Rp. 0" and 150000 as "Rp.
        // 150.000".
        string costString = "Rp. " + string.Format(new CultureInfo("id-ID"), "{0:N0}", totalCost);
        foreach (var text in costText) {
            text.text = costString;
        }
    }

    /// <summary>
    /// Disabling the cart discards all items and queued cosmetics, not just the popup.
    /// </summary>
    private void OnDisable() {
        CloseCart();
    }

    private void OnDestroy() {
        EventManager.RemoveListener<UIEvent.CartUpdate>(UpdateCart);
        EventManager.RemoveListener<UIEvent.AccessoryCosmeticQueue>(AddCosmeticQueue);
        EventManager.RemoveListener<UIEvent.CosmeticQueueRemoval>(RemoveCosmeticQueue);
    }

    #region ACTION METHODS

    /// <summary>
    /// A non-null cartItem means add; a null one means remove the item whose id is newPurchaseID.
    /// Adding an id already in the cart returns at once without refreshing the total or buttons,
    /// while removing an unknown id still refreshes them.
    /// </summary>
    private void UpdateCart(UIEvent.CartUpdate e) {
        if (e.cartItem != null) {
            if (_cartItemByID.ContainsKey(e.cartItem.id)) {
                return;
            } else {
                var newCartItemView = InstantiateCartItem();
                newCartItemView.Set(e.cartItem);
                _cartItemByID.Add(e.cartItem.id, e.cartItem);
                _cartItemViewObjByID.Add(e.cartItem.id, newCartItemView.gameObject);
            }
        }
        else {
            if (_cartItemByID.ContainsKey(e.newPurchaseID)) {
                _cartItemByID.Remove(e.newPurchaseID);
            }
            GameObject obj = null;
            if (_cartItemViewObjByID.TryGetValue(e.newPurchaseID, out obj)) {
                _cartItemViewObjByID.Remove(e.newPurchaseID);
                Destroy(obj);
            }
        }
        UpdatePriceText();
        UpdatePurchaseButton();
    }

    private void AddCosmeticQueue(UIEvent.AccessoryCosmeticQueue e) {
        if (e.customText != null) {
            // The container ID is the second '-'-separated part of purchaseID, so "a-b-c" gives
            // "b"; the purchaseID must contain at least one '-'.
            string containerID = e.customText.purchaseID.Split(new char[] {'-'})[1];

            // Replace value on same container ID (overwrite)
            _accTextByContainerID[containerID] = e.customText;
        }

        // The three cosmetic kinds are checked independently, so one event may queue any
        // combination of them.
        if (e.customColor != null) {
            string containerID = e.customColor.purchaseID.Split(new char[] {'-'})[1];
            _accColorByContainerID[containerID] = e.customColor;
        }

        if (e.customStrobeColor != null) {
            string containerID = e.customStrobeColor.purchaseID.Split(new char[] {'-'})[1];
            _strobeColorByContainerID[containerID] = e.customStrobeColor;
        }
    }

    /// <summary>
    /// Removing a key absent from a map does nothing, so this drops whichever kinds are queued for
    /// the container.
    /// </summary>
    private void RemoveCosmeticQueue(UIEvent.CosmeticQueueRemoval e) {
        _accTextByContainerID.Remove(e.containerID);
        _accColorByContainerID.Remove(e.containerID);
        _strobeColorByContainerID.Remove(e.containerID);
    }

    #endregion

    /// <summary>
    /// Parents the row under contentParent with worldPositionStays false, so it keeps its local
    /// layout; the prefab must carry a CartItemView.
    /// </summary>
    private CartItemView InstantiateCartItem() {
        GameObject newCartItemView = Instantiate(cartItemViewPrefab, contentParent.transform, false);
        CartItemView cartItemView = newCartItemView.GetComponent<CartItemView>();

        return cartItemView;
    }

    private void UpdatePurchaseButton() {
        // An empty cart disables both buttons; any item, purchase or refund, enables them.
        bool on = _cartItemByID.Count > 0 ? true : false;
        emptyCartButton.interactable = on;
        purchaseButton.interactable = on;
    }

    private void UpdatePriceText() {
        totalCost = 0;
        foreach (var cartItemViewEntry in _cartItemByID) {
            totalCost += cartItemViewEntry.Value.price;
        }

        string costString = "Rp. " + string.Format(new CultureInfo("id-ID"), "{0:N0}", totalCost);
        foreach (var text in costText) {
            text.text = costString;
        }
    }

    private void ConfirmCheckout() {
        // Shows the total already formatted by UpdatePriceText as red, size 18 rich text under the
        // localized prompt.
        string costWithColor = "<size=18><color=#FF0000FF>" + costText[0].text + "</color></size>";
        string msg = GameController.Instance.GetLanguage("confirmationdialogue_purchaseaccessory") + "\n" + costWithColor;
        // Only the buy action runs Checkout; the cancel action has no callback.
        PopupParam param = new PopupParam() {
            title = "popuptitle_confirmation",
            message = msg,
            actions = new List<PopupAction>() {
                new PopupAction("shop_buy", Checkout, false, false),
                new PopupAction("popup_cancel", null)
            }
        };

        EventManager.TriggerEvent(new UIEvent.ShowPopup(param));
    }

    /// <summary>
    /// Refund items go to the remove lists and every other type to the purchase lists, each id
    /// paired by index with its priceID. The cosmetic maps are copied into lists so the callback
    /// saves these lists rather than the live maps.
    /// </summary>
    private void Checkout() {
        string busID = GameController.Instance.player.selectedBusID;
        List<string> accessoriesToPurchase = new List<string>();
        List<string> accessoriesToPurchaseIDs = new List<string>();
        List<string> accessoriesToRemove = new List<string>();
        List<string> accessoriesToRemoveIDs = new List<string>();
        List<BusAccessoryText.CustomText> customTexts = new List<BusAccessoryText.CustomText>();
        List<BusAccessoryColor.CustomColor> customColors = new List<BusAccessoryColor.CustomColor>();
        List<BusStrobeColor.CustomColor> customStrobeColors = new List<BusStrobeColor.CustomColor>();

        foreach (var cartItem in _cartItemByID.Values) {
            if (cartItem.purchaseType == CartItem.Type.Refund) {
                accessoriesToRemove.Add(cartItem.id);
                accessoriesToRemoveIDs.Add(cartItem.priceID);
            }
            else {
                accessoriesToPurchase.Add(cartItem.id);
                accessoriesToPurchaseIDs.Add(cartItem.priceID);
            }
        }

        foreach (var text in _accTextByContainerID.Values) {
            customTexts.Add(text);
        }

        foreach (var color in _accColorByContainerID.Values) {
            customColors.Add(color);
        }

        foreach (var strobeColor in _strobeColorByContainerID.Values) {
            customStrobeColors.Add(strobeColor);
        }

        // The loading overlay is closed at the start of each callback, whether success, failure or
        // maintenance.
        EventManager.TriggerEvent(new UIEvent.ShowLoading("Purchasing items", LoadingMode.Plain, true));
        EventManager.TriggerEvent(new GameplayEvent.BusAccessoriesPurchase(busID, accessoriesToPurchase, accessoriesToPurchaseIDs, accessoriesToRemove, accessoriesToRemoveIDs, result => {
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            if (result.success) {
                Debug.Log("ACCESSORIES APPLIED");
                // SaveAccessories must run before UpdateCheckedIcon, because the latter sets
                // checkmarks from the cart items and then empties the cart.
                SaveAccessories(busID, accessoriesToPurchase, accessoriesToRemove, customTexts, customColors, customStrobeColors);
                UpdateCheckedIcon();
                // The returned balance is stored and pushed to the player data display.
                GameController.Instance.player.SaveToPlayerPref(result.currentMoney, -1);
                EventManager.TriggerEvent(new UIEvent.SetPlayerDataUI(result.currentMoney, -1));
            }
            else if (!result.success) {
                Debug.Log("INSUFFICIENT MONEY");

                PopupParam param = new PopupParam() {
                    title = "popuptitle_notification",
                    message = "warning_shop_error_out_money",
                    actions = new List<PopupAction>() {
                        new PopupAction("popup_ok", null)
                    }
                };
                EventManager.TriggerEvent(new UIEvent.ShowPopup(param));
            }
        }, () => {
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            Debug.Log("GAME MAINTENANCE");
            PopupParam param = new PopupParam() {
                title = "popuptitle_notification",
                message = "maintenance_msg",
                actions = new List<PopupAction>() {
                    new PopupAction("popup_ok", null)
                }
            };
            EventManager.TriggerEvent(new UIEvent.ShowPopup(param));
        }));
    }

    private void CloseCart() {
        ResetCart();
        cartPopup.SetActive(false);
    }

    /// <summary>
    /// Destroys each row view, clears every map, then recomputes the total, which becomes 0.
    /// </summary>
    public void ResetCart() {
        foreach (var entry in _cartItemViewObjByID) {
            GameObject newPurchaseObj = entry.Value;
            GameObject.Destroy(newPurchaseObj);
        }

        _cartItemByID.Clear();
        _cartItemViewObjByID.Clear();
        _accTextByContainerID.Clear();
        _accColorByContainerID.Clear();
        _strobeColorByContainerID.Clear();

        UpdatePriceText();
    }

    /// <summary>
    /// Items of type Purchase get their checkmark on and every other type off; the values are
    /// copied into a list before ResetCart empties the dictionary.
    /// </summary>
    private void UpdateCheckedIcon() {
        List<CartItem> cartItemList = new List<CartItem>(_cartItemByID.Values);
        for (int i = 0; i < cartItemList.Count; i++) {
            if (cartItemList[i].purchaseType == CartItem.Type.Purchase) {
                EventManager.TriggerEvent(new UIEvent.CheckedIconEnabler(cartItemList[i].id, true));
            }
            else {
                EventManager.TriggerEvent(new UIEvent.CheckedIconEnabler(cartItemList[i].id, false));
            }
        }

        ResetCart();
    }

    private void ConfirmCancelModification() {
        PopupParam param = new PopupParam() {
            title = "popuptitle_confirmation",
            message = "confirmationdialogue_cancelaccessory",
            actions = new List<PopupAction>() {
                new PopupAction("popup_yes", CancelModification, false, false),
                new PopupAction("popup_cancel", null)
            }
        };

        EventManager.TriggerEvent(new UIEvent.ShowPopup(param));
    }

    /// <summary>
    /// Reverts the on-screen toggles: pending purchases are toggled off and pending refunds back
    /// on, then the cart is cleared and the accessory tab is refreshed when it is the current tab.
    /// </summary>
    private void CancelModification() {
        List<CartItem> cartItemList = new List<CartItem>(_cartItemByID.Values);

        for (int i = 0; i < cartItemList.Count; i++) {
            if (cartItemList[i].purchaseType == CartItem.Type.Purchase) {
                EventManager.TriggerEvent(new UIEvent.OnItemViewToggled(cartItemList[i].id, false));
            }
        }

        for (int i = 0; i < cartItemList.Count; i++) {
            if (cartItemList[i].purchaseType == CartItem.Type.Refund) {
                EventManager.TriggerEvent(new UIEvent.OnItemViewToggled(cartItemList[i].id, true));
            }
        }

        ResetCart();
        // The 'as' cast yields null for any other tab type, which is skipped.
        AccessorySubMenu subMenu = garageTabs.CurrentTab as AccessorySubMenu;
        if (subMenu != null) {
            subMenu.RefreshTab();
        }
    }

    public bool IsEmpty() {
        return _cartItemByID.Count == 0;
    }

    /// <summary>
    /// Three cases: a bus with an existing model has refunded ids and their cosmetics removed, then
    /// purchased ids added; a bus without a model gets a new one holding only purchased ids; with
    /// no accessory data at all a fresh BusAccessoryData is built. Cosmetics are saved in each
    /// case, then the data is assigned to the player and saved to prefs.
    /// </summary>
    private void SaveAccessories(string busID, List<string> purchasedAccessoryList, List<string> removedAccessoryList, List<BusAccessoryText.CustomText> customAccessoryTexts, List<BusAccessoryColor.CustomColor> customAccessoryColors, List<BusStrobeColor.CustomColor> customStrobeColors) {
        BusAccessoryData playerAccessory = GameController.Instance.player.busAccessory;
        if (playerAccessory != null) {
            BusAccessoryModel accessoryModel = playerAccessory.GetBusAccessoryModel(busID);
            BusAccessoryText accessoryText = playerAccessory.GetBusAccessoryText(busID);
            BusAccessoryColor accessoryColor = playerAccessory.GetBusAccessoryColor(busID);
            BusStrobeColor strobeColor = playerAccessory.GetBusStrobeColor(busID);
            if (accessoryModel != null) {
                for (int i = 0; i < removedAccessoryList.Count; i++) {
                    string removedAcc = removedAccessoryList[i];
                    accessoryModel.purchaseIDs.Remove(removedAcc);
                    RemoveAccessoryCosmetic(removedAcc, accessoryText, accessoryColor, strobeColor);
                }

                for (int i = 0; i < purchasedAccessoryList.Count; i++) {
                    string newAcc = purchasedAccessoryList[i];
                    accessoryModel.purchaseIDs.Add(newAcc);
                }
                SaveAccessoryCosmetic(busID, playerAccessory, customAccessoryTexts, customAccessoryColors, customStrobeColors);
            }
            else {
                // The purchased list object itself becomes purchaseIDs and refunds are ignored,
                // since the bus has no earlier ids to remove.
                BusAccessoryModel newBusAccModel = new BusAccessoryModel() {
                    busID = busID,
                    purchaseIDs = purchasedAccessoryList
                };
                playerAccessory.AddBusAccessoryModel(newBusAccModel);
                SaveAccessoryCosmetic(busID, playerAccessory, customAccessoryTexts, customAccessoryColors, customStrobeColors);
            }
        }
        else {
            playerAccessory = new BusAccessoryData();
            BusAccessoryModel newBAM = new BusAccessoryModel();
            newBAM.busID = busID;
            for (int i = 0; i < purchasedAccessoryList.Count; i++) {
                string newAcc = purchasedAccessoryList[i];
                newBAM.purchaseIDs.Add(newAcc);
            }
            playerAccessory.AddBusAccessoryModel(newBAM);
            SaveAccessoryCosmetic(busID, playerAccessory, customAccessoryTexts, customAccessoryColors, customStrobeColors);
        }

        GameController.Instance.player.busAccessory = playerAccessory;
        if (GameController.Instance.player != null) {
            GameController.Instance.player.SaveToPlayerPref();
        }
    }

    /// <summary>
    /// Looks up the custom text, colour and strobe entries by the refunded accessory id and removes
    /// each one found; a null container is skipped.
    /// </summary>
    private void RemoveAccessoryCosmetic(string removedAcc, BusAccessoryText busAccessoryText, BusAccessoryColor busAccessoryColor, BusStrobeColor busStrobeColor) {
        if (busAccessoryText != null) {
            BusAccessoryText.CustomText text = busAccessoryText.GetCustomText(removedAcc);
            if (text != null) {
                busAccessoryText.customTexts.Remove(text);
            }
        }

        if (busAccessoryColor != null) {
            BusAccessoryColor.CustomColor color = busAccessoryColor.GetCustomColor(removedAcc);
            if (color != null) {
                busAccessoryColor.customColors.Remove(color);
            }
        }

        if (busStrobeColor != null) {
            BusStrobeColor.CustomColor strobeColor = busStrobeColor.GetCustomColor(removedAcc);
            if (strobeColor != null) {
                busStrobeColor.customColors.Remove(strobeColor);
            }
        }
    }

    /// <summary>
    /// For each of text, colour and strobe: when the bus already has a container, the queued
    /// entries are appended without removing older ones; otherwise a new container takes the passed
    /// list itself as its contents.
    /// </summary>
    private void SaveAccessoryCosmetic(string busID, BusAccessoryData playerAccessory, List<BusAccessoryText.CustomText> customAccessoryTexts, List<BusAccessoryColor.CustomColor> customAccessoryColors, List<BusStrobeColor.CustomColor> customStrobeColors) {
        // Text
        BusAccessoryText playerAccessoryText = playerAccessory.GetBusAccessoryText(busID);
        if (playerAccessoryText != null) {
            for (int i = 0; i < customAccessoryTexts.Count; i++) {
                playerAccessoryText.customTexts.Add(customAccessoryTexts[i]);
            }
        }
        else {
            playerAccessoryText = new BusAccessoryText {
                busID = busID,
                customTexts = customAccessoryTexts
            };

            playerAccessory.AddBusAccessoryText(playerAccessoryText);
        }

        // Color
        BusAccessoryColor playerAccessoryColor = playerAccessory.GetBusAccessoryColor(busID);
        if (playerAccessoryColor != null) {
            for (int i = 0; i < customAccessoryColors.Count; i++) {
                playerAccessoryColor.customColors.Add(customAccessoryColors[i]);
            }
        }
        else {
            playerAccessoryColor = new BusAccessoryColor {
                busID = busID,
                customColors = customAccessoryColors
            };

            playerAccessory.AddBusAccessoryColor(playerAccessoryColor);
        }

        // Strobe
        BusStrobeColor playerStrobeColor = playerAccessory.GetBusStrobeColor(busID);
        if (playerStrobeColor != null) {
            for (int i = 0; i < customStrobeColors.Count; i++) {
                playerStrobeColor.customColors.Add(customStrobeColors[i]);
            }
        }
        else {
            playerStrobeColor = new BusStrobeColor {
                busID = busID,
                customColors = customStrobeColors
            };

            playerAccessory.AddBusStrobeColor(playerStrobeColor);
        }
    }
}
