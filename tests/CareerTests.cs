using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        MainScene.Setup(dataPath);
        GameController gc = MainScene.Build();
        Assert.True(StandIn.RunUntil(() => gc.firstLoginExecuted, 600));
        StandIn.RunFrames(2);
        gc.gameMode = mode;
        // The popup prefab's button template: an image, a label and a layout element; its sprite bank holds the play
        // icon. Its button row stays active while the popup is hidden, so Setup finds the new buttons' labels.
        Popup popup = OpenPopup();
        popup.ButtonsParent.SetParent(popup.transform.parent, false);
        popup.ButtonTemplate.gameObject.AddComponent<Image>();
        popup.ButtonTemplate.gameObject.AddComponent<LayoutElement>();
        new GameObject("Text").AddComponent<Text>().transform.SetParent(popup.ButtonTemplate.transform, false);
        Sprite play = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
        play.name = "icon_play";
        popup.spriteBank = new[] { play };
        return gc;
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
}
