/*
 * These xUnit tests drive the game's menu layer inside a scene built by MainScene. Each test calls
 * StartGame, which starts the engine under the test's name and swaps the title screen's menu
 * holder for a MenusHolder that populates itself from its children. The test adds its menus, waits
 * for the first sign-in, then acts by tapping buttons, firing EventManager UI events and pressing
 * Escape through Input. StandIn advances frames or seconds, and the tests assert on active flags,
 * texts, GameState, PlayerPrefs and the local PlayFab server. Most tests also end by requiring
 * Debug.Exceptions to be empty, so any logged exception fails them.
 */
using System;
using System.Linq;
using BusSimulator.Core;
using BusSimulator.Menu;
using BusSimulator.Modules;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestScene;
using Object = UnityEngine.Object;

/// <summary>
/// The helpers are static and reach the scene through TitleScreenController.Instance, so each of
/// them needs StartGame to have run first in the same test.
/// </summary>
public class MenuTests
{
    /// <summary>A menu of the scene whose own content other tests cover: shown and hidden as the holder asks.</summary>
    class OtherMenu : MenuController
    {
        /// <summary>
        /// The tests judge which menus the holder has shown only by activeSelf, so this menu just
        /// toggles its object.
        /// </summary>
        public override void Show() { gameObject.SetActive(true); }
        public override void Hide() { gameObject.SetActive(false); }
    }

    /// <summary>
    /// The start on a fresh data folder, with the scene's menus holder populating the main menu, the
    /// header and the menus <paramref name="addMenus"/> puts under it; the popup's button template as its prefab
    /// holds it. Runs until the player is signed in and the main menu shows.
    /// </summary>
    static GameController StartGame(string name, Action<Transform> addMenus = null, Action beforeStart = null)
    {
        // beforeStart runs after the engine starts but before the scene is built, so anything it
        // writes, such as the PlayerPrefs in the settings test, is already there when the scene
        // loads.
        StartEngine(name);
        beforeStart?.Invoke();
        GameController gc = MainScene.Build();
        TitleScreenController title = TitleScreenController.Instance;
        GameObject holderObject = title.menuHolder.gameObject;
        // The holder's object is inactive while the component is swapped, so the new MenusHolder
        // gets no Awake or OnEnable until the SetActive(true) below. By then its fields, the
        // header and every menu from addMenus are in place for the automatic populate.
        holderObject.SetActive(false);
        // DestroyImmediate removes the scene's holder now rather than at the end of the frame, so
        // the object never carries two holders at once.
        Object.DestroyImmediate(title.menuHolder);
        MenusHolder holder = holderObject.AddComponent<MenusHolder>();
        holder.UseAutomaticPopulate = true;
        // The navigator button and the close and back signs are bare objects, there only so these
        // holder fields are not null.
        holder._navigatorButton = Add<Button>(holderObject.transform, "Navigator");
        holder.CloseSign = new GameObject("CloseSign");
        holder.BackSign = new GameObject("BackSign");
        // The header is searched including inactive children. It is made static and DontHideOther,
        // so the holder shows it without pushing it and without hiding the menu beneath, the same
        // rules the stack test checks for other menus.
        HeaderMenu header = title.menu.GetComponentInChildren<HeaderMenu>(true);
        header.MenuId = MenuNames.HeaderMenu;
        header.StaticMenu = header.DontHideOther = true;
        header.transform.SetParent(holderObject.transform, false);
        // Menus added here become children of the still inactive holder, so they are there when it
        // populates.
        addMenus?.Invoke(holderObject.transform);
        holderObject.SetActive(true);
        // Later lookups through TitleScreenController.Instance.menuHolder must reach the new
        // holder, not the destroyed one.
        title.menuHolder = holder;

        // RunUntil gives the first login at most 600 steps and returns false if it never
        // completes, which fails the test here. The two extra frames let the main menu come up.
        Assert.True(StandIn.RunUntil(() => gc.firstLoginExecuted, 600));
        StandIn.RunFrames(2);
        return gc;
    }

    /// <summary>
    /// The object's active flag is set before the component is added. With active false, the
    /// component's Awake and OnEnable wait until the test has filled its fields and activates it.
    /// GetComponent is tried first because a new GameObject already has a Transform, which cannot
    /// be added twice.
    /// </summary>
    static T Add<T>(Transform parent, string name, bool active = true) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// A menu starts inactive, so only the holder's Show and Hide decide when it appears. Its
    /// MenuId is the id the holder's Goto and GetCurrentMenu use.
    /// </summary>
    static T Menu<T>(Transform holder, string id) where T : MenuController
    {
        T menu = Add<T>(holder, id, false);
        menu.MenuId = id;
        return menu;
    }

    /// <summary>
    /// The popup is inactive while closed, so the search includes inactive children and is repeated
    /// on every access.
    /// </summary>
    static Popup ThePopup => TitleScreenController.Instance.menu.GetComponentInChildren<Popup>(true);

    /// <summary>Taps the popup's button with this label (after the popup has come up).</summary>
    static void TapPopup(string label)
    {
        // Single throws unless exactly one active button has a child Text with this label.
        // Invoking onClick runs the same listeners a real tap would.
        Button button = ThePopup.ButtonsParent.GetComponentsInChildren<Button>().Single(b => b.GetComponentInChildren<Text>().text == label);
        button.onClick.Invoke();
    }

    /// <summary>The settings menu as the scene holds it: steer toggles by mode, quality toggles named by level.</summary>
    internal static SettingsMenu AddSettings(Transform holder)
    {
        // Every toggle here is a direct child whose order and name the settings code can read.
        // Steer children are Analog, then GameTuning, so GetChild(1) is GameTuning. Each quality
        // group holds Toggle0 to Toggle5, so Find("Toggle" + level) works for levels 0 to 5. The
        // traffic toggles are Low, Medium, High at indexes 0 to 2, matching a saved
        // sTrafficDensity of 0 to 2.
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
        // A Slider's maxValue defaults to 1, which would clamp the default 50 and the 73.6 the
        // settings test sets down to 1.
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
        // The lambda fills this while StartGame builds the holder, so it is set by the time
        // StartGame returns.
        SettingsMenu settings = null;
        GameController gc = StartGame(nameof(MainMenuButtonsOpenMenusAndBackKeyReturnsThenAsksToQuit), holder =>
        {
            Menu<OtherMenu>(holder, MenuNames.RouteSelection);
            settings = AddSettings(holder);
        });
        MenusHolder menus = TitleScreenController.Instance.menuHolder;
        MainMenu main = (MainMenu)menus.GetCurrentMenu().Controller;

        // Opening a menu from the main menu pushes it: it becomes current and shown, the main menu
        // is hidden, and the game state goes to ON_PAUSED.
        Get<Button>(main, "settingButton").onClick.Invoke();
        Assert.Equal(MenuNames.SettingsMenu, menus.GetCurrentMenu().Id);
        Assert.True(settings.gameObject.activeSelf);
        Assert.False(main.gameObject.activeSelf);
        // Assert.Same compares references, and boxed value types would never match, so GameState
        // values are shared object instances.
        Assert.Same(GameState.ON_PAUSED, gc.GameState);

        // Escape is held for two frames and then released. Back pops the settings menu, shows the
        // main menu again and restores NOT_STARTED.
        Input.StandInSetKey(KeyCode.Escape, true);
        StandIn.RunFrames(2);
        Input.StandInSetKey(KeyCode.Escape, false);
        Assert.Equal(MenuNames.MainMenu, menus.GetCurrentMenu().Id);
        Assert.True(main.gameObject.activeSelf);
        Assert.False(settings.gameObject.activeSelf);
        Assert.Same(GameState.NOT_STARTED, gc.GameState);

        // On the main menu, back pushes nothing but raises the quit popup. QuitRequested stays
        // false until Yes is tapped.
        Input.StandInSetKey(KeyCode.Escape, true);
        StandIn.RunFrames(2);
        Assert.True(ThePopup.gameObject.activeSelf);
        Assert.Equal("Are you sure?", ThePopup.TitleText.text);
        Assert.Equal("Do you want to quit the game?", ThePopup.MessageText.text);
        Assert.False(Application.QuitRequested);
        TapPopup("Yes");
        Assert.False(ThePopup.gameObject.activeSelf);
        // QuitRequested only records the request, so the scene keeps running and the free mode
        // button can still be tested below.
        Assert.True(Application.QuitRequested);

        // Free mode sets FREE_MODE and opens the route selection through the holder, which hides
        // the main menu.
        Get<Button>(main, "freeModeButton").onClick.Invoke();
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
        // The stack runs main, then garage, then overlay. Overlay is DontHideOther, so garage
        // stays shown under it while main is hidden. Banner is static, so it is shown but never
        // pushed.
        OtherMenu garage = null, overlay = null, banner = null;
        StartGame(nameof(MenuStackKeepsStaticMenusOffItAndFinishesFromTheMiddle), holder =>
        {
            garage = Menu<OtherMenu>(holder, MenuNames.GarageMenu);
            overlay = Menu<OtherMenu>(holder, MenuNames.LiverySubMenu);
            overlay.DontHideOther = true;
            banner = Menu<OtherMenu>(holder, MenuNames.ProfileMenu);
            banner.StaticMenu = true;
        });
        MenusHolder menus = TitleScreenController.Instance.menuHolder;
        MenuController main = menus.GetCurrentMenu().Controller;

        menus.Goto(MenuNames.GarageMenu);
        menus.Goto(MenuNames.LiverySubMenu);
        Assert.True(garage.gameObject.activeSelf && overlay.gameObject.activeSelf);
        Assert.False(main.gameObject.activeSelf);

        // A static menu still hides the menu under it unless it is DontHideOther, so the overlay
        // goes dark while it stays on the stack.
        menus.Goto(MenuNames.ProfileMenu);
        Assert.True(banner.gameObject.activeSelf);
        Assert.False(overlay.gameObject.activeSelf);

        // Finish takes garage out of the middle, leaving the stack as main then overlay, so the
        // overlay, now on top, is shown again.
        garage.Finish();
        Assert.False(garage.gameObject.activeSelf);
        Assert.True(overlay.gameObject.activeSelf);

        // Goback pops the overlay to main. The banner was never on the stack, so it stays shown.
        menus.Goback();
        Assert.Equal(MenuNames.MainMenu, menus.GetCurrentMenu().Id);
        Assert.True(main.gameObject.activeSelf);
        Assert.False(overlay.gameObject.activeSelf);
        Assert.True(banner.gameObject.activeSelf);

        // With only the main menu left, Goback keeps it current instead of emptying the stack.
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
        // Both side menus are plain OtherMenus, so the test only checks which menu the holder
        // makes current.
        GameController gc = StartGame(nameof(CareerAndMultiplayerCheckSessionMaintenanceAndFee), holder =>
        {
            Menu<OtherMenu>(holder, MenuNames.RouteSelection);
            Menu<OtherMenu>(holder, MenuNames.SideJobMenu);
        });
        MenusHolder menus = TitleScreenController.Instance.menuHolder;
        MainMenu main = (MainMenu)menus.GetCurrentMenu().Controller;
        Button multiplayer = Get<Button>(main, "multiplayerModeButton");

        // The fee text is the same sentence the MultilanguageText check expects, filled with Rp
        // 10.000. After OK the money check goes to the server, so the test waits up to 60 steps
        // for the route selection.
        multiplayer.onClick.Invoke();
        StandIn.RunFrames(2);
        Assert.Equal("Multiplayer fee", ThePopup.TitleText.text);
        Assert.Equal("Playing multiplayer costs up to Rp 10.000. Continue?", ThePopup.MessageText.text);
        TapPopup("OK");
        Assert.True(StandIn.RunUntil(() => menus.GetCurrentMenu().Id == MenuNames.RouteSelection, 60));
        Assert.Same(GameMode.MULTIPLAYER_MODE, gc.gameMode);

        menus.Goback();
        // 9999 RP is below the 10.000 fee, so the server check fails. The test waits for the Not
        // enough money popup, and Yes opens the side jobs menu.
        PlayFab.LocalServer.PlayFabServer.CurrentPlayer.SetCurrency("RP", 9999);
        multiplayer.onClick.Invoke();
        StandIn.RunFrames(2);
        TapPopup("OK");
        Assert.True(StandIn.RunUntil(() => ThePopup.gameObject.activeSelf && ThePopup.TitleText.text == "Not enough money", 60));
        TapPopup("Yes");
        Assert.Equal(MenuNames.SideJobMenu, menus.GetCurrentMenu().Id);

        menus.Goback();
        // With the maintenance flag set in the game config, the only result is the Maintenance
        // popup. OK leaves the main menu current.
        gc.database.gameConfig.multiplayer.isMaintenance = true;
        multiplayer.onClick.Invoke();
        StandIn.RunFrames(2);
        Assert.Equal("Maintenance", ThePopup.TitleText.text);
        TapPopup("OK");
        Assert.Equal(MenuNames.MainMenu, menus.GetCurrentMenu().Id);

        // Without a session ticket, career stops at the Not signed in popup. gameMode keeps the
        // MULTIPLAYER_MODE set earlier, so career mode is not set before the session check.
        PlayFab.LocalServer.PlayFabServer.CurrentPlayer.SessionTicket = null;
        Get<Button>(main, "careerModeButton").onClick.Invoke();
        StandIn.RunFrames(2);
        Assert.Equal("Not signed in", ThePopup.TitleText.text);
        Assert.Equal("Sign in to play this mode.", ThePopup.MessageText.text);
        Assert.Equal(MenuNames.MainMenu, menus.GetCurrentMenu().Id);
        Assert.Same(GameMode.MULTIPLAYER_MODE, gc.gameMode);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>The social buttons open the browser links the title data holds (no app of theirs is installed).</summary>
    [Fact]
    public void SocialButtonsOpenTheLinksFromTitleData()
    {
        // The links come from the title data served by the local PlayFab server. OpenedUrls keeps
        // the order of the taps, Facebook and then Instagram.
        StartGame(nameof(SocialButtonsOpenTheLinksFromTitleData));
        MainMenu main = (MainMenu)TitleScreenController.Instance.menuHolder.GetCurrentMenu().Controller;

        Get<Button>(main, "facebookButton").onClick.Invoke();
        Get<Button>(main, "instagramButton").onClick.Invoke();

        Assert.Equal(new[] { "http://127.0.0.1:8090/links/facebook", "http://127.0.0.1:8090/links/instagram" }, Application.OpenedUrls);
    }

    /// <summary>
    /// A popup translates its title, message and button labels, pauses the game, and a tap runs the
    /// button's action, closes it and restores the state; a held popup drops the next request; the
    /// close button and toggle run their own actions.
    /// </summary>
    [Fact]
    public void PopupTranslatesItsTextAndRunsTheTappedAction()
    {
        GameController gc = StartGame(nameof(PopupTranslatesItsTextAndRunsTheTappedAction));
        int tried = 0, closed = 0;
        bool toggled = false;
        // The first popup is held, so the second ShowPopup, sent before any frame runs, is
        // dropped. Only the first is ever shown.
        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
        {
            title = "popuptitle_leaderboard", message = "popup_loadleaderboard_error", holdThisPopup = true,
            actions = new System.Collections.Generic.List<PopupAction> { new PopupAction("popup_tryagain", () => tried++), new PopupAction("popup_cancel") },
        }));
        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam { title = "popup_ok", message = "popup_ok", actions = new System.Collections.Generic.List<PopupAction>() }));
        StandIn.RunFrames(2);

        // Title, message and labels are the translations of the keys sent. The buttons keep the
        // order of the actions list.
        Assert.True(ThePopup.gameObject.activeSelf);
        Assert.Equal("Leaderboard", ThePopup.TitleText.text);
        Assert.Equal("The leaderboard could not be loaded.", ThePopup.MessageText.text);
        Assert.Equal(new[] { "Try again", "Cancel" }, ThePopup.ButtonsParent.GetComponentsInChildren<Text>().Select(t => t.text));
        // While the popup is open the game is ON_PAUSED and menuState is Paused. Tapping an action
        // runs it once, closes the popup and restores NOT_STARTED and OnGoing.
        Assert.Same(GameState.ON_PAUSED, gc.GameState);
        Assert.Equal(Menus.MenuState.Paused, gc.menuState);
        TapPopup("Try again");
        Assert.Equal(1, tried);
        Assert.False(ThePopup.gameObject.activeSelf);
        Assert.Same(GameState.NOT_STARTED, gc.GameState);
        Assert.Equal(Menus.MenuState.OnGoing, gc.menuState);

        // translateLanguage false shows the strings as given. An empty actions list leaves no
        // buttons, so the close button and the extra toggle are the only controls.
        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
        {
            title = "Plain title", message = "Plain text", translateLanguage = false, actions = new System.Collections.Generic.List<PopupAction>(),
            showCloseButton = true, closeAction = () => closed++, showToggle = true, toggleText = "Don't remind me again", toggleAction = on => toggled = on,
        }));
        StandIn.RunFrames(2);
        Assert.Equal("Plain title", ThePopup.TitleText.text);
        Assert.Empty(ThePopup.ButtonsParent.GetComponentsInChildren<Button>());
        // Setting isOn raises the toggle's change event, which passes the new value to
        // toggleAction.
        ThePopup.ExtraToggle.isOn = true;
        Assert.True(toggled);
        ThePopup.CloseButton.onClick.Invoke();
        Assert.Equal(1, closed);
        Assert.False(ThePopup.gameObject.activeSelf);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// ShowLoading leaves exactly the asked overlay shown (with its message or close action) and hides
    /// them all; the full-screen loading pauses in ON_LOADING, fills its bar and at 100 hides and
    /// announces it is finished.
    /// </summary>
    [Fact]
    public void LoadingOverlaysShowTheAskedModeAndFullScreenLoadingFinishes()
    {
        GameController gc = StartGame(nameof(LoadingOverlaysShowTheAskedModeAndFullScreenLoadingFinishes));
        LoadingListener loading = TitleScreenController.Instance.menu.loadingListener;
        // The loading code writes the message into a Text under TextLoading, so one is added
        // there.
        Text textLoadingLabel = Add<Text>(loading.TextLoading.transform, "Label");
        int closed = 0, finished = 0;
        EventManager.AddListener<UIEvent.FullScreenLoadingFinished>(e => finished++);

        // Without a mode, ShowLoading uses the text overlay. Each later call leaves only the asked
        // overlay active.
        EventManager.TriggerEvent(new UIEvent.ShowLoading("Checking money"));
        Assert.True(loading.TextLoading.activeSelf);
        Assert.Equal("Checking money", textLoadingLabel.text);
        EventManager.TriggerEvent(new UIEvent.ShowLoading("Load Leaderboard", LoadingMode.Plain));
        Assert.True(loading.PlainLoading.activeSelf);
        Assert.False(loading.TextLoading.activeSelf);
        // The Ad overlay's close button runs the CloseAction given with it.
        EventManager.TriggerEvent(new UIEvent.ShowLoading("", LoadingMode.Ad, CloseAction: () => closed++));
        Assert.True(loading.AdLoading.activeSelf);
        Assert.False(loading.PlainLoading.activeSelf);
        loading.AdLoadingCloseBtn.onClick.Invoke();
        Assert.Equal(1, closed);
        // ShowLoading(false) hides all four overlays. A tap on the ad close button after that does
        // not run the action again, so closed stays at 1.
        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
        Assert.False(loading.AdLoading.activeSelf || loading.PlainLoading.activeSelf || loading.TextLoading.activeSelf || loading.PlainTransparentLoading.activeSelf);
        loading.AdLoadingCloseBtn.onClick.Invoke();
        Assert.Equal(1, closed);

        // Fast speed settings and a short wait let the 0 to 100 bar fill within the test's 300
        // step limit.
        loading.ProgressBarSpeedMin = 20;
        loading.ProgressBarSpeedMax = 30;
        loading.ProgressBarWaitTime = 0.1f;
        EventManager.TriggerEvent(new UIEvent.FullScreenLoading(0, 100, "Loading map"));
        Assert.True(loading.FullScreenLoading.activeSelf);
        Assert.True(gc.showFullScreenLoading);
        Assert.Equal("Loading map", loading.FullScreenMessage.text);
        Assert.Same(GameState.ON_LOADING, gc.GameState);
        // After 0.25 s the bar must be partly full: started, but not yet at 100.
        StandIn.RunSeconds(0.25f);
        Assert.InRange(loading.FullScreenBar.transform.localScale.x, 0.01f, 0.99f);
        // At 100 the full screen loading announces FullScreenLoadingFinished once, hides itself,
        // clears showFullScreenLoading and restores NOT_STARTED from ON_LOADING. The bar's x scale
        // ends at 1 or above.
        Assert.True(StandIn.RunUntil(() => finished == 1, 300));
        Assert.False(loading.FullScreenLoading.activeSelf);
        Assert.False(gc.showFullScreenLoading);
        Assert.Same(GameState.NOT_STARTED, gc.GameState);
        Assert.True(loading.FullScreenBar.transform.localScale.x >= 1f);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The short overlays: a popup text and a toast go away after their time; a notification slides
    /// in with its text and action and slides out; a multilanguage text shows its key's translation
    /// with the parameters given.
    /// </summary>
    [Fact]
    public void TimedOverlaysAndTranslatedTexts()
    {
        StartGame(nameof(TimedOverlaysAndTranslatedTexts));
        Transform canvas = TitleScreenController.Instance.menu.transform;
        PopupText popupText = TitleScreenController.Instance.menu.popupText;
        popupText.displayText = Add<Text>(popupText.transform, "Text");
        // The toast is added inactive so its 1 s timer is set before it starts.
        ToastBar toast = Add<ToastBar>(canvas, "Toast", false);
        toast.timer = 1f;
        toast.gameObject.SetActive(true);
        // The popup text lasts 2 s and the toast 1 s. At 1.5 s the toast's object is destroyed, so
        // it compares equal to null, while the text still shows. At 2.1 s the text is hidden.
        popupText.Show("Livery saved", 2f);
        Assert.Equal("Livery saved", popupText.displayText.text);
        Assert.True(popupText.gameObject.activeSelf);
        StandIn.RunSeconds(1.5f);
        Assert.True(toast == null);
        Assert.True(popupText.gameObject.activeSelf);
        StandIn.RunSeconds(0.6f);
        Assert.False(popupText.gameObject.activeSelf);

        // The info area stays inactive until Set has filled its fields by name, then gets one
        // frame to start.
        InfoAreaController info = Add<InfoAreaController>(canvas, "InfoArea", false);
        RectTransform target = Add<RectTransform>(info.transform, "Bar"), start = Add<RectTransform>(info.transform, "Start"), end = Add<RectTransform>(info.transform, "End");
        end.position = new Vector3(0, 300, 0);
        Button action = Add<Button>(info.transform, "Action");
        Add<Text>(action.transform, "Label");
        foreach (var (field, value) in new (string, object)[] { ("targetRect", target), ("startPos", start), ("endPos", end), ("actionButton", action), ("InfoText", Add<Text>(info.transform, "Info")) })
            Set(info, field, value);
        info.gameObject.SetActive(true);
        StandIn.RunFrames(1);
        int acted = 0;
        // 0.4 s is enough for the bar to slide all the way to the End marker, set at y 300. The
        // action button's label reads OK.
        EventManager.TriggerEvent(new UIEvent.ShowNotification("Fuel is low", () => acted++));
        StandIn.RunSeconds(0.4f);
        Assert.Equal("Fuel is low", Get<Text>(info, "InfoText").text);
        Assert.Equal(end.position, target.position);
        Assert.Equal("OK", action.GetComponentInChildren<Text>().text);
        action.onClick.Invoke();
        Assert.Equal(1, acted);
        // HideNotification slides the bar back to the Start marker within another 0.4 s.
        EventManager.TriggerEvent(new UIEvent.HideNotification());
        StandIn.RunSeconds(0.4f);
        Assert.Equal(start.position, target.position);

        // Key and parameter are set while the label is inactive, so the translated text is filled
        // when it is enabled one frame later.
        Text label = Add<Text>(canvas, "Fee", false);
        MultilanguageText multilanguage = label.gameObject.AddComponent<MultilanguageText>();
        multilanguage.languageKey = "multiplayer_popup_content_payment";
        multilanguage.SetLanguageParam(new[] { "Rp 10.000" });
        label.gameObject.SetActive(true);
        StandIn.RunFrames(1);
        Assert.Equal("Playing multiplayer costs up to Rp 10.000. Continue?", label.text);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The header shows the player's name and the money the server reports; the side-job badge shows
    /// from the start, and only while side jobs are left today.
    /// </summary>
    [Fact]
    public void HeaderShowsMoneyAndSideJobsLeft()
    {
        GameController gc = StartGame(nameof(HeaderShowsMoneyAndSideJobsLeft));
        HeaderMenu header = TitleScreenController.Instance.menu.GetComponentInChildren<HeaderMenu>(true);
        PlayFab.LocalServer.ServerAccount account = PlayFab.LocalServer.PlayFabServer.CurrentPlayer;
        // The money is formatted as "Rp. " with commas every three digits, so 100000 shows as Rp.
        // 100,000.
        Assert.Equal(("Player", "Rp. 100,000"), (Get<Text>(header, "playerName").text, Get<Text>(header, "playerMoney").text));

        // Changing the server's currency alone does not touch the header. The LoadCurrency event
        // makes it fetch again, and three frames let the result arrive.
        account.SetCurrency("RP", 1234567);
        EventManager.TriggerEvent(new BackendEvent.LoadCurrency(r => { }, null));
        StandIn.RunFrames(3);
        Assert.Equal("Rp. 1,234,567", Get<Text>(header, "playerMoney").text);

        GameObject badge = Get<GameObject>(header, "Notif");
        Text sideJobsLeft = Get<Text>(header, "AvailableSideJobsText");
        // Five side jobs are left at the start, so the badge shows. Setting SideJobsDone to 5 and
        // calling ResetData brings the count to "0" and hides the badge.
        Assert.Equal("5", sideJobsLeft.text);
        Assert.True(badge.activeSelf);
        // With side jobs left the button shakes from its interval until the sound, then rests.
        Animator shake = Get<Button>(header, "sideJobButton").gameObject.AddComponent<Animator>();
        Set(header, "sideJobAnimator", shake);
        (header.intervalSideJob, header.intervalSideJobSound) = (3f, 5f);
        StandIn.RunSeconds(3.5f);
        Assert.True(shake.GetBool("isShake"));
        StandIn.RunSeconds(2f);
        Assert.False(shake.GetBool("isShake"));
        account.SideJobsDone = 5;
        header.ResetData();
        StandIn.RunFrames(3);
        Assert.Equal("0", sideJobsLeft.text);
        Assert.False(badge.activeSelf);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The header's leaderboard button opens the wealth boards: the first tab loads the all-time board,
    /// the sort dropdown switches to the monthly and weekly boards, each from its own statistic on
    /// the server; the toggle loads the entries around the player. With the session lost, opening it
    /// asks to sign in; Sign in signs in again and Later plays offline, both back on the main menu.
    /// </summary>
    [Fact]
    public void LeaderboardLoadsEachWealthBoardFromTheServer()
    {
        LeaderboardMenu board = null;
        StartGame(nameof(LeaderboardLoadsEachWealthBoardFromTheServer), holder =>
        {
            // ItemCount 3 gives three rows per tab, each with a Name and a Value Text. Rows
            // therefore reads name, value pairs top to bottom. Rows left unused are inactive and
            // drop out of Rows, since GetComponentsInChildren skips inactive objects by default.
            board = Menu<LeaderboardMenu>(holder, MenuNames.LeaderboardMenu);
            board.ItemCount = 3;
            board.ToggleArroundPlayer = Add<Toggle>(board.transform, "AroundPlayer");
            Dropdown sort = Add<Dropdown>(board.transform, "Sort");
            sort.AddOptions(new System.Collections.Generic.List<string> { "All", "Month", "Week" });
            LeaderboardTabMenu[] tabs = new LeaderboardTabMenu[3];
            for (int i = 0; i < 3; i++)
            {
                tabs[i] = Add<LeaderboardTabMenu>(board.transform, "Tab" + i, false);
                tabs[i].Menu = board;
                tabs[i].SortDropdown = sort;
                // Tab i has sort index i and the board enum value i. Tab 0 is all time, tab 1
                // monthly and tab 2 weekly, in the dropdown's option order All, Month, Week.
                tabs[i].SortIndex = i;
                tabs[i].ThisLeaderboard = (LeaderboardMenu.ActiveLeaderboard)i;
                tabs[i].ContentParent = new GameObject("Rows");
                tabs[i].ContentParent.transform.SetParent(tabs[i].transform, false);
                for (int row = 0; row < 3; row++)
                {
                    Transform r = Add<Transform>(tabs[i].ContentParent.transform, "Row" + row);
                    Add<Text>(Add<Transform>(r, "Name"), "Text");
                    Add<Text>(Add<Transform>(r, "Value"), "Text");
                }
                tabs[i].gameObject.SetActive(true);
            }
            board.TabKekayaanAllTime = tabs[0];
            board.TabKekayaanBulanan = tabs[1];
            board.TabKekayaanMingguan = tabs[2];
        });
        PlayFab.LocalServer.PlayFabServer.CurrentPlayer.DisplayName = "Me";
        // An account is created only the first time a name appears, and its statistics are cleared
        // so only the seeded values count. Budi gets two boards. Each value is stored with the
        // statistic's current period from Period(stat).
        foreach (var (name, stat, value) in new[] { ("Budi", "Kekayaan", 900000), ("Sari", "Kekayaan", 2500000), ("Ani", "Kekayaan", 500000), ("Budi", "KekayaanBulanan", 400000), ("Sari", "KekayaanMingguan", 70000) })
        {
            var player = PlayFab.LocalServer.PlayFabServer.Accounts.FirstOrDefault(a => a.DisplayName == name);
            if (player == null)
            {
                player = PlayFab.LocalServer.PlayFabServer.CreateAccount(name);
                player.DisplayName = name;
                player.Statistics.Clear();
            }
            player.Statistics[stat] = new System.Collections.Generic.KeyValuePair<int, int>(value, PlayFab.LocalServer.PlayFabServer.Period(stat));
        }
        string[] Rows(LeaderboardTabMenu tab) => tab.ContentParent.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
        HeaderMenu header = TitleScreenController.Instance.menu.GetComponentInChildren<HeaderMenu>(true);

        Get<Button>(header, "leaderboardButton").onClick.Invoke();
        StandIn.RunFrames(3);
        Assert.Equal(MenuNames.LeaderboardMenu, TitleScreenController.Instance.menuHolder.GetCurrentMenu().Id);
        // All time ranks Sari 2,500,000, Budi 900,000, Ani 500,000. Me, at 100,000, is fourth,
        // past the three rows. When loading is done, the plain loading overlay is hidden.
        Assert.Equal(new[] { "1. Sari", "Rp. 2,500,000", "2. Budi", "Rp. 900,000", "3. Ani", "Rp. 500,000" }, Rows(board.TabKekayaanAllTime));
        Assert.False(TitleScreenController.Instance.menu.loadingListener.PlainLoading.activeSelf);
        board.ToggleArroundPlayer.isOn = true;
        StandIn.RunFrames(3);
        // Around the player, the three rows are ranks 2 to 4, ending with Me, since nobody ranks
        // below.
        Assert.Equal(new[] { "2. Budi", "Rp. 900,000", "3. Ani", "Rp. 500,000", "4. Me", "Rp. 100,000" }, Rows(board.TabKekayaanAllTime));
        board.ToggleArroundPlayer.isOn = false;

        // Picking Month hides the all time tab. Only Budi and Me have a monthly value, so two rows
        // fill and the third is left out.
        board.TabKekayaanAllTime.SortDropdown.value = 1;
        StandIn.RunFrames(3);
        Assert.False(board.TabKekayaanAllTime.gameObject.activeSelf);
        Assert.Equal(new[] { "1. Budi", "Rp. 400,000", "2. Me", "Rp. 100,000" }, Rows(board.TabKekayaanBulanan));
        board.TabKekayaanAllTime.SortDropdown.value = 2;
        StandIn.RunFrames(3);
        // On the weekly board Me's 100,000 is ahead of Sari's 70,000.
        Assert.Equal(new[] { "1. Me", "Rp. 100,000", "2. Sari", "Rp. 70,000" }, Rows(board.TabKekayaanMingguan));

        // The session is lost: reloading the board asks to sign in again (the scene's popup goes through the
        // holder, which the reload has emptied); Sign in signs in and Later plays offline, each back on the
        // main menu with the header's login icon to match.
        MenusHolder menus = TitleScreenController.Instance.menuHolder;
        Populate(menus, ThePopup);
        Set(Object.FindObjectOfType<PopupListener>(), "menusHolder", menus);
        // Going back from the leaderboard leaves the main menu on top before each round.
        menus.Goback();
        // The first round taps Sign in and the second Later. Each round clears the session ticket
        // first, so the board asks to sign in every time.
        foreach (bool signIn in new[] { true, false })
        {
            PlayFab.LocalServer.PlayFabServer.CurrentPlayer.SessionTicket = null;
            Get<Button>(header, "leaderboardButton").onClick.Invoke();
            // Back (Escape) on the stack the reload has just emptied changes nothing.
            Input.StandInSetKey(KeyCode.Escape, true);
            StandIn.RunFrames(2);
            Input.StandInSetKey(KeyCode.Escape, false);
            Assert.False(board.gameObject.activeSelf);
            TapPopup(signIn ? "Sign in" : "Later");
            Assert.True(StandIn.RunUntil(() => menus.GetCurrentMenu().Id == MenuNames.MainMenu, 300));
            Assert.True(menus.GetCurrentMenu().Controller.gameObject.activeSelf);
            // Only Sign in restores a client login, and the header's LoggedInIcon follows it.
            Assert.Equal(signIn, PlayFab.PlayFabClientAPI.IsClientLoggedIn());
            Assert.Equal(signIn, Get<Image>(header, "LoggedInIcon").gameObject.activeSelf);
            Assert.False(ThePopup.gameObject.activeSelf);
        }
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The settings menu shows the saved settings (an older save without a sensitivity gets the
    /// default 50), and going back saves the changes to PlayerPrefs and applies the graphics level.
    /// </summary>
    [Fact]
    public void SettingsMenuShowsSavedSettingsAndSavesChangesOnBack()
    {
        SettingsMenu settings = null;
        // The prefs are written before the scene is built. The save has a steer mode and traffic
        // density but no sSensitivity, which is the case that gets the default 50.
        GameController gc = StartGame(nameof(SettingsMenuShowsSavedSettingsAndSavesChangesOnBack), holder => settings = AddSettings(holder), () =>
        {
            PlayerPrefs.SetString("sGameSetting", "Initialized");
            PlayerPrefs.SetString("sSteerId", "GameTuning");
            PlayerPrefs.SetInt("sTrafficDensity", 1);
        });
        MainMenu main = (MainMenu)TitleScreenController.Instance.menuHolder.GetCurrentMenu().Controller;

        Get<Button>(main, "settingButton").onClick.Invoke();
        Assert.Equal(50f, settings.sensitivitySlider.value);
        // GameTuning is the second steer child and density 1 is Medium at index 1. The graphics
        // toggle for Medium is on even though no sGraphic was saved.
        Assert.True(settings.steerTypeToggleGroup.transform.GetChild(1).GetComponent<Toggle>().isOn);
        Assert.True(settings.graphicToggleGroup.transform.Find("Toggle" + GameSettings.Medium).GetComponent<Toggle>().isOn);
        Assert.True(settings.trafficDensityToggle[1].isOn);

        // OnQualityChange is called directly, as the High toggle's handler would be. Escape then
        // closes the menu, and closing saves.
        settings.sensitivitySlider.value = 73.6f;
        settings.trafficDensityToggle[2].isOn = true;
        settings.steerLeftToggle.isOn = false;
        settings.OnQualityChange(GameSettings.High);
        Input.StandInSetKey(KeyCode.Escape, true);
        StandIn.RunFrames(2);

        Assert.False(settings.gameObject.activeSelf);
        // The sensitivity is stored as an int with the fraction dropped, so 73.6 becomes 73, not
        // 74. The player's steerSensitivity gets the same 73.
        Assert.Equal(73, PlayerPrefs.GetInt("sSensitivity"));
        Assert.Equal(2, PlayerPrefs.GetInt("sTrafficDensity"));
        Assert.Equal(0, PlayerPrefs.GetInt("sSteerLeft"));
        Assert.Equal(GameSettings.High, PlayerPrefs.GetInt("sGraphic"));
        // Going back also applies the High level to QualitySettings, not only to PlayerPrefs.
        Assert.Equal(GameSettings.High, QualitySettings.GetQualityLevel());
        Assert.Equal(73, gc.player.settings.steerSensitivity);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The resolution list shows the listed sizes plus the current one, selected; picking one sets
    /// it full screen while the camera keeps the native aspect.
    /// </summary>
    [Fact]
    public void ScreenResolutionChangerListsSizesAndKeepsTheNativeAspect()
    {
        StartGame(nameof(ScreenResolutionChangerListsSizesAndKeepsTheNativeAspect));
        // The changer is added inactive so its dropdown and sizes are set before it starts.
        ScreenResolutionChanger changer = Add<ScreenResolutionChanger>(TitleScreenController.Instance.menu.transform, "Resolution", false);
        Dropdown dropdown = Add<Dropdown>(changer.transform, "Dropdown");
        Set(changer, "screenResolutionsDropdown", dropdown);
        changer.screenResolutions.Add(new ScreenResolutionChanger.ScreenResolution { width = 1920, height = 1080 });
        changer.screenResolutions.Add(new ScreenResolutionChanger.ScreenResolution { width = 960, height = 540 });
        changer.gameObject.SetActive(true);
        StandIn.RunFrames(1);

        // The current 1280x720 screen is added after the two listed sizes and selected, at index
        // 2.
        Assert.Equal(new[] { "1920x1080", "960x540", "1280x720" }, dropdown.options.Select(o => o.text));
        Assert.Equal(2, dropdown.value);
        // Setting value raises onValueChanged, which applies 960x540 in full screen. The camera
        // aspect stays 1280/720, about 1.778 to three places, and 1280 is saved as NativeWidth.
        dropdown.value = 1;
        Assert.Equal(960, Screen.width);
        Assert.Equal(540, Screen.height);
        Assert.True(Screen.fullScreen);
        Assert.Equal(1280f / 720f, Camera.main.aspect, 3);
        Assert.Equal(1280f, PlayerPrefs.GetFloat("NativeWidth"));
    }

    /// <summary>
    /// The pause menu pauses the game while open, shows the plain exit outside a multiplayer room,
    /// hides the ad slot without ads, and closing it resumes the game.
    /// </summary>
    [Fact]
    public void PauseMenuPausesUntilClosed()
    {
        GameController gc = StartGame(nameof(PauseMenuPausesUntilClosed));
        // The pause menu is added inactive and only activated after every field is filled. The
        // exit button itself starts inactive, so seeing it active shows the menu chose it.
        RestMenuContainer pause = Add<RestMenuContainer>(TitleScreenController.Instance.menu.transform, "RestMenu", false);
        Transform t = pause.transform;
        pause.panel = Add<RectTransform>(t, "Panel");
        pause.panel.sizeDelta = new Vector2(300, 264.8f);
        pause.closeButton = Add<Button>(t, "Close");
        pause.backButton = Add<Button>(t, "Back");
        pause.settingButton = Add<Button>(t, "Setting");
        pause.exitButton = Add<Button>(t, "Exit", false);
        pause.exitMultiplayerButton = Add<Button>(t, "ExitMultiplayer");
        pause.floatUnitButton = Add<Button>(t, "FloatUnit");
        pause.reportLiveryButton = Add<Button>(t, "ReportLivery");
        pause.uiPositioner = Add<UIPositioner>(t, "Positioner");
        // The game is set running first, so opening the menu has a state to pause and closing it
        // has one to restore.
        gc.GameState = GameState.ON_GOING;

        pause.gameObject.SetActive(true);
        StandIn.RunFrames(1);
        Assert.Same(GameState.ON_PAUSED, gc.GameState);
        Assert.True(pause.exitButton.gameObject.activeSelf);
        // Outside a multiplayer room and without ads, the multiplayer exit, livery report and
        // float unit buttons are hidden. The panel shrinks from 264.8 to 200 high.
        Assert.False(pause.exitMultiplayerButton.gameObject.activeSelf || pause.reportLiveryButton.gameObject.activeSelf || pause.floatUnitButton.gameObject.activeSelf);
        Assert.Equal(200f, pause.panel.sizeDelta.y);

        // Closing hides the menu and brings back ON_GOING. Back() on that state still leads to
        // NOT_STARTED, the state StartGame left.
        pause.closeButton.onClick.Invoke();
        Assert.False(pause.gameObject.activeSelf);
        Assert.Same(GameState.ON_GOING, gc.GameState);
        Assert.Same(GameState.NOT_STARTED, gc.GameState.Back());
        Assert.Empty(Debug.Exceptions);
    }
}
