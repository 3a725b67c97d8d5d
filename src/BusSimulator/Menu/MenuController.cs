/*
 * Defines the base type for menu screens that a MenusHolder registers, shows, hides and finishes,
 * along with the serializable MenuModel that pairs an id with a controller and a set of string
 * constants for menu ids. A controller receives its holder through SetHolder when it is
 * registered. Finish then goes through that holder so the holder's back stack stays in step, and
 * without a holder it only deactivates its own GameObject.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

namespace BusSimulator.Menu {
    /// <summary>
    /// Subclasses supply Show and Hide, while Init and Deinit are empty hooks that MenusHolder
    /// calls when it registers the controller and when the holder is destroyed.
    /// </summary>
    public abstract class MenuController: MonoBehaviour {

        [Tooltip("Fill only when you used automatic populate on MenusHolder script (which must be put on top most parent)")]
        public string MenuId;

        [Tooltip("If set true, menu won't be able traversed back")]
        public bool StaticMenu;

        [Tooltip("If set true, menu won't hide everything beneath when being shown")]
        public bool DontHideOther;

        protected MenusHolder Holder;

        public bool isShow = false;

        public abstract void Show();
        public abstract void Hide();

        public void SetHolder(MenusHolder holder) {
            Holder = holder;
        }

        /// <summary>
        /// With a holder, the menu is removed by MenuId, so an empty or unregistered MenuId changes
        /// nothing there. Without a holder the GameObject is deactivated directly and Hide is never
        /// called.
        /// </summary>
        public void Finish() {
            if (Holder != null) {
                Holder.Finish(MenuId);
            } else {
                gameObject.SetActive(false);
            }
        }

        public virtual void Init() { }
        public virtual void Deinit() { }
    }

    [Serializable]
    public class MenuModel {
        public string Id;
        public MenuController Controller;

        /// <summary>
        /// When set, MenusHolder.Goback and MenusHolder.Finish call this instead of
        /// Controller.Hide, so the menu is only hidden if the overrider hides it.
        /// </summary>
        public Action OnBackOverrider;
    }
}

public class MenuNames{
    public const string MainMenu = "MainMenu";
    public const string RouteSelection = "RouteSelection";
    public const string GarageMenu = "GarageMenu";
    public const string ShopMenu = "ShopMenu";
    public const string LeaderboardMenu = "LeaderboardMenu";
    public const string SettingsMenu = "SettingsMenu";
    public const string HeaderMenu = "HeaderMenu";
    public const string FileBrowser = "FileBrowser";

    public const string LiverySubMenu = "LiverySubMenu";
    public const string SideJobMenu = "SideJobMenu";
    public const string LinkFBMenu = "LinkFBMenu";
    public const string ProfileMenu = "ProfileMenu";
    public const string MultiplayerCreateRoomMenu = "MultiplayerCreateRoomMenu";
    public const string MultiplayerRoomListMenu = "MultiplayerRoomListMenu";
    public const string MultiplayerRoomMenu = "MultiplayerRoomMenu";
    public const string MultiplayerRejoinRoomMenu = "MultiplayerRejoinRoomMenu";
}
