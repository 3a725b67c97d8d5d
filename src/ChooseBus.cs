/*
 * Lets the player cycle through the available buses and shows each one. SetBuses filters and sorts
 * the ids, picks the starting index and refreshes the display. Up and Down wrap around the list,
 * and every change goes through ChangeBus, which starts a load, records the choice and raises
 * OnBusChanged. Loads run one at a time in a coroutine guarded by isLoading, which also blocks Up
 * and Down. SaveData sends player data to the backend only when the selection differs from the one
 * read on enable.
 */
using System.Collections;
using System.Collections.Generic;
using BusSimulator;
using BusSimulator.Core;
using BusSimulator.BackendController;
using BusSimulator.Modules;
using UnityEngine;
using UnityEngine.UI;

public class ChooseBus : MonoBehaviour
{
    public delegate void onBusChanged(string prevSelectedBusId, string selectedBusId);

    protected string[] buses;
    protected int selectedBus;
    protected int prevSelectedBus = 0;

    /// <summary>
    /// Holds the bus id read on enable. SaveData compares against it, and the save-failure popup
    /// restores the preview to it.
    /// </summary>
    protected string lastBusId = string.Empty;

    private BusLiveryModel busLiveryModel = null;
    private Bus busData;

    public Text BusIdText;

    public bool SavePlayerDataOnDisable = false;

    public GameObject[] ChooseBusButtons;

    public onBusChanged OnBusChanged;

    [Header("Object References")]
    [SerializeField] private LoadBusModel _BusGarage;
    /// <summary>
    /// Looks up the garage in the scene if no reference was assigned.
    /// </summary>
    public LoadBusModel BusGarage
    {
        get
        {
            if (_BusGarage == null)
            {
                _BusGarage = FindObjectOfType<LoadBusModel>();
            }
            return _BusGarage;
        }
    }

    PlayerTextureCache texCache;
    private void Awake()
    {
        texCache = GameController.Instance.TextureCache;
        if (_BusGarage == null)
        {
            _BusGarage = FindObjectOfType<LoadBusModel>();
        }
    }

    protected virtual void OnEnable()
    {
        lastBusId = GameController.Instance.player.selectedBusID;
        busLiveryModel = null;
        // -1 means there is no previous selection, so the first OnBusChanged after enabling passes
        // null as the previous id.
        prevSelectedBus = -1;
    }

    private void OnDisable()
    {
        prevSelectedBus = -1;
        lastBusId = null;
        busLiveryModel = null;
        // Clears a load that is still marked as running, so the overlay is hidden and later
        // requests are not ignored.
        if (isLoading)
        {
            isLoading = false;
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
        }
    }

    public void SaveData()
    {
        if (SavePlayerDataOnDisable)
        {
            // Skips the backend save when the selection is unchanged since OnEnable.
            if (lastBusId != GameController.Instance.player.selectedBusID)
            {
                EventManager.TriggerEvent(new UIEvent.ShowLoading("save selected bus"));
                // Save data
                EventManager.TriggerEvent(new BackendEvent.SavePlayerData(GameController.Instance.player, () =>
                {
                    EventManager.TriggerEvent(new UIEvent.ShowLoading(false));

                    EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
                    {
                        mode = PopupMode.Notification,
                        title = "popuptitle_choosebus",
                        message = "popup_savebus_success",
                        actions = new List<PopupAction>
                        {
                            new PopupAction("popup_yes")
                        }
                    }));
                }, () =>
                {
                    EventManager.TriggerEvent(new UIEvent.ShowLoading(false));

                    EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
                    {
                        mode = PopupMode.Notification,
                        title = "popuptitle_choosebus",
                        message = "popup_savebus_error",
                        actions = new List<PopupAction>
                        {
                            new PopupAction("popup_yes", () =>
                            {
                                // On save failure, confirming the popup shows the bus that was
                                // selected on enable again.
                                TitleScreenController.Instance.LoadBus.ShowBus(lastBusId, null);
                            })
                        }
                    }));
                }));
            }

            
        }
    }

    public void SetBuses(string[] busList, string selectedBusId, string liveryName, bool inGarage = false)
    {
        List<string> buses_ = new List<string>();
        for (int i = 0; i < busList.Length; i++)
        {
            string busId = busList[i];
            // Keeps only ids that have both a preview resource and a full bus resource.
            if (Resources.Load("PreviewBus/" + busId) != null && Resources.Load("Bus/" + busId) != null)
            {
                buses_.Add(busId);
            }
        }
        buses_.Sort();
        buses = buses_.ToArray();
        // Looked up after sorting, so selectedBus indexes the sorted array.
        selectedBus = buses_.IndexOf(selectedBusId);

        // Navigation buttons are shown only when there is more than one bus to cycle through.
        if (buses.Length > 1)
        {
            SetChooseButton(true);
        }
        else
        {
            SetChooseButton(false);
        }

        ChangeBus();
    }

    /// <summary>
    /// The index is not range-checked here; callers must pass a value from 0 to buses.Length-1.
    /// </summary>
    public void SetDisplayedIndex(int index)
    {
        prevSelectedBus = selectedBus;
        selectedBus = index;

        if (buses.Length > 1)
        {
            SetChooseButton(true);
        }
        else
        {
            SetChooseButton(false);
        }

        ChangeBus();
    }

    public void SetChooseButton(bool enable)
    {
        foreach (GameObject btn in ChooseBusButtons)
        {
            btn.SetActive(enable);
        }
    }

    /// <summary>
    /// With SavePlayerDataOnDisable set, the choice goes into player data for SaveData; otherwise
    /// only the title screen controller holds it.
    /// </summary>
    public virtual void SetSelectedBus()
    {
        if (SavePlayerDataOnDisable)
        {
            GameController.Instance.player.selectedBusID = buses[selectedBus];
        }
        else
        {
            TitleScreenController.Instance.selectedBusID = buses[selectedBus];
        }
    }

    public void Up()
    {
        if (isLoading)
        {
            return;
        }

        prevSelectedBus = selectedBus;

        // Wraps around: with 5 buses, Up from index 4 goes to 0, and Down from 0 goes to 4.
        if ((selectedBus + 1) >= buses.Length)
        {
            selectedBus = 0;
        }
        else
        {
            selectedBus++;
        }
        ChangeBus();
    }

    public void Down()
    {
        if (isLoading)
        {
            return;
        }

        prevSelectedBus = selectedBus;

        if ((selectedBus - 1) < 0)
        {
            selectedBus = buses.Length - 1;
        }
        else
        {
            selectedBus--;
        }
        ChangeBus();
    }

    protected void ChangeBus()
    {
        Debug.Log("change bus");
        // ShowBus only starts a load, so the selection is recorded and announced before the model
        // finishes showing.
        ShowBus();
        SetSelectedBus();

        if(OnBusChanged!=null)
            OnBusChanged(prevSelectedBus >= 0 ? buses[prevSelectedBus] : null, buses[selectedBus]);
    }

    bool isLoading = false;
    private void ShowBus()
    {
        // A request that arrives while a load is running is picked up when that load ends.
        if (!isLoading)
        {
            StartCoroutine(IEShowBus());
        }
    }

    IEnumerator IEShowBus()
    {
        isLoading = true;

        // A transparent overlay covers the switch; the end of the load hides it again.
        EventManager.TriggerEvent(new UIEvent.ShowLoading(string.Empty, LoadingMode.PlainTransparent));

        bool isFinishShowing = false;
        string busId = buses[selectedBus];
        TitleScreenController.Instance.LoadBus.ShowBus(busId, () =>
        {
            isFinishShowing = true;
        });
        // Waits until LoadBus reports that the model is shown before applying the livery and
        // accessories.
        yield return new WaitWhile(() => !isFinishShowing);

        busData = Database.GetBus(busId);

        if (BusIdText != null)
        {
            BusIdText.text = busData.model;
        }

        // Uses the player's saved custom livery for this bus if there is one; otherwise it uses
        // the default.
        busLiveryModel = GameController.Instance.player.settings.customLivery.GetLivery(busId);
        if (busLiveryModel != null)
        {
            _BusGarage.SetLivery(busId, busLiveryModel.liveryName, busLiveryModel.liveryFile, false);
        }
        else
        {
            _BusGarage.SetDefaultLivery(busId);
        }
        _BusGarage.SetBusAccessories(busId);

        // Gives the livery and accessories a frame to render before the overlay is removed.
        yield return new WaitForEndOfFrame();



        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));

        isLoading = false;
        // If the selection moved during the load, loads the latest one; intermediate picks are
        // never shown.
        if (busId != buses[selectedBus])
        {
            ShowBus();
        }
    }
}
