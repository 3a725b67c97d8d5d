/*
 * Garage tab that lets the player replace each horn of the selected bus with an audio file from
 * the device. Each CustomHornMenu slot holds a picked clip, its raw bytes and extension, and an
 * unsaved flag; picking loads the file through PlayerAudio and shows the apply and cancel buttons.
 * Applying asks the player to pay or watch a rewarded ad, and either success ends in
 * OnApplyHornSuccess, which writes unsaved slots under persistentDataPath/horn/<busID>/ and
 * records them in the player settings. Resetting deletes a slot's file and record, and leaving the
 * tab discards unsaved picks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using DeadMosquito.AndroidGoodies;
using DG.Tweening;
using System.Globalization;

public class HornSubMenu : GarageSubMenu
{
    public CustomHornMenu[] customHornMenu;
    public AudioSource source;
    public Button applyButton;
    public Button cancelButton;
    public Button teloletMakerButton;
    public GarageMenu garageMenu;

    private PlayerAudio _playerAudio;
    /// <summary>
    /// Slot whose pick button was pressed last, or -1 before any press. OnFileLoaded writes the
    /// loaded clip into this slot.
    /// </summary>
    private int _indexPickButtonClicked = -1;
    
    private void Awake()
    {
        _playerAudio = GameController.Instance.PlayerAudio;
        // Reloads the slots whenever the garage sets a bus.
        garageMenu.onBusSet += LoadPlayerHornDetailIntoMenu;

        AddButtonListeners();
    }

    private void AddButtonListeners()
    {
        for(int i = 0; i < customHornMenu.Length; i++)
        {
            // A for-loop variable is shared by every lambda, so without this copy each button
            // would use the final i, customHornMenu.Length.
            int idx = i;

            customHornMenu[i].hornButton.onClick.AddListener(
                () => CheckSound(idx)
            );
            customHornMenu[i].pickButton.onClick.AddListener(
                () => 
                {
                    _indexPickButtonClicked = idx;
                    ShowFilePickerOptions();
                }
            );
            customHornMenu[i].resetButton.onClick.AddListener(
                () => ConfirmResetHorn(idx)
            );
        }

        applyButton.onClick.AddListener(ConfirmApplyHorn);
        cancelButton.onClick.AddListener(CancelCustomHorn);
        teloletMakerButton.onClick.AddListener(garageMenu.OpenDownloadTeloletMaker);
    }

    private void LoadPlayerHornDetailIntoMenu(string selectedBusID)
    {
        Database database = GameController.Instance.database;

        // Loops over the database's default horns, so customHornMenu needs at least that many
        // slots. Each slot goes back to its default clip with no bytes, then shows either the
        // saved original path or the localized choose prompt.
        for(int i = 0; i < database.defaultHorns.Length; i++)
        {
            AudioClip defaultClip = _playerAudio.GetAudioClip(i);
            customHornMenu[i].clip = _playerAudio.GetAudioClip(i);
            customHornMenu[i].extension = string.Empty;
            customHornMenu[i].bytes = new byte[0];

            BusHornModel hornModel = GameController.Instance.player.settings.customHorn.GetBusHornModelAt(selectedBusID, i);
            if(hornModel != null)
            {
                customHornMenu[i].pathText.text = hornModel.originalPath;
                customHornMenu[i].pathText.alignment = TextAnchor.MiddleRight;
            }
            else
            {
                customHornMenu[i].pathText.text = GameController.Instance.GetLanguage("garage_horn_btnchoose");
                customHornMenu[i].pathText.alignment = TextAnchor.MiddleCenter;
            }
        }
    }

    public override void ShowNativeApp()
    {
        AGFilePicker.PickAudio(audioFile => {
            OnFilePicked(audioFile.OriginalPath);
        }, errorMassage => {
        });
    }

    public override void OnFilePicked(string filePath)
    {
        if(!string.IsNullOrEmpty(filePath))
        {
            _playerAudio.LoadAudioTemp(filePath, OnFileLoaded);
        }
    }

    private void OnFileLoaded(WWW www)
    {
        // A load error gives no clip, and the slot is then left as it was.
        AudioClip audioClip = string.IsNullOrEmpty(www.error) ? www.GetAudioClip() : null;
        
        if(audioClip != null)
        {
            customHornMenu[_indexPickButtonClicked].unsaved = true;
            // The previous clip is destroyed only when it is not this slot's PlayerAudio clip, so
            // the clip in use elsewhere survives.
            if (customHornMenu[_indexPickButtonClicked].clip != null && customHornMenu[_indexPickButtonClicked].clip != _playerAudio.GetAudioClip(_indexPickButtonClicked))
            {
                Destroy(customHornMenu[_indexPickButtonClicked].clip);
            }
            customHornMenu[_indexPickButtonClicked].clip = audioClip;
            // Path.GetExtension keeps the dot, e.g. ".ogg"; SaveHorn appends it to the stored file
            // name.
            customHornMenu[_indexPickButtonClicked].extension = Path.GetExtension(www.url);
            customHornMenu[_indexPickButtonClicked].bytes = www.bytes;
            customHornMenu[_indexPickButtonClicked].pathText.text = www.url.Substring(8);
            customHornMenu[_indexPickButtonClicked].pathText.alignment = TextAnchor.MiddleRight;

            ShowApplyButton(true);
            // Switching bus is blocked while a picked horn is unsaved.
            garageMenu.ChooseBusMenu.SetChooseButton(false);
        }
    }

    private void CheckSound(int index)
    {
        AudioClip clip = customHornMenu[index].clip;
        if (clip != null)
        {
            // Pressing a slot while its own clip plays stops it; otherwise its clip is set, but it
            // plays only once its data is loaded.
            if (source.clip == customHornMenu[index].clip && source.isPlaying)
            {
                source.Stop();
            }
            else
            {
                source.clip = clip;
                if (clip.loadState == AudioDataLoadState.Loaded)
                {
                    source.Play();
                }
            }
        }
    }

    private void ConfirmApplyHorn()
    {
        string priceStr = string.Empty;
        Transaction priceTransaction = Database.GetTransactionData("CustomHorn");
        
        // A negative price leaves the price text empty. Money uses the id-ID culture, which groups
        // thousands with dots, so 15000 becomes "Rp. 15.000"; gold shows as e.g. "50 Gold".
        if (priceTransaction.Value >= 0)
        {
            if (priceTransaction.Currency == CurrencyType.money)
            {
                priceStr = "Rp. " + string.Format(new CultureInfo("id-ID"), "{0:N0}", priceTransaction.Value);
            }
            else if (priceTransaction.Currency == CurrencyType.gold)
            {
                priceStr = priceTransaction.Value.ToString() + " Gold";
            }
        }
        else
        {
            priceStr = string.Empty;
        }

        PopupParam param = new PopupParam();
        param.mode = PopupMode.Notification;
        // The title, message and action texts are localized here already, so the popup is told not
        // to translate them.
        param.translateLanguage = false;
        param.showCloseButton = true;
        param.title = GameController.Instance.GetLanguage("popup_horn_fee");
        param.message = GameController.Instance.GetLanguage("popup_paymentalt");
        string priceMoney = GameController.Instance.GetLanguage("popup_paymentalt_money") + "\n<size=18><color=#FF0000FF>" + priceStr + "</color></size>";
        string playAd = "\t\t" + GameController.Instance.GetLanguage("popup_paymentalt_ad");
        
        PopupAction.ButtonImage btnImgPlay = new PopupAction.ButtonImage();
        btnImgPlay.spriteName = "icon_play";
        btnImgPlay.position = new Vector2(-23.5f, 0);
        btnImgPlay.size = new Vector2(30, 30);

        // The first action pays through ApplyCustomHorn and the second plays a rewarded ad through
        // WatchRewardedAd; both reach OnApplyHornSuccess when they succeed.
        param.actions = new List<PopupAction>()
        {
            new PopupAction(priceMoney, ApplyCustomHorn, false, true, default, null, true),
            new PopupAction(playAd, WatchRewardedAd, false, true, new Color32(0, 188, 32, 255), btnImgPlay, true)
        };

        EventManager.TriggerEvent(new UIEvent.ShowPopup(param));
    }

    private void ConfirmResetHorn(int index)
    {
        // Only the yes action resets the slot; the cancel action carries no callback.
        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
        {
            mode = PopupMode.Notification,
            title = "confirmationdialogue_areyousure",
            message = "confirmationdialogue_horn_reset",
            actions = new List<PopupAction>()
            {
                new PopupAction("popup_yes", () => ResetHorn(index)),
                new PopupAction("popup_cancel")
            }
        }));
    }

    private void CancelCustomHorn()
    {
        // Flags are cleared first; the reload below then puts back the saved paths and default
        // clips.
        CancelAllUnsavedChanges();
        StopAudio();
        LoadPlayerHornDetailIntoMenu(GameController.Instance.player.selectedBusID);
        ShowApplyButton(false);

        // The choose-bus button comes back only when the player owns more than one bus.
        if (GameController.Instance.player.inventory.Count > 1)
            garageMenu.ChooseBusMenu.SetChooseButton(true);
    }

    private void ResetHorn(int index)
    {
        StopAudio();

        string selectedBusID = GameController.Instance.player.selectedBusID;

        // For a bus ID of "b1" this is persistentDataPath + "/horn/b1/", the same folder SaveHorn
        // writes to.
        string folderPath = Application.persistentDataPath + "/horn/" + selectedBusID + "/";
        BusHornData busHornData = GameController.Instance.player.settings.customHorn;
        if(busHornData != null)
        {
            BusHornModel model = busHornData.GetBusHornModelAt(selectedBusID, index);
            if(model != null)
            {
                File.Delete(folderPath + model.fileName);
            }
        }

        busHornData.RemoveBusHornModel(selectedBusID, index);
        _playerAudio.RemoveAudioClip(index);
        GameController.Instance.player.settings.Save();

        // With the record and clip removed and settings saved, the bus reloads its horns and the
        // slot goes back to its default clip.
        TitleScreenController.Instance.LoadBus.LoadPlayerHorn();
        customHornMenu[index].Reset(_playerAudio.GetAudioClip(index));
        // The apply buttons stay while other slots still hold unsaved picks.
        if (!AnyUnsavedChanges())
        {
            ShowApplyButton(false);
            if (GameController.Instance.player.inventory.Count > 1)
                garageMenu.ChooseBusMenu.SetChooseButton(true);
        }
    }

    private void OnApplyHornSuccess()
    {
        // Only slots flagged unsaved are written; the others keep their stored files.
        for (int i = 0; i < customHornMenu.Length; i++)
        {
            if (customHornMenu[i].unsaved)
            {
                SaveHorn(customHornMenu[i], i);
            }
        }
        ShowApplyButton(false);
        if (GameController.Instance.player.inventory.Count > 1)
            garageMenu.ChooseBusMenu.SetChooseButton(true);
    }

    private void ApplyCustomHorn()
    {
        EventManager.TriggerEvent(new UIEvent.ShowLoading("process custom horn"));

        // The first callback gets the transaction result, and being out of money sends the player
        // to the side-job menu. The loading screen is hidden whatever the result.
        EventManager.TriggerEvent(
            new GameplayEvent.CustomHorn(
                result =>
                {
                    if(result == TransactionResult.Success)
                    {
                        OnApplyHornSuccess();
                    }
                    else if(result == TransactionResult.OutOfMoney)
                    {
                        Holder.Goto("SideJobMenu");
                    }
                    else if (result == TransactionResult.Error)
                    {
                    }
                    EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                },
                () =>
                {
                    // The second callback shows the picker options again and also hides the
                    // loading screen.
                    ShowFilePickerOptions();
                    EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                }
            )
        );    
    }

    private void ShowApplyButton(bool show)
    {
        applyButton.gameObject.SetActive(show);
        cancelButton.gameObject.SetActive(show);
    }

    private void SaveHorn(CustomHornMenu hornData, int index)
    {
        string selectedBusID = GameController.Instance.player.selectedBusID;
        string folderPath = Application.persistentDataPath + "/horn/" + selectedBusID + "/";
        // Index 2 with extension ".ogg" gives "Horn-002.ogg"; index 12 gives "Horn-0012" plus the
        // extension.
        string fileName = "Horn-00" + index.ToString();

        if (!Directory.Exists(folderPath))
        {
            Debug.Log("Target directory " + folderPath + " is created");
            Directory.CreateDirectory(folderPath);
        }

        // Bytes are written only when the slot has a clip.
        if(hornData.clip != null)
        {
            File.WriteAllBytes(folderPath + fileName + hornData.extension, hornData.bytes);
            // hornData is a copy of the struct, so the flag has to be cleared on the array element
            // itself.
            customHornMenu[index].unsaved = false;
        }

        BusHornData busHornData = GameController.Instance.player.settings.customHorn;
        if(busHornData != null)
        {
            BusHornModel busHornModel = busHornData.GetBusHornModelAt(selectedBusID, index);
            if (busHornModel != null)
            {
                // A new extension means a new file name, e.g. "Horn-001.wav" replaced by
                // "Horn-001.ogg", so the old file is deleted rather than left behind.
                if (busHornModel.fileName != fileName + hornData.extension)
                    File.Delete(folderPath + busHornModel.fileName);
                busHornModel.fileName = fileName + hornData.extension;
                busHornModel.originalPath = hornData.pathText.text;
            }
            else
            {
                BusHornModel model = new BusHornModel()
                {
                    busID = selectedBusID,
                    hornIndex = index,
                    fileName = fileName + hornData.extension,
                    originalPath = hornData.pathText.text
                };

                busHornData.AddBusHornModel(selectedBusID, model);
            }
        }
        else
        {
            // Without existing horn data a new container is made and assigned to the settings
            // below.
            busHornData = new BusHornData();

            BusHornModel model = new BusHornModel()
            {
                busID = selectedBusID,
                hornIndex = index,
                fileName = fileName + hornData.extension,
                originalPath = hornData.pathText.text
            };

            busHornData.AddBusHornModel(selectedBusID, model);
        }

        GameController.Instance.player.settings.customHorn = busHornData;
        if (GameController.Instance.player != null)
        {
            GameController.Instance.player.settings.Save();
        }

        // The saved clip becomes the slot's live horn in PlayerAudio.
        _playerAudio.SetAudio(index, hornData.clip);
    }

    public override void ShowTab()
    {
        base.gameObject.SetActive(true);
        tabIndicator.SetActive(true);
        // Slots are refilled from the saved settings each time the tab opens.
        LoadPlayerHornDetailIntoMenu(GameController.Instance.player.selectedBusID);
    }

    public override void HideTab()
    {
        base.gameObject.SetActive(false);
        tabIndicator.SetActive(false);
        // Leaving the tab discards unsaved picks.
        if (AnyUnsavedChanges())
            CancelCustomHorn();

        StopAudio();
    }

    public override void HideTab(int targetTab)
    {
        if (AnyUnsavedChanges())
        {
            // With unsaved picks the switch is deferred: the handler gets a callback that hides
            // this tab and then opens targetTab.
            tabHandler.SetUnsavedChangesPopupParam(() =>
            {
                HideTab();
                tabHandler.OnTabClicked(targetTab);
            }, null);
        }
        else
        {
            HideTab();
            tabHandler.ResetUnsavedChangesPopupParam();
        }
    }

    private void StopAudio()
    {
        if (source != null && source.isPlaying)
        {
            source.Stop();
        }
    }

    /// <summary>
    /// Only clears the flags; clips and texts are restored by LoadPlayerHornDetailIntoMenu.
    /// </summary>
    private void CancelAllUnsavedChanges()
    {
        for (int i = 0; i < customHornMenu.Length; i++)
        {
            customHornMenu[i].unsaved = false;
        }
    }

    private bool AnyUnsavedChanges()
    {
        for(int i = 0; i < customHornMenu.Length; i++)
        {
            if (customHornMenu[i].unsaved)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Detaches every ad handler; it is also bound to the ad error event, the loading screen's
    /// cancel and the retry dialog's close.
    /// </summary>
    void RemoveTapdaqDelegates()
    {
        TapdaqController.AdAvailable -= LoadAdSuccess;
        TapdaqController.AdNotAvailable -= LoadAdFailed;
        TapdaqController.AdDidDisplay -= CloseAdLoader;
        TapdaqController.OnRewarded -= OnVideoRewarded;
        TapdaqController.OnError -= RemoveTapdaqDelegates;
    }

    public void WatchRewardedAd()
    {
        // Each handler is removed before it is added, so pressing Retry or watching again never
        // subscribes it twice.
        TapdaqController.AdAvailable -= LoadAdSuccess;
        TapdaqController.AdAvailable += LoadAdSuccess;
        TapdaqController.AdNotAvailable -= LoadAdFailed;
        TapdaqController.AdNotAvailable += LoadAdFailed;
        TapdaqController.AdDidDisplay -= CloseAdLoader;
        TapdaqController.AdDidDisplay += CloseAdLoader;
        TapdaqController.OnRewarded -= OnVideoRewarded;
        TapdaqController.OnRewarded += OnVideoRewarded;
        TapdaqController.OnError -= RemoveTapdaqDelegates;
        TapdaqController.OnError += RemoveTapdaqDelegates;

        // A ready video shows at once; otherwise a cancellable loading screen covers the load, and
        // LoadAdSuccess shows the ad when it arrives.
        if (TapdaqController.IsRewardedVideoReady(string.Empty))
        {
            TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeRewardedVideo, string.Empty);
        }
        else
        {
            EventManager.TriggerEvent(new UIEvent.ShowLoading("Loading ad", LoadingMode.Ad, true, RemoveTapdaqDelegates));
            TapdaqController.LoadAd(Tapdaq.TDAdType.TDAdTypeRewardedVideo);
        }
    }

    void LoadAdSuccess(Tapdaq.TDAdEvent e)
    {
        TapdaqController.AdAvailable -= LoadAdSuccess;
        // The ad is shown only while this tab is still active.
        if (gameObject.activeSelf)
        {
            TapdaqController.ShowAd(e.GetTypeOfEvent(), string.Empty);
        }
    }

    void LoadAdFailed(Tapdaq.TDAdEvent e)
    {
        if (e.IsRewardedVideoEvent())
        {
            // With the fallback enabled, a failed rewarded video is replaced by an interstitial,
            // shown at once if ready or else loaded so LoadAdSuccess can show it; if the
            // interstitial fails too, the branch below shows the retry dialog.
            if (GameController.Instance.database.adSetting.enableRvToInterFallback)
            {
                if (TapdaqController.IsInterstitialReady(string.Empty))
                {
                    TapdaqController.AdNotAvailable -= LoadAdFailed;

                    TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeInterstitial, string.Empty);
                }
                else
                {
                    TapdaqController.LoadAd(Tapdaq.TDAdType.TDAdTypeInterstitial);
                }
            }
            else
            {
                RemoveTapdaqDelegates();
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                PopRetryDialog();
            }
        }
        else if (e.IsInterstitialEvent())
        {
            RemoveTapdaqDelegates();
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            PopRetryDialog();
        }
    }

    void PopRetryDialog()
    {
        EventManager.TriggerEvent(new UIEvent.ShowPopup(
            new PopupParam
            {
                mode = PopupMode.Error,
                title = "Error",
                message = "Can't load ad",
                actions = new List<PopupAction>()
                {
                    new PopupAction("Retry", WatchRewardedAd),
                    new PopupAction("Close", RemoveTapdaqDelegates)
                }
            }
        ));
    }

    void CloseAdLoader(Tapdaq.TDAdEvent e)
    {
        // Once the ad is on screen the loading cover is no longer needed.
        TapdaqController.AdDidDisplay -= CloseAdLoader;
        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
    }

    void OnVideoRewarded()
    {
        TapdaqController.OnRewarded -= OnVideoRewarded;

        // A reward applies the horns just as a successful payment does, with no transaction.
        RemoveTapdaqDelegates();
        OnApplyHornSuccess();
    }
}

/// <summary>
/// One horn slot as set up in the inspector plus its pending pick; as a struct it is held by value
/// in the array.
/// </summary>
[System.Serializable]
public struct CustomHornMenu
{
    public Button hornButton;
    public Button pickButton;
    public Button resetButton;
    public Text pathText;
    public AudioClip clip;
    public string extension;
    public bool unsaved;
    [HideInInspector]
    public byte[] bytes;

    /// <summary>
    /// Puts the slot back to the given default clip with no pick pending.
    /// </summary>
    public void Reset(AudioClip defaultClip)
    {
        pathText.alignment = TextAnchor.MiddleCenter;
        pathText.text = GameController.Instance.GetLanguage("garage_horn_btnchoose");
        unsaved = false;
        clip = defaultClip;
        extension = string.Empty;
        bytes = new byte[0];
    }
}
