/*
 * Shop bus picker. SetBuses keeps only the buses that have both a PreviewBus and a Bus resource,
 * sorts them by BusId, and shows the previous or the first entry. Up and Down step through the
 * list with wrap-around. Each step goes through ChangeBus, which loads the model into the garage
 * behind a loading overlay, shows the price in the RP currency, and raises OnBusChanged.
 * _SelectedBusIndex is the shared cursor into _ShopBusList that every one of these reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Shop;


public class ShopChooseBus : MonoBehaviour {

    #region Constant

    /// <summary>
    /// Handlers receive the bus model that is now shown, after its price label has been updated.
    /// </summary>
    public delegate void onBusChanged(ShopBusModel currentBusModel);
    public const string VIRTUAL_CURRENCY = "RP";

    #endregion




	#region Attributes

    [Header("Object References")]
    [SerializeField] private LoadBusModel _BusGarage;

    [Header("UI References")]
    [SerializeField] private Text _BusIdText;
    [SerializeField] private Text _BusPrice;
    [SerializeField] private GameObject[] _ChooseBusButtons;

    [Header("Settings")]
    [SerializeField] private bool SavePlayerDataOnDisable;
    public onBusChanged OnBusChanged;

    private List<ShopBusModel> _ShopBusList = new List<ShopBusModel>();
    private int _SelectedBusIndex;
    private String _LastBusId = String.Empty;

    #endregion




    public LoadBusModel BusGarage {
        get {
            return _BusGarage;
        }
    }

    #region Class Function

    private void Awake() {
        // With no reference set in the Inspector, the first LoadBusModel found in the scene is
        // used.
        if(_BusGarage == null) {
            _BusGarage = FindObjectOfType<LoadBusModel>();
        }
    }

    protected virtual void OnEnable() {
        _LastBusId = _BusGarage.CurrentActiveBusId;
    }

    public void SetBuses(List<ShopBusModel> busList) {
        List<ShopBusModel> tempBusList = new List<ShopBusModel>();

        for(int i = 0; i < busList.Count; i++) {
            ShopBusModel shopBusModel = busList[i];

            // A bus missing either resource is dropped from the shop list.
            if(Resources.Load("PreviewBus/" +  shopBusModel.BusId) == null ||
                Resources.Load("Bus/" + shopBusModel.BusId) == null) {
                continue;
            } 

            tempBusList.Add(shopBusModel);
        }

        _ShopBusList = tempBusList;
        // Sorting uses string CompareTo on BusId, which is culture-sensitive, not ordinal.
        _ShopBusList.Sort(new ShopBusModelComparer());

        // The arrow buttons appear only when there are at least two buses to switch between.
        if(_ShopBusList.Count > 1) {
            SetChooseButton(true);
        } else {
            SetChooseButton(false);
        }
        // Reuses the previous index when it still falls inside the filtered list, else starts at
        // the first bus. An empty list has no valid index, so no bus is shown and the store's
        // loading overlay is hidden here.
        if(_SelectedBusIndex < 0 || _SelectedBusIndex >= _ShopBusList.Count) {
            _SelectedBusIndex = 0;
        }
        if(_ShopBusList.Count > 0) {
            ChangeBus(_SelectedBusIndex);
        } else {
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
        }
    }

    public void SetChooseButton(bool enable) {
        foreach(GameObject buttons in _ChooseBusButtons) {
            buttons.SetActive(enable);
        }
    }

    #endregion










    #region Member Function

    public virtual void SetSelectedBus() {
    }

    #endregion










    #region Event Handler

    public void Up() {
        // Wraps to the first bus; with 3 buses, index 2 goes to 0.
        if(_SelectedBusIndex + 1 >= _ShopBusList.Count) {
            _SelectedBusIndex = 0;
        } else {
            _SelectedBusIndex++;
        }

        ChangeBus(_SelectedBusIndex);
    }

    public void Down() {
        // Wraps to the last bus; with 3 buses, index 0 goes to 2.
        if(_SelectedBusIndex - 1 < 0) {
            _SelectedBusIndex = _ShopBusList.Count - 1;
        } else {
            _SelectedBusIndex--;
        }

        ChangeBus(_SelectedBusIndex);
    }

    #endregion










    #region Utilities

    protected void ChangeBus(int busIndex) {
        // The bus is shown before the price is read, and listeners hear about the change last.
        ShowBus(busIndex);
        UpdatePriceUI();
        ShopBusModel currentBus = _ShopBusList[busIndex];
        if (OnBusChanged != null)
            OnBusChanged(currentBus);
    }

    public uint GetCurrentBusPrice() {
        ShopBusModel currentModel = GetCurrentBusModel();
        uint price = 0;

        // A missing RP entry logs an error, and the price stays 0.
        if (!currentModel.VirtualCurrencyPrices.TryGetValue(VIRTUAL_CURRENCY, out price))
            Debug.LogError("Price not found");

        return price;
    }

    private void ShowBus(int busIndex) {
        BusSimulator.Core.Bus bus = Database.GetBus(_ShopBusList[busIndex].BusId);

        // A bus with an empty model name hides the label.
        bool showBusModel = String.IsNullOrEmpty(bus.model) == false;

        if(_BusIdText != null) {
            _BusIdText.gameObject.SetActive(showBusModel);
            _BusIdText.text = bus.model;
        }

		// The overlay opens before the garage loads the bus and is closed by its completion
		// callback.
		EventManager.TriggerEvent(new UIEvent.ShowLoading("", LoadingMode.PlainTransparent, true));
        _BusGarage.ShowBus(_ShopBusList[busIndex].BusId,() => {
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
        }, true);
    }

    private void UpdatePriceUI() {
        uint price = GetCurrentBusPrice();
        // "#,##0" groups thousands, so 150000 shows as "Rp. 150,000" under a culture that uses
        // commas.
        _BusPrice.text = "Rp. " + price.ToString("#,##0");
    }

    public ShopBusModel GetCurrentBusModel() {
        if(_SelectedBusIndex < 0 || _SelectedBusIndex >= _ShopBusList.Count) {
            Debug.LogError("Out of index");
            return null;
        }

        ShopBusModel currentModel = _ShopBusList[_SelectedBusIndex];

        return currentModel;
    }

    #endregion




    #region Nested Classes

    private class ShopBusModelComparer : IComparer<ShopBusModel> {
        /// <summary>
        /// Compares buses by BusId only, so two buses with the same id sort as equal.
        /// </summary>
        public int Compare(ShopBusModel x, ShopBusModel y) {
            return x.BusId.CompareTo(y.BusId);
        }
    }

    #endregion
}
