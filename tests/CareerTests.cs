using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BusSimulator.Menu;
using Tapdaq;
using BusSimulator.Modules;
using Host;
using PlayFab.LocalServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CareerTests
{
    /// <summary>Starts the engine on the test's own folder, signs in and returns the game controller in the given mode.</summary>
    static GameController SignIn(string name, GameMode mode)
    {
        string dataPath = Path.Combine(Path.GetTempPath(), "bus-tests", name);
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        // The event hub is static: listeners of an earlier test's destroyed objects would answer this test's events.
        EventManager.RemoveAllListeners();
        MainScene.Setup(dataPath);
        GameController gc = MainScene.Build();
        Assert.True(StandIn.RunUntil(() => gc.firstLoginExecuted, 600));
        StandIn.RunFrames(2);
        gc.gameMode = mode;
        // The popup prefab's button template: an image, a label and a layout element; its sprite bank holds the play icon.
        Popup popup = OpenPopup();
        popup.ButtonTemplate.gameObject.AddComponent<Image>();
        popup.ButtonTemplate.gameObject.AddComponent<LayoutElement>();
        new GameObject("Text").AddComponent<Text>().transform.SetParent(popup.ButtonTemplate.transform, false);
        Sprite play = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
        play.name = "icon_play";
        popup.spriteBank = new[] { play };
        return gc;
    }

    /// <summary>Gives the object's empty engine and UI references objects of their own, as the scene's inspector does (the host's wiring).</summary>
    static void Wire(GameObject owner)
    {
        typeof(MainScene).GetMethod("WireEngineFields", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { owner });
    }

    /// <summary>A component on a new object, wired as the scene would (under a parent, if given), inactive until activate.</summary>
    static T Make<T>(string name, Transform parent = null, bool activate = true) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        T component = go.AddComponent<T>();
        Wire(go);
        go.SetActive(activate);
        return component;
    }

    static Popup OpenPopup()
    {
        return UnityEngine.Object.FindObjectOfType<PopupListener>().Popup;
    }

    /// <summary>Taps the open popup's button whose label starts with the given text.</summary>
    static void Tap(string label)
    {
        Popup popup = OpenPopup();
        Assert.True(popup.gameObject.activeSelf, string.Join("\n", Debug.Exceptions));
        Button button = popup.ButtonsParent.GetComponentsInChildren<Button>().First(b => b.gameObject.activeSelf && b.GetComponentInChildren<Text>().text.StartsWith(label));
        button.onClick.Invoke();
        StandIn.RunFrames(2);
    }

    static int Stamina(ServerAccount account)
    {
        KeyValuePair<int, DateTime> token;
        return account.TimeTokens.TryGetValue("stamina", out token) ? token.Key : PlayFabServer.Data.TimeTokens["stamina"].Max;
    }

    /// <summary>
    /// A new career run spends one stamina on the server, stores the run's career token and loads the
    /// "Gameplay" scene; with no stamina left the run does not start and the player sees why.
    /// </summary>
    [Fact]
    public void CareerStartSpendsStaminaKeepsTheTokenAndLoadsGameplay()
    {
        GameController gc = SignIn(nameof(CareerStartSpendsStaminaKeepsTheTokenAndLoadsGameplay), GameMode.CAREER_MODE);
        ServerAccount account = PlayFabServer.CurrentPlayer;
        string loaded = null;
        SceneManager.sceneLoaded += (scene, mode) => loaded = scene.name;
        int started = 0, failed = 0;

        account.TimeTokens["stamina"] = new KeyValuePair<int, DateTime>(0, PlayFabServer.Now());
        TitleScreenController.Instance.StartCareerMode(false, () => started++, () => failed++);
        StandIn.RunFrames(10);
        Assert.Equal((0, 1), (started, failed));
        Assert.Equal(string.Empty, account.CareerToken);
        Assert.Equal(gc.GetLanguage("popuptitle_narikfailstaminarunout"), OpenPopup().MessageText.text);
        Tap(gc.GetLanguage("popup_ok"));

        account.TimeTokens["stamina"] = new KeyValuePair<int, DateTime>(3, PlayFabServer.Now());
        TitleScreenController.Instance.StartCareerMode(false, () => started++, () => failed++);
        Assert.True(StandIn.RunUntil(() => loaded != null, 120));

        Assert.Equal((1, 1), (started, failed));
        Assert.Equal(2, Stamina(account));
        Assert.False(string.IsNullOrEmpty(account.CareerToken));
        Assert.Equal(account.CareerToken, (string)GameMode.CAREER_MODE.LastPassengerData.careerToken);
        Assert.Equal("Gameplay", loaded);
    }

    /// <summary>
    /// A side job: the player watches a rewarded video to the end and the day's next reward (title data) is paid on
    /// the server and shown in the player's money; an unready ad offers a retry and pays nothing.
    /// </summary>
    [Fact]
    public void SideJobPaysTheNextRewardAfterTheVideo()
    {
        GameController gc = SignIn(nameof(SideJobPaysTheNextRewardAfterTheVideo), GameMode.CAREER_MODE);
        ServerAccount account = PlayFabServer.CurrentPlayer;
        int cash = account.Balance("RP");
        MenusHolder holder = TitleScreenController.Instance.menuHolder;
        SideJobsDialog dialog = Make<SideJobsDialog>("SideJobMenu", holder.transform, false);
        dialog.MenuId = "SideJobMenu";
        dialog.Header = UnityEngine.Object.FindObjectOfType<HeaderMenu>();
        // The scene holds the side-job menu from the start: the holder registers it as its Awake does.
        typeof(MenusHolder).GetMethod("PopulateMenus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(holder, new object[] { new[] { new MenuModel { Id = dialog.MenuId, Controller = dialog } } });
        holder.Goto("SideJobMenu");
        StandIn.RunFrames(5);
        Assert.True(dialog.gameObject.activeSelf, string.Join("\n", Debug.Exceptions));
        Assert.Equal("5", dialog.CeperanTersediaText.text);
        Assert.Equal("Rp. 5,000", dialog.UpahValueText.text);

        dialog.DoSideJob();
        StandIn.RunFrames(5);
        Assert.Equal("Can't load ad", OpenPopup().MessageText.text);
        Tap("Close");
        Assert.Equal(cash, account.Balance("RP"));

        holder.Goto("SideJobMenu");
        StandIn.RunFrames(5);
        AdManager.StandInMakeReady(TDAdType.TDAdTypeRewardedVideo);
        dialog.DoSideJob();
        StandIn.RunFrames(3);
        AdManager.StandInCloseAd(true);
        StandIn.RunFrames(10);
        Assert.Equal(cash + 5000, account.Balance("RP"));
        Assert.Equal(cash + 5000, (int)gc.player.cash);
        Assert.Equal(1, account.SideJobsDone);
        Assert.Equal(gc.GetLanguage("sidejob_rewardprocess_success"), OpenPopup().MessageText.text);
    }
}
