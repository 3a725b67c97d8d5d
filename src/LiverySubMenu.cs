/*
 * Lets the player preview, pay for and save a custom bus texture picked from the device gallery,
 * or reset it. A picked image is loaded, resized to a square and applied to the garage bus as an
 * unsaved preview, which shows the apply and cancel buttons. Applying offers payment in money or
 * gold, or a rewarded ad. Either success path writes the texture under the persistent data folder,
 * records it in the player's settings and caches it. Cancel, reset or leaving the tab with unsaved
 * changes restores the bus, and _unsavedChanges ties these paths together.
 */
using DeadMosquito.AndroidGoodies;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using VacuumShaders.TextureExtensions;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;

public class LiverySubMenu : GarageSubMenu {
	#region Constants
	private const string SuffixPNG = ".png";
	private const string SuffixJPG = ".jpg";
	private const int NormalResSize = 1024;
	private const int HighResSize = 2048;
	#endregion
	#region Variables
	public Button pickButton;
	public Button resetButton;
	public Button applyButton;
	public Button cancelButton;
	public Toggle resolutionToggle;
	public Text choosenLiveryPath;
	public Button templateButton;
	public Button tutorialButton;
	public GarageMenu garageMenu;

	public bool useHighResolution;
	
	/// <summary>
	/// _selectedLivery, _selectedLiveryPath and _fileExtension describe the last picked image and
	/// are set together in FittingCustomLivery. The path is stored in settings and used as the
	/// cache key, and the extension chooses PNG or JPG on save.
	/// </summary>
	private Texture2D _selectedLivery;
	private string _selectedLiveryPath;
	private string _fileExtension;
	
	private TextureHelper texHelper = new TextureHelper();
	/// <summary>
	/// True from a successful pick until apply, reset or cancel; tab switching and the ad reward
	/// both check it.
	/// </summary>
	private bool _unsavedChanges = false;
	private PlayerTextureCache texCache;
	private LoadBusModel loadBus;
	#endregion

	#region Routines
	private void Awake() {
		garageMenu.onBusSet += InitLiveryTab;
		texCache = GameController.Instance.TextureCache;
		loadBus = TitleScreenController.Instance.LoadBus;
		AddButtonListeners();
	}

	/// <summary>
	/// The Tapdaq events are static, so the handlers are removed here to keep them from calling
	/// into a destroyed menu.
	/// </summary>
	private void OnDestroy() {
		RemoveTapdaqDelegates();
	}

	void InitLiveryTab(string selectedBusID) {
		ShowLiveryPath(selectedBusID);
		ShowApplyButton(false);
	}

	#endregion
	
	private void AddButtonListeners() {
		pickButton.onClick.AddListener(ShowFilePickerOptions);
		resetButton.onClick.AddListener(ConfirmResetLivery);
		applyButton.onClick.AddListener(ConfirmApplyLivery);
		cancelButton.onClick.AddListener(CancelCustomLivery);
		resolutionToggle.onValueChanged.AddListener((val) => { useHighResolution = val; });
		templateButton.onClick.AddListener(garageMenu.OpenDownloadLivery);
		tutorialButton.onClick.AddListener(garageMenu.OpenEditLiveryTutorial);
	}

	#region NativeApp
	public override void ShowNativeApp() {
		ImageResultSize highRes = ImageResultSize.Original;
		
		// Asks for the image at its original size. The error callback is empty, so a failed pick
		// leaves everything unchanged. Resources.UnloadUnusedAssets runs after each pick to free
		// textures that are no longer referenced.
		AGGallery.PickImageFromGallery((ImagePickResult selectedImage) => {
			OnFilePicked(selectedImage.OriginalPath);
			Resources.UnloadUnusedAssets();
		}, (string errorMessage) => {

		}, highRes);
	}

	public override void OnFilePicked(string filePath) {
		FittingCustomLivery(filePath);
	}

	#region Control flow
	void ConfirmApplyLivery() {
		string moneyText = string.Empty;
		Transaction txData = Database.GetTransactionData("CustomLivery");

		// A negative fee, or a currency other than money or gold, leaves the price text empty.
		// Example: 25000 in money formats as "Rp. 25.000" using the Indonesian culture's dot
		// grouping, and 50 in gold as "50 Gold".
		if(txData.Value >= 0) {
			if(txData.Currency == CurrencyType.money) {
				moneyText = "Rp. " + string.Format(new CultureInfo("id-ID"), "{0:N0}", txData.Value);
			} else if(txData.Currency == CurrencyType.gold) {
				moneyText = txData.Value.ToString() + " Gold";
			}
		} else {
			moneyText = string.Empty;
		}

		PopupParam param = new PopupParam();
		param.mode = PopupMode.Notification;
		// The strings are already translated through GetLanguage, so the popup is told not to
		// translate them again. The second action draws a play icon to the left of its
		// tab-indented caption.
		param.translateLanguage = false;
		param.showCloseButton = true;
		param.title = GameController.Instance.GetLanguage("popup_livery_fee");
		param.message = GameController.Instance.GetLanguage("popup_paymentalt");
		string moneyCaption = GameController.Instance.GetLanguage("popup_paymentalt_money") + "\n<size=18><color=#FF0000FF>" + moneyText + "</color></size>";
		string adCaption = "\t\t" + GameController.Instance.GetLanguage("popup_paymentalt_ad");
		PopupAction.ButtonImage img = new PopupAction.ButtonImage();
		img.spriteName = "icon_play";
		img.position = new Vector2(-23.5f, 0);
		img.size = new Vector2(30, 30);
		param.actions = new List<PopupAction> {
			new PopupAction(moneyCaption, ApplyCustomLivery, false, true),
			new PopupAction(adCaption, WatchRewardedAd, false, true, new Color32(0, 188, 32, 255), img)
		};

		EventManager.TriggerEvent(new UIEvent.ShowPopup(param));
	}

	void ConfirmResetLivery() {
		EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam {
			mode = PopupMode.Notification,
			title = "confirmationdialogue_areyousure",
			message = "confirmationdialogue_livery_reset",
			actions = new List<PopupAction> {
			new PopupAction("popup_yes", ResetLivery),
			new PopupAction("popup_cancel", null),
		}
		}));
	}
	#endregion

	#region Preview
	void ShowLiveryPath(string selectedBusId) {
		// Does nothing for a bus other than the player's selected one, and leaves the label as it
		// was. Otherwise it shows the stored source path of that bus's livery, or an empty label
		// when there is none.
		if(selectedBusId == GameController.Instance.player.selectedBusID) {
			string selectedBus = GameController.Instance.player.selectedBusID;
			BusLiveryData data = GameController.Instance.player.settings.customLivery;
			if(data != null) {
				BusLiveryModel select = data.GetLivery(selectedBus);
				if(select != null) {
					choosenLiveryPath.text = select.liveryFile;
				} else {
					choosenLiveryPath.text = string.Empty;
				}
			} else {
				choosenLiveryPath.text = string.Empty;
			}
		}
	}
	#endregion

	#region Object fitting
	void FittingCustomLivery(string filePath) {
		// A null texture from the loader ends here with no state change. Otherwise the texture is
		// resized in place, applied to the garage bus as a preview and kept for saving. The
		// choose-bus button stays off until apply, reset or cancel turns it back on.
		Texture2D tekstur = texHelper.LoadTextureFromDisk(filePath); 
		
		if(tekstur != null) {
			_unsavedChanges = true;
			if(useHighResolution) {
				tekstur.ResizePro(HighResSize, HighResSize, true);
			} else {
				tekstur.ResizePro(NormalResSize, NormalResSize, true);
			}

			loadBus.ApplyTextureToCurentBus(tekstur);

			_selectedLivery = tekstur;
			_selectedLiveryPath = filePath;
			_fileExtension = Path.GetExtension(filePath);
			choosenLiveryPath.text = _selectedLiveryPath;
			ShowApplyButton(true);
			garageMenu.ChooseBusMenu.SetChooseButton(false);
		}
	}
	#endregion
	

	#region Apply button clicked
	/// <summary>
	/// Saving comes before SetDefaultTexture, and both use _selectedLivery, so it must still hold
	/// the picked texture. The choose-bus button returns only when the player owns more than one
	/// bus.
	/// </summary>
	void OnApplyLiverySuccess() {
		_unsavedChanges = false;
		
		BusTexture busTexture = TitleScreenController.Instance.LoadBus.busInGarage.GetComponentInChildren<BusTexture>();
		SaveSelectedLivery(_selectedLivery);
		busTexture.SetDefaultTexture(_selectedLivery);
		ShowApplyButton(false);
		if(GameController.Instance.player.inventory.Count > 1) {
			garageMenu.ChooseBusMenu.SetChooseButton(true);
		}
		PlayerPrefs.SetInt("liveryChanged", 1);
	}
	public void ApplyCustomLivery() {
        EventManager.TriggerEvent(new UIEvent.ShowLoading("process custom livery", LoadingMode.Plain));

		// The result delegate works as follows: Success saves and applies, OutOfMoney moves to the
		// SideJobMenu, and Error or anything else does nothing; loading is hidden in every case.
		// The second delegate hides loading and reopens the picker options.
		EventManager.TriggerEvent(new GameplayEvent.CustomLivery(delegate(TransactionResult result) {
			switch (result) {
				case TransactionResult.Success: {
					OnApplyLiverySuccess();
					break;
				}
				case TransactionResult.OutOfMoney: {
					Holder.Goto("SideJobMenu");
					break;
				}
				case TransactionResult.Error:
					break;
				default:
					break;
			}
			
			EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
		}, delegate {
			EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
			ShowFilePickerOptions();
		}));
	}
	#endregion

	#region Reset button clicked
	/// <summary>
	/// Removes the selected bus's livery record, destroys the picked texture, clears the whole
	/// texture cache and saves settings. Then it clears the bus livery, the label and the buttons.
	/// </summary>
	public void ResetLivery() {
		_unsavedChanges = false;
		BusLiveryData data = GameController.Instance.player.settings.customLivery;
		if(data != null) {
			data.RemoveLivery(GameController.Instance.player.selectedBusID);
		}

		DestroyObject(_selectedLivery);
		texCache.ClearCache();
		GameController.Instance.player.settings.Save();
		TitleScreenController.Instance.LoadBus.SetActiveLivery(null);
		choosenLiveryPath.text = string.Empty;
		ShowApplyButton(false);
		if(GameController.Instance.player.inventory.Count > 1) {
			garageMenu.ChooseBusMenu.SetChooseButton(true);
		}
		PlayerPrefs.SetInt("liveryChanged", 1);
	}
	#endregion

	#region Save to disk
	private void SaveSelectedLivery(Texture2D texture) {
		// Writes to persistentDataPath/livery/ plus the bus id and suffix, creating the folder
		// first. Example: "photo.PNG" matches ignoring case and saves as PNG to "<busID>.png",
		// while "photo.jpeg" or "photo.bmp" are encoded as JPG to "<busID>.jpg".
		string liveryPath = Application.persistentDataPath + "/livery/";
		string selectedBusID = GameController.Instance.player.selectedBusID;
		string suffix = string.Empty;

		if(!Directory.Exists(liveryPath)) {
			Debug.Log("Target directory " + liveryPath + " is created");
			Directory.CreateDirectory(liveryPath);
		}

		if(string.Equals(_fileExtension, SuffixPNG, System.StringComparison.OrdinalIgnoreCase)) {
			suffix = SuffixPNG;
			File.WriteAllBytes(liveryPath + selectedBusID + suffix, texture.EncodeToPNG());
		} else {
			suffix = SuffixJPG;
			File.WriteAllBytes(liveryPath + selectedBusID + suffix, texture.EncodeToJPG());
		}

		// The bus's record is updated in place or added, and a new BusLiveryData is created when
		// settings have none. liveryName is the saved file name and liveryFile is the originally
		// picked path, which also keys the cache below.
		BusLiveryData data = GameController.Instance.player.settings.customLivery;
		if(data != null) {
			BusLiveryModel liveryData = data.GetLivery(selectedBusID);
			if(liveryData != null) {
				liveryData.liveryName = selectedBusID + suffix;
				liveryData.liveryFile = _selectedLiveryPath;
			} else {
				BusLiveryModel newData = new BusLiveryModel {
					busID = selectedBusID,
					liveryName = selectedBusID + suffix,
					liveryFile = _selectedLiveryPath
				};

				data.AddLivery(newData);
			}
		} else {
			data = new BusLiveryData();

			BusLiveryModel liveryData = new BusLiveryModel {
				busID = selectedBusID,
				liveryName = selectedBusID + suffix,
				liveryFile = _selectedLiveryPath
			};

			data.AddLivery(liveryData);
		}
		GameController.Instance.player.settings.customLivery = data;

		//ini buat save ke player di context
		if(GameController.Instance.player != null) {
			GameController.Instance.player.settings.Save();
		}

		texCache.SetCache(_selectedLiveryPath, _selectedLivery);
	}
	#endregion

	#region Cancel
	/// <summary>
	/// Restores the bus's texture and destroys the preview texture. It then reloads the label from
	/// the saved record, so a previously applied livery path reappears.
	/// </summary>
	public void CancelCustomLivery() {
		_unsavedChanges = false;
		loadBus.ResetTextureOnCurrentBus();
		Destroy(_selectedLivery);
		ShowLiveryPath(GameController.Instance.player.selectedBusID);
		ShowApplyButton(false);
		if(GameController.Instance.player.inventory.Count > 1) {
			garageMenu.ChooseBusMenu.SetChooseButton(true);
		}
	}
	#endregion

	void ShowApplyButton(bool show) {
		applyButton.gameObject.SetActive(show);
		cancelButton.gameObject.SetActive(show);
	}

	#endregion
	#region TabControlMethods
	public override void ShowTab() {
		gameObject.SetActive(true);
		tabIndicator.SetActive(true);
		InitLiveryTab(GameController.Instance.player.selectedBusID);
	}
	public override void HideTab() {
		gameObject.SetActive(false);
		tabIndicator.SetActive(false);
		if (_unsavedChanges) CancelCustomLivery();
	}
	public override void HideTab(int targetTab) {
		// With unsaved changes the tab is not left yet: the handler gets a popup action that hides
		// this tab and opens targetTab when confirmed. Without them the tab hides at once and any
		// pending popup parameter is reset.
		if (_unsavedChanges) {
			tabHandler.SetUnsavedChangesPopupParam(delegate {
				HideTab();
				tabHandler.OnTabClicked(targetTab);
			}, null);
		} else {
			HideTab();
			tabHandler.ResetUnsavedChangesPopupParam();
		}
	}
	#endregion

	#region Tapdaq Stuff
	void RemoveTapdaqDelegates() {
		TapdaqController.AdAvailable -= LoadAdSuccess;
		TapdaqController.AdNotAvailable -= LoadAdFailed;
		TapdaqController.AdDidDisplay -= CloseAdLoader;
		TapdaqController.OnRewarded -= OnVideoRewarded;
		TapdaqController.OnError -= RemoveTapdaqDelegates;
	}

	public void WatchRewardedAd() {
		// Each handler is removed before it is added, so repeated taps such as Retry never
		// subscribe it twice. A ready video shows at once; otherwise a cancellable loading screen,
		// whose cancel removes the handlers, waits while one loads.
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

		if (TapdaqController.IsRewardedVideoReady()) {
			TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeRewardedVideo);
		} else {
			EventManager.TriggerEvent(new UIEvent.ShowLoading("Loading ad", LoadingMode.Ad, true, RemoveTapdaqDelegates));
			TapdaqController.LoadAd(Tapdaq.TDAdType.TDAdTypeRewardedVideo);
		}
	}

	void LoadAdSuccess(Tapdaq.TDAdEvent e) {
		TapdaqController.AdAvailable -= LoadAdSuccess;

		// The ad is shown only while this menu's object is active, so a load that finishes after
		// the tab was left is not displayed.
		if (gameObject.activeSelf) {
			TapdaqController.ShowAd(e.GetTypeOfEvent());
		}
	}
	
	void LoadAdFailed(Tapdaq.TDAdEvent e) {
		// A failed rewarded video falls back to an interstitial when the ad setting allows it,
		// showing one if ready or else loading one. If that load fails it comes back through the
		// interstitial branch. Otherwise handlers are removed, loading is hidden and a retry
		// dialog is shown.
		if (e.IsRewardedVideoEvent()) {
			if (GameController.Instance.database.adSetting.enableRvToInterFallback) {
				if (TapdaqController.IsInterstitialReady()) {
					TapdaqController.AdNotAvailable -= LoadAdFailed;
					TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeInterstitial);
				} else {
					TapdaqController.LoadAd(Tapdaq.TDAdType.TDAdTypeInterstitial);
				}
			} else {
				RemoveTapdaqDelegates();
				EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
				PopRetryDialog();
			}
		} else if (e.IsInterstitialEvent()) {
			RemoveTapdaqDelegates();
			EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
			PopRetryDialog();
		}
	}

	void PopRetryDialog() {
		EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam {
			mode = PopupMode.Error,
			title = "Error",
			message = "Can't load ad",
			actions = new List<PopupAction> {
				new PopupAction("Retry", WatchRewardedAd),
				new PopupAction("Close", RemoveTapdaqDelegates),
			}
		}));
	}

	void CloseAdLoader(Tapdaq.TDAdEvent e) {
		TapdaqController.AdDidDisplay -= CloseAdLoader;
		EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
	}

	void OnVideoRewarded() {
		// The livery is applied only if a preview is still pending, so a reward that arrives after
		// cancel or reset changes nothing.
		TapdaqController.OnRewarded -= OnVideoRewarded;
		RemoveTapdaqDelegates();
		if (_unsavedChanges) {
			OnApplyLiverySuccess();
		}
	}
	#endregion

}	
