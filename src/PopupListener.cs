/*
 * Listens for ShowPopup events and sets up the popup one frame later. It opens the popup through
 * MenusHolder when one is assigned, otherwise directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BusSimulator.Menu;

public class PopupListener : MonoBehaviour
{
    public Popup Popup;

    private bool HoldCurrentPopup = false;

    [SerializeField]
    private MenusHolder menusHolder;

    private void Awake()
    {
        EventManager.AddListener<UIEvent.ShowPopup>(ShowPopup);
    }

    private void OnDestroy()
    {
        EventManager.RemoveListener<UIEvent.ShowPopup>(ShowPopup);
    }

    private void ShowPopup(UIEvent.ShowPopup e)
    {
        if (!HoldCurrentPopup) {
            StartCoroutine(StartShowPopup(e));
        }

        // The hold flag is updated even for an event that was ignored. A blocked event with
        // holdThisPopup false therefore lets the next one through.
        HoldCurrentPopup = e.parameter.holdThisPopup;

        
    }

    IEnumerator StartShowPopup(UIEvent.ShowPopup e) {
        yield return null;

        Popup.Setup(e.parameter);

        if (menusHolder != null) {
            menusHolder.Goto(Popup);
        } else {
            Popup.Show();
        }
    }
}
