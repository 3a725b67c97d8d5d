/*
 * Sets the game's menu state to OnGoing when the menus wake, and shows or hides the header menu in
 * response to ShowDisplayHeader events. The listener is added in Awake and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;

using BusSimulator.Core;

public class Menus : MonoBehaviour {

    /// <summary>
    /// This enum is separate from MenusHolder.NavigatorType, which has an extra Custom value.
    /// </summary>
    public enum NavigatorType { Back, Close }
    public enum MenuState { OnGoing, Paused }

    [Header("Dialogues")]
    public PopupText popupText;
    public LoadingListener loadingListener;

    [Header("Popup Menus")]
    public SideJobsDialog sideJobMenu;

    [Header("Menus")]
    [SerializeField] HeaderMenu headerMenu;
    public GarageMenu garageMenu;

    // Use this for initialization
    void Awake() {
        GameController.Instance.menuState = MenuState.OnGoing;

        EventManager.AddListener<UIEvent.ShowDisplayHeader>(OnShowDisplayHeader);
    }

    void OnDestroy() {
        EventManager.RemoveListener<UIEvent.ShowDisplayHeader>(OnShowDisplayHeader);
    }

    /// <summary>
    /// Header visibility follows IsShow, and the logged-in icon is refreshed on every event
    /// whatever the value of Authenticated.
    /// </summary>
    void OnShowDisplayHeader(UIEvent.ShowDisplayHeader eve) {
        if (eve.IsShow) {
            headerMenu.gameObject.SetActive(true);
        } else {
            headerMenu.gameObject.SetActive(false);
        }

        if (eve.Authenticated) {
            headerMenu.UpdateLoggedInIcon();
        } else {
            headerMenu.UpdateLoggedInIcon();
        }
    }
}
