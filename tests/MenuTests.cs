using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BusSimulator.Core;
using BusSimulator.Menu;
using BusSimulator.Modules;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class MenuTests
{
    /// <summary>A menu of the scene whose own content other tests cover: shown and hidden as the holder asks.</summary>
    class OtherMenu : MenuController
    {
        public override void Show() { gameObject.SetActive(true); }
        public override void Hide() { gameObject.SetActive(false); }
    }

    /// <summary>
    /// The start on a fresh data folder, with the scene's menus holder populating the main menu and
    /// the menus <paramref name="addMenus"/> puts under it; the popup's button template as its prefab
    /// holds it. Runs until the player is signed in and the main menu shows.
    /// </summary>
    static GameController StartGame(string name, Action<Transform> addMenus = null, Action beforeStart = null)
    {
        string dataPath = Path.Combine(Path.GetTempPath(), "bus-tests", name);
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        MainScene.Setup(dataPath);
        beforeStart?.Invoke();
        GameController gc = MainScene.Build();
        TitleScreenController title = TitleScreenController.Instance;
        GameObject holderObject = title.menuHolder.gameObject;
        holderObject.SetActive(false);
        Object.DestroyImmediate(title.menuHolder);
        MenusHolder holder = holderObject.AddComponent<MenusHolder>();
        holder.UseAutomaticPopulate = true;
        holder._navigatorButton = Add<Button>(holderObject.transform, "Navigator");
        holder.CloseSign = new GameObject("CloseSign");
        holder.BackSign = new GameObject("BackSign");
        addMenus?.Invoke(holderObject.transform);
        holderObject.SetActive(true);
        title.menuHolder = holder;

        Popup popup = title.menu.GetComponentInChildren<Popup>(true);
        popup.ButtonTemplate.gameObject.AddComponent<Image>();
        Add<Text>(popup.ButtonTemplate.transform, "Label");

        Assert.True(StandIn.RunUntil(() => gc.firstLoginExecuted, 600));
        StandIn.RunFrames(2);
        return gc;
    }

    static T Add<T>(Transform parent, string name, bool active = true) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static T Menu<T>(Transform holder, string id) where T : MenuController
    {
        T menu = Add<T>(holder, id, false);
        menu.MenuId = id;
        return menu;
    }

    static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
    }

    static Popup ThePopup => TitleScreenController.Instance.menu.GetComponentInChildren<Popup>(true);

    /// <summary>Taps the popup's button with this label (after the popup has come up).</summary>
    static void TapPopup(string label)
    {
        Button button = ThePopup.ButtonsParent.GetComponentsInChildren<Button>().Single(b => b.GetComponentInChildren<Text>().text == label);
        button.onClick.Invoke();
    }

    /// <summary>The settings menu as the scene holds it: steer toggles by mode, quality toggles named by level.</summary>
    static SettingsMenu AddSettings(Transform holder)
    {
        SettingsMenu settings = Menu<SettingsMenu>(holder, MenuNames.SettingsMenu);
        Transform t = settings.transform;
        settings.steerTypeToggleGroup = new GameObject("Steer");
        foreach (string mode in new[] { "Analog", "GameTuning" }) Add<Toggle>(settings.steerTypeToggleGroup.transform, mode);
        settings.graphicToggleGroup = new GameObject("Graphic");
        settings.lightToggleGroup = new GameObject("Light");
        settings.shadowsToggleGroup = new GameObject("Shadows");
        foreach (GameObject group in new[] { settings.graphicToggleGroup, settings.lightToggleGroup, settings.shadowsToggleGroup })
        {
            group.transform.SetParent(t, false);
            for (int level = 0; level <= 5; level++) Add<Toggle>(group.transform, "Toggle" + level);
        }
        settings.steerTypeToggleGroup.transform.SetParent(t, false);
        settings.sensitivitySlider = Add<Slider>(t, "Sensitivity");
        settings.sensitivitySlider.maxValue = 100;
        settings.steerLeftToggle = Add<Toggle>(t, "SteerLeft");
        settings.steerRightToggle = Add<Toggle>(t, "SteerRight");
        settings.trafficDensityToggle = new[] { Add<Toggle>(t, "Low"), Add<Toggle>(t, "Medium"), Add<Toggle>(t, "High") };
        return settings;
    }

    /// <summary>
    /// The main menu's buttons open their menus through the holder; the back key goes back to the
    /// main menu, and there asks before quitting.
    /// </summary>
    [Fact]
    public void MainMenuButtonsOpenMenusAndBackKeyReturnsThenAsksToQuit()
    {
        SettingsMenu settings = null;
        GameController gc = StartGame(nameof(MainMenuButtonsOpenMenusAndBackKeyReturnsThenAsksToQuit), holder =>
        {
            Menu<OtherMenu>(holder, MenuNames.RouteSelection);
            settings = AddSettings(holder);
        });
        MenusHolder menus = TitleScreenController.Instance.menuHolder;
        MainMenu main = (MainMenu)menus.GetCurrentMenu().Controller;

        Field<Button>(main, "settingButton").onClick.Invoke();
        Assert.Equal(MenuNames.SettingsMenu, menus.GetCurrentMenu().Id);
        Assert.True(settings.gameObject.activeSelf);
        Assert.False(main.gameObject.activeSelf);
        Assert.Same(GameState.ON_PAUSED, gc.GameState);

        Input.StandInSetKey(KeyCode.Escape, true);
        StandIn.RunFrames(2);
        Input.StandInSetKey(KeyCode.Escape, false);
        Assert.Equal(MenuNames.MainMenu, menus.GetCurrentMenu().Id);
        Assert.True(main.gameObject.activeSelf);
        Assert.False(settings.gameObject.activeSelf);
        Assert.Same(GameState.NOT_STARTED, gc.GameState);

        Input.StandInSetKey(KeyCode.Escape, true);
        StandIn.RunFrames(2);
        Assert.True(ThePopup.gameObject.activeSelf);
        Assert.Equal("Are you sure?", ThePopup.TitleText.text);
        Assert.Equal("Do you want to quit the game?", ThePopup.MessageText.text);
        Assert.False(Application.QuitRequested);
        TapPopup("Yes");
        Assert.False(ThePopup.gameObject.activeSelf);
        Assert.True(Application.QuitRequested);

        Field<Button>(main, "freeModeButton").onClick.Invoke();
        Assert.Equal(MenuNames.RouteSelection, menus.GetCurrentMenu().Id);
        Assert.Same(GameMode.FREE_MODE, gc.gameMode);
        Assert.False(main.gameObject.activeSelf);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// A static menu is shown but never pushed; a DontHideOther menu leaves the one beneath shown;
    /// Finish takes a menu out of the middle of the stack; Goback stops at the bottom.
    /// </summary>
    [Fact]
    public void MenuStackKeepsStaticMenusOffItAndFinishesFromTheMiddle()
    {
        OtherMenu garage = null, overlay = null, banner = null;
        StartGame(nameof(MenuStackKeepsStaticMenusOffItAndFinishesFromTheMiddle), holder =>
        {
            garage = Menu<OtherMenu>(holder, MenuNames.GarageMenu);
            overlay = Menu<OtherMenu>(holder, MenuNames.LiverySubMenu);
            overlay.DontHideOther = true;
            banner = Menu<OtherMenu>(holder, MenuNames.HeaderMenu);
            banner.StaticMenu = true;
        });
        MenusHolder menus = TitleScreenController.Instance.menuHolder;
        MenuController main = menus.GetCurrentMenu().Controller;

        menus.Goto(MenuNames.GarageMenu);
        menus.Goto(MenuNames.LiverySubMenu);
        Assert.True(garage.gameObject.activeSelf && overlay.gameObject.activeSelf);
        Assert.False(main.gameObject.activeSelf);

        menus.Goto(MenuNames.HeaderMenu);
        Assert.True(banner.gameObject.activeSelf);
        Assert.False(overlay.gameObject.activeSelf);

        garage.Finish();
        Assert.False(garage.gameObject.activeSelf);
        Assert.True(overlay.gameObject.activeSelf);

        menus.Goback();
        Assert.Equal(MenuNames.MainMenu, menus.GetCurrentMenu().Id);
        Assert.True(main.gameObject.activeSelf);
        Assert.False(overlay.gameObject.activeSelf);
        Assert.True(banner.gameObject.activeSelf);

        menus.Goback();
        Assert.Equal(MenuNames.MainMenu, menus.GetCurrentMenu().Id);
        Assert.True(main.gameObject.activeSelf);
    }

    /// <summary>
    /// Career and multiplayer need a live session; multiplayer shows its fee, checks the money on the
    /// server and goes to the route selection, or offers side jobs; under maintenance it only says so.
    /// </summary>
    [Fact]
    public void CareerAndMultiplayerCheckSessionMaintenanceAndFee()
    {
        GameController gc = StartGame(nameof(CareerAndMultiplayerCheckSessionMaintenanceAndFee), holder =>
        {
            Menu<OtherMenu>(holder, MenuNames.RouteSelection);
            Menu<OtherMenu>(holder, MenuNames.SideJobMenu);
        });
        MenusHolder menus = TitleScreenController.Instance.menuHolder;
        MainMenu main = (MainMenu)menus.GetCurrentMenu().Controller;
        Button multiplayer = Field<Button>(main, "multiplayerModeButton");

        multiplayer.onClick.Invoke();
        StandIn.RunFrames(2);
        Assert.Equal("Multiplayer fee", ThePopup.TitleText.text);
        Assert.Equal("Playing multiplayer costs Rp 10.000. Continue?", ThePopup.MessageText.text);
        TapPopup("OK");
        Assert.True(StandIn.RunUntil(() => menus.GetCurrentMenu().Id == MenuNames.RouteSelection, 60));
        Assert.Same(GameMode.MULTIPLAYER_MODE, gc.gameMode);

        menus.Goback();
        PlayFab.LocalServer.PlayFabServer.CurrentPlayer.SetCurrency("RP", 9999);
        multiplayer.onClick.Invoke();
        StandIn.RunFrames(2);
        TapPopup("OK");
        Assert.True(StandIn.RunUntil(() => ThePopup.gameObject.activeSelf && ThePopup.TitleText.text == "Not enough money", 60));
        TapPopup("Yes");
        Assert.Equal(MenuNames.SideJobMenu, menus.GetCurrentMenu().Id);

        menus.Goback();
        gc.database.gameConfig.multiplayer.isMaintenance = true;
        multiplayer.onClick.Invoke();
        StandIn.RunFrames(2);
        Assert.Equal("Maintenance", ThePopup.TitleText.text);
        TapPopup("OK");
        Assert.Equal(MenuNames.MainMenu, menus.GetCurrentMenu().Id);

        PlayFab.LocalServer.PlayFabServer.CurrentPlayer.SessionTicket = null;
        Field<Button>(main, "careerModeButton").onClick.Invoke();
        StandIn.RunFrames(2);
        Assert.Equal("Not signed in", ThePopup.TitleText.text);
        Assert.Equal("Sign in to play the career mode.", ThePopup.MessageText.text);
        Assert.Equal(MenuNames.MainMenu, menus.GetCurrentMenu().Id);
        Assert.Same(GameMode.MULTIPLAYER_MODE, gc.gameMode);
        Assert.Empty(Debug.Exceptions);
    }
}
