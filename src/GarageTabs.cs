/*
 * Switches between garage sub-menus, each paired with a tab button. A click tells the current
 * sub-menu which tab is wanted. It then either shows the pending unsaved-changes popup instead of
 * switching, or shows the clicked sub-menu, disables its button and records it as current.
 * Sub-menus set that popup with SetUnsavedChangesPopupParam and clear it with
 * ResetUnsavedChangesPopupParam. Disabling clears the popup and hides every tab, and enabling
 * opens the first tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GarageTabs : MonoBehaviour
{
    [Serializable]
    public class Tab
    {
        public Button button;
        public GarageSubMenu subMenu;
    }

    public Tab[] tabs;

    public PopupParam popupParam;

    private GarageSubMenu _currentTab;
    /// <summary>
    /// Maps each button index to its sub-menu; it is used to find the index of the current tab.
    /// </summary>
    private Dictionary<int, GarageSubMenu> _subMenuByButtonIndex = new Dictionary<int, GarageSubMenu>();
    public GarageSubMenu CurrentTab => _currentTab;

    void Awake()
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            // A per-iteration copy, so each listener passes its own index rather than the loop's
            // final value.
            int idx = i;
            tabs[i].button.onClick.AddListener(() =>
            {
                OnTabClicked(idx);
            });

            tabs[i].subMenu.HideTab();

            if (tabs[i].subMenu != null)
            {
                _subMenuByButtonIndex.Add(idx, tabs[i].subMenu);
            }
        }
    }

    void OnEnable()
    {
        ShowTab(tabs[0].subMenu);
    }

    private void OnDisable()
    {
        ResetUnsavedChangesPopupParam();
        //just in case user don't press apply
        for (int i = 0; i < tabs.Length; i++)
        {
            tabs[i].subMenu.HideTab();
        }
    }

    public void OnTabClicked(int index)
    {
        if (_currentTab != null)
        {
            // A reverse lookup by value; with no match, FirstOrDefault gives the default key 0.
            var currTabIndex = _subMenuByButtonIndex.FirstOrDefault(kvp => kvp.Value == _currentTab).Key;
            if (index != currTabIndex)
            {
                // The current sub-menu receives the target index before any switch, but only when
                // a different tab was clicked.
                _currentTab.HideTab(index);
            }
        }

        // While a popup is pending, no tab switches; only the popup's actions run.
        if (popupParam != null)
        {
            EventManager.TriggerEvent(new UIEvent.ShowPopup(popupParam));
        }
        else
        {
            tabs[index].subMenu.ShowTab();
            SetTabsInteractability(index);
            _currentTab = _subMenuByButtonIndex[index];
        }
    }

    public void ShowTab(GarageSubMenu subMenu)
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            if(tabs[i].subMenu != null && object.ReferenceEquals(tabs[i].subMenu, subMenu))
            {
                // Setting the current tab first makes the clicked index equal the current one, so
                // the sub-menu being opened is not asked to hide.
                _currentTab = subMenu;
                OnTabClicked(i);
                return;
            }
        }
    }

    void SetTabsInteractability(int activeTab)
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            // The active tab's button is disabled, so clicking it again does nothing.
            if (activeTab == i)
                tabs[i].button.interactable = false;
            else
                tabs[i].button.interactable = true;
        }
    }

    public void SetUnsavedChangesPopupParam(Action affirmativeAction, Action negativeAction = null)
    {
        popupParam = new PopupParam
        {
            mode = PopupMode.Notification,
            title = "garage_tab_navtitle",
            message = "garage_tab_navmessage",
            actions = new List<PopupAction>
                {
                    new PopupAction("popup_yes", affirmativeAction),
                    new PopupAction("popup_cancel", negativeAction)
                }
        };
    }

    public void ResetUnsavedChangesPopupParam()
    {
        if (popupParam != null)
        {
            popupParam = null;
        }
    }

    #region ShopResultNavigation

    private int GetButtonIndex(GarageSubMenu subMenu)
    {
        foreach (var kvp in _subMenuByButtonIndex)
        {
            if (kvp.Value == subMenu)
            {
                return kvp.Key;
            }
        }
        // -1 signals a sub-menu that is not in the map.
        return -1;
    }

    #endregion
}
