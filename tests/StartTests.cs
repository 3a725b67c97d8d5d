using System.Linq;
using BusSimulator.BackendController;
using BusSimulator.Core;
using BusSimulator.Menu;
using BusSimulator.Modules;
using BusSimulator.Vehicle;
using PlayFab.LocalServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    /// <summary>
    /// The start as the host runs it: sign-in by device id creates the account, the player's data
    /// comes from the server (its stamina from the server's time token), and the main menu is the open menu.
    /// </summary>
    [Fact]
    public void StartSignsInLoadsThePlayerAndShowsTheMainMenu()
    {
        GameController gameController = TestScene.Boot(nameof(StartSignsInLoadsThePlayerAndShowsTheMainMenu));
        StandIn.RunFrames(2);

        ServerAccount account = PlayFabServer.CurrentPlayer;
        Assert.Equal(account.PlayFabId, AccountController.Instance.PlayFabID);
        Assert.Equal(account.Balance("RP"), (int)gameController.player.cash);
        Assert.Equal(account.Balance("GD"), (int)gameController.player.gold);
        Assert.True(account.Balance("RP") > 0);
        Assert.Equal(account.Inventory.Select(i => i.ItemId), gameController.player.inventory.Select(i => i.ItemId));
        Assert.Contains(gameController.player.selectedBusID, account.Inventory.Select(i => i.ItemId));
        ServerData.TimeTokenSetting stamina = PlayFabServer.Data.TimeTokens[TimeTokenIds.STAMINA];
        Player player = gameController.player;
        Assert.Equal((stamina.Max, stamina.Max, stamina.RechargeSeconds, 0), (player.Stamina, player.MaxStaminaRecharge, player.StaminaRechargeRate, player.SecondsToRecharge));
        MenuModel menu = TitleScreenController.Instance.menuHolder.GetCurrentMenu();
        Assert.Equal("MainMenu", menu.Id);
        Assert.True(menu.Controller.gameObject.activeInHierarchy);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// A second start on the same device finds what the first left: the account (its PlayFab id,
    /// the name set in the profile menu as the server holds it, the money left after a custom
    /// horn), the settings changed in the settings menu, and the trip left with the game closed,
    /// which continues where the bus was, with the saved fuel and rain schedule.
    /// </summary>
    [Fact]
    public void ASecondStartFindsTheAccountTheSettingsAndTheSavedTrip()
    {
        string name = nameof(ASecondStartFindsTheAccountTheSettingsAndTheSavedTrip);
        GameController gc = RouteTests.StartDriving(name, atRouteMap: () =>
        {
            ProfileMenu profile = TestScene.Add<ProfileMenu>("ProfileMenu");
            profile.gameObject.SetActive(true);
            profile.PlayerNameInputField.text = "Sari";
            profile.SavePlayerName();
            EventManager.TriggerEvent(new GameplayEvent.CustomHorn(result => { }, null));
            SettingsMenu settings = MenuTests.AddSettings(TitleScreenController.Instance.menuHolder.transform);
            settings.gameObject.SetActive(true);
            settings.sensitivitySlider.value = 73;
            settings.gameObject.SetActive(false);
            StandIn.RunFrames(10);
        });
        string playFabId = AccountController.Instance.PlayFabID;
        int cash = (int)gc.player.cash;
        Assert.True(cash < 100000);
        gc.playerBus.GetComponent<MachineController>().SetFuel(42f);
        float timeToRain = gc.todController.rainManager.GetComponent<RainGenerator>().timeToRain = 321f;
        gc.playerBus.transform.position = new Vector3(3, 0, 40);
        gc.uiController.ExitGame();
        StandIn.RunFrames(2);
        Application.Quit();

        RouteTests.StartAtRouteMap(name, false);
        gc = GameController.Instance;
        Assert.Equal(playFabId, AccountController.Instance.PlayFabID);
        Assert.Equal("Sari", gc.userAccountInfo.TitleInfo.DisplayName);
        Assert.Equal(cash, (int)gc.player.cash);
        Assert.Equal(73, gc.player.settings.steerSensitivity);
        Popup popup = TestScene.ThePopup;
        Assert.Equal("You have an unfinished trip. Continue it?", popup.MessageText.text);
        RouteTests.RegisterGameplayPrefabs(gc);
        SceneManager.sceneLoaded += RouteTests.BuildScene;
        popup.ButtonsParent.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text == "Continue").onClick.Invoke();
        Assert.True(StandIn.RunUntil(() => gc.GameState == GameState.ON_GOING && gc.sceneController != null && !gc.sceneController.IsLoading, 1200));

        Assert.True(Vector3.Distance(new Vector3(3, 0, 40), gc.playerBus.transform.position) < 0.01f, gc.playerBus.transform.position.ToString());
        Assert.Equal(42f, (float)gc.playerBus.GetComponent<MachineController>().FuelLevel, 3);
        Assert.Equal(timeToRain, gc.todController.rainManager.GetComponent<RainGenerator>().timeToRain);
        RouteTests.AssertNoRouteFaults();
    }
}
