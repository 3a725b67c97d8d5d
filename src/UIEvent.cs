/*
 * Defines the payload types for UI events. Each nested class derives from GameEvent and is passed
 * to EventManager.TriggerEvent, as SideJobsDialog does; the event's type selects the listeners and
 * its fields carry the data. Most constructors only copy their arguments, and several types have
 * no fields and signal by type alone. A few do work while being built: ShowPopup translates its
 * texts, SetProfilePictureFromFB may delete a file, and SetPlayerDataUI marks which part of the
 * player data it carries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BusSimulator.Core;
using BusSimulator.Menu;
using UnityEngine;

public class UIEvent
{
    public class LogText : GameEvent
    {
        public string Log;

        public LogText(string log)
        {
            Log = log;
        }
    }

    /// <summary>
    /// Has no fields, so raising the event is the whole message, as with the other empty event
    /// types below.
    /// </summary>
    public class LoadUI : GameEvent
    {
    }

    public class ShowLoading : GameEvent
    {
        public string message;
        public bool show;
        public LoadingMode mode;
        /// <summary>
        /// Action handed over with the indicator; SideJobsDialog passes RemoveTapdaqDelegates here
        /// while it waits for an ad.
        /// </summary>
        public Action CloseAction;

        /// <summary>
        /// The defaults give a visible indicator in Text mode with no close action.
        /// </summary>
        public ShowLoading(string message, LoadingMode mode = LoadingMode.Text, bool show = true, Action CloseAction = null)
        {
            this.message = message;
            this.show = show;
            this.mode = mode;
            this.CloseAction = CloseAction;
        }

        /// <summary>
        /// Hide form: with the default false, it leaves message and CloseAction null and mode at
        /// the enum's zero value.
        /// </summary>
        public ShowLoading(bool Show = false)
        {
            show = Show;
        }
    }

    public class FullScreenLoading : GameEvent
    {
        public bool Show;
        public float ProgressMin;
        public float ProgressMax;
        public string Message;

        /// <summary>
        /// Progress form: always visible, covering the range from ValueMin to ValueMax, with an
        /// optional message.
        /// </summary>
        public FullScreenLoading(float ValueMin, float ValueMax, string Message = "")
        {
            Show = true;
            ProgressMin = ValueMin;
            ProgressMax = ValueMax;
            this.Message = Message;
        }

        /// <summary>
        /// Hide form by default; the progress values stay 0 and Message stays null.
        /// </summary>
        public FullScreenLoading(bool Show = false)
        {
            this.Show = Show;
        }
    }

    public class FullScreenLoadingFinished : GameEvent
    {
        public FullScreenLoadingFinished()
        {
        }
    }

    public class ShowNotification : GameEvent
    {
        public string InfoText;
        public Action OnAction;
        public string ActionText;

        public ShowNotification(string infoText, Action onAction = null, string actionText = "")
        {
            InfoText = infoText;
            OnAction = onAction;
            ActionText = actionText;
        }
    }

    public class HideNotification : GameEvent
    {
    }

    public class ShowPopup : GameEvent
    {
        public PopupParam parameter;

        /// <summary>
        /// Title and message are resolved at construction. With translateLanguage set, both are
        /// treated as keys and replaced through GameController.Instance.GetLanguage, so keys such
        /// as popuptitle_sidejob become display text in the language active when the event is
        /// built. Otherwise they pass through as given.
        /// </summary>
        public ShowPopup(PopupParam param)
        {
            parameter = param;

            if (param.translateLanguage)
            {
                parameter.title = GameController.Instance.GetLanguage(param.title);
                parameter.message = GameController.Instance.GetLanguage(param.message);
            }
            else
            {
                parameter.title = param.title;
                parameter.message = param.message;
            }
        }

        /// <summary>
        /// Empty form with a new PopupParam for the caller to fill.
        /// </summary>
        public ShowPopup()
        {
            parameter = new PopupParam();
        }
    }

    public class ShowLogoutFBDialogue : GameEvent
    {
        public LogoutFBDialogue.LogoutText LogoutText;
        public Action OnYes, OnNo;

        /// <summary>
        /// OnNo may be left null when declining needs no callback.
        /// </summary>
        public ShowLogoutFBDialogue(LogoutFBDialogue.LogoutText LogoutText, Action OnYes, Action OnNo = null)
        {
            this.LogoutText = LogoutText;
            this.OnYes = OnYes;
            this.OnNo = OnNo;
        }
    }

    public class SetProfilePictureFromFB : GameEvent
    {
        public Sprite Picture;

        /// <summary>
        /// Building this event without a picture deletes ProfilePicture.png from
        /// Application.persistentDataPath at once, before any listener runs; File.Delete does
        /// nothing if that file does not exist.
        /// </summary>
        public SetProfilePictureFromFB(Sprite Picture = null)
        {
            if (Picture == null)
                File.Delete(Application.persistentDataPath + "/ProfilePicture.png");

            this.Picture = Picture;
        }
    }

    /// <summary>
    /// Carries one of three shapes, told apart by the flags: a name only, a full Player, or cash
    /// and gold only.
    /// </summary>
    public class SetPlayerDataUI : GameEvent
    {
        public bool NameOnly;
        public bool CurrencyOnly;
        public string Name;

        public Player PlayerData;

        /// <summary>
        /// Name-only form: NameOnly is set and PlayerData is left null.
        /// </summary>
        public SetPlayerDataUI(string Name)
        {
            NameOnly = true;
            this.Name = Name;
        }

        /// <summary>
        /// Full form: both flags stay false, PlayerData ends as the given object, and Name is
        /// optional.
        /// </summary>
        public SetPlayerDataUI(Player PlayerData, string Name = "")
        {
            this.PlayerData = new Player();
            this.Name = Name;

            this.PlayerData = PlayerData;
        }

        /// <summary>
        /// Currency form: a new Player holds only Cash and Gold, and CurrencyOnly is set.
        /// </summary>
        public SetPlayerDataUI(int Cash, int Gold)
        {
            PlayerData = new Player();
            CurrencyOnly = true;

            PlayerData.cash = Cash;
            PlayerData.gold = Gold;
        }
    }

    public class ShowIncomePopupUI : GameEvent
    {
        public string currentStation;
        public int totalPassenger;
        public int totalIncome;
        public Action onComplete;
        public Action onBonusTaken;
        public bool active;

        /// <summary>
        /// Data form: fills every field and sets active to true.
        /// </summary>
        public ShowIncomePopupUI(string currentStation, int totalPassenger, int totalIncome, Action onComplete, Action onBonusTaken)
        {
            this.currentStation = currentStation;
            this.totalPassenger = totalPassenger;
            this.totalIncome = totalIncome;
            this.onComplete = onComplete;
            this.onBonusTaken = onBonusTaken;

            active = true;
        }

        /// <summary>
        /// Bare form: clears the station, counts and callbacks and only takes active from the
        /// caller.
        /// </summary>
        public ShowIncomePopupUI(bool active)
        {
            currentStation = string.Empty;
            totalPassenger = 0;
            totalIncome = 0;
            onComplete = null;
            onBonusTaken = null;
            this.active = active;
        }
    }

    public class ShowCareerCompletePopupUI : GameEvent
    {
        public List<CareerStatistics> careerStatistics;

        public ShowCareerCompletePopupUI(List<CareerStatistics> careerStatistics)
        {
            this.careerStatistics = careerStatistics;
        }
    }

    public class ShowAdLoader : GameEvent
    {
        public bool show;

        public ShowAdLoader(bool show)
        {
            this.show = show;
        }
    }

    public class ShowGreedyFloatUnit : GameEvent
    {
    }

    public class ShowGreedyNativeUnit : GameEvent
    {
    }

    public class ShowDisplayHeader : GameEvent
    {
        public bool IsShow;
        public bool Authenticated;

        /// <summary>
        /// authenticated defaults to false when only visibility is given.
        /// </summary>
        public ShowDisplayHeader(bool isShow, bool authenticated = false)
        {
            IsShow = isShow;
            Authenticated = authenticated;
        }
    }

    public class ShowNotLoggedInIcon : GameEvent
    {
        public bool IsShow;

        public ShowNotLoggedInIcon(bool isShow)
        {
            IsShow = isShow;
        }
    }

    public class ResetMenu : GameEvent
    {
    }

    public class Back : GameEvent
    {
    }

    public class MenuPin : GameEvent
    {
        public InteractablePin pin;

        public MenuPin(InteractablePin pin)
        {
            this.pin = pin;
        }
    }

    public class TextPin : GameEvent
    {
        /// <summary>
        /// Pairs an open flag with the pin it applies to; ColorPin and StrobeColorPin below carry
        /// the same pair for their pin types.
        /// </summary>
        public bool open;
        public InteractableTextPin pinText;

        public TextPin(bool open, InteractableTextPin pinText)
        {
            this.open = open;
            this.pinText = pinText;
        }
    }

    public class ColorPin : GameEvent
    {
        public bool open;
        public InteractableColorPin pinColor;

        public ColorPin(bool open, InteractableColorPin pinColor)
        {
            this.open = open;
            this.pinColor = pinColor;
        }
    }

    public class StrobeColorPin : GameEvent
    {
        public bool open;
        public InteractableStrobeColorPin pinStrobeColor;

        public StrobeColorPin(bool open, InteractableStrobeColorPin pinStrobeColor)
        {
            this.open = open;
            this.pinStrobeColor = pinStrobeColor;
        }
    }

    /// <summary>
    /// Two forms, each filling one field and leaving the other unset: a cart item or a new purchase
    /// ID.
    /// </summary>
    public class CartUpdate : GameEvent
    {
        public CartItem cartItem;
        public string newPurchaseID;

        public CartUpdate(CartItem cartItem)
        {
            this.cartItem = cartItem;
        }

        public CartUpdate(string newPurchaseID)
        {
            this.newPurchaseID = newPurchaseID;
        }
    }

    public class AccessoryCosmeticQueue : GameEvent
    {
        public BusAccessoryText.CustomText customText;
        public BusAccessoryColor.CustomColor customColor;
        public BusStrobeColor.CustomColor customStrobeColor;

        /// <summary>
        /// All three custom values travel together in one queue event.
        /// </summary>
        public AccessoryCosmeticQueue(BusAccessoryText.CustomText customText, BusAccessoryColor.CustomColor customColor, BusStrobeColor.CustomColor customStrobeColor)
        {
            this.customText = customText;
            this.customColor = customColor;
            this.customStrobeColor = customStrobeColor;
        }
    }

    public class CosmeticQueueRemoval : GameEvent
    {
        public string containerID;

        public CosmeticQueueRemoval(string containerID)
        {
            this.containerID = containerID;
        }
    }

    public class OnGarageMenuOpened : GameEvent
    {
        public bool isOpen;

        public OnGarageMenuOpened(bool isOpen)
        {
            this.isOpen = isOpen;
        }
    }

    public class OnAccessoryTabOpened : GameEvent
    {
        public bool isOpen;
        public int[] compatibleTypes;
        public bool rootOnly;

        /// <summary>
        /// rootOnly defaults to false; compatibleTypes is stored as given.
        /// </summary>
        public OnAccessoryTabOpened(int[] compatibleTypes, bool isOpen, bool rootOnly = false)
        {
            this.compatibleTypes = compatibleTypes;
            this.isOpen = isOpen;
            this.rootOnly = rootOnly;
        }
    }

    public class OnAccessorySelected : GameEvent
    {
        public string accessoryID;
        public AccessoryContainer container;
        public bool isSelected;

        public OnAccessorySelected(string accessoryID, AccessoryContainer container, bool isSelected)
        {
            this.accessoryID = accessoryID;
            this.container = container;
            this.isSelected = isSelected;
        }
    }

    public class OnItemViewToggled : GameEvent
    {
        public string purchaseID;
        public bool isOn;

        public OnItemViewToggled(string purchaseID, bool isOn)
        {
            this.purchaseID = purchaseID;
            this.isOn = isOn;
        }
    }

    public class CheckedIconEnabler : GameEvent
    {
        public string purchaseID;
        public bool enabled;

        public CheckedIconEnabler(string purchaseID, bool enabled)
        {
            this.purchaseID = purchaseID;
            this.enabled = enabled;
        }
    }

    public class OnInteriorTabOpened : GameEvent
    {
        public bool isOpen;

        public OnInteriorTabOpened(bool isOpen)
        {
            this.isOpen = isOpen;
        }
    }
    
    public class MinimapInitialized : GameEvent
    {
        public MinimapUI minimapUI;

        public MinimapInitialized(MinimapUI minimapUI)
        {
            this.minimapUI = minimapUI;
        }
    }

    public class ShowGreedyDefault : GameEvent
    {
    }

    public class ShowLiveryReporter : GameEvent
    {
    }

    public class LiveryReported : GameEvent
    {
        public string reportedPhotonUserId;

        public LiveryReported(string reportedPhotonUserId)
        {
            this.reportedPhotonUserId = reportedPhotonUserId;
        }
    }
}
