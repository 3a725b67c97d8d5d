/*
 * Settings carried by a ShowPopup event into Popup.Setup. By default a popup has no close button
 * and no toggle, and it does not hold off later popups.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

public class PopupParam
{
    public PopupMode mode;
    public string title;
    public string message;
    public List<PopupAction> actions;

    public string toggleText = string.Empty;
    public UnityAction<bool> toggleAction;

    public bool holdThisPopup = false;

    public bool showCloseButton = false;
    public bool showToggle = false;

    public bool translateLanguage = true;
    public Action closeAction = null;
}
