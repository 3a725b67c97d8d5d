using System.Linq;
using BusSimulator.BackendController;
using BusSimulator.Core;
using BusSimulator.Menu;
using PlayFab.LocalServer;
using UnityEngine;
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
}
