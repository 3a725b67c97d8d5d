using System.Linq;
using BusSimulator.BackendController;
using BusSimulator.Menu;
using PlayFab.LocalServer;
using UnityEngine;
using Xunit;

public class StartTests
{
    /// <summary>
    /// The start as the host runs it: sign-in by device id creates the account, the player's data
    /// comes from the server, and the main menu is the open menu.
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
        MenuModel menu = TitleScreenController.Instance.menuHolder.GetCurrentMenu();
        Assert.Equal("MainMenu", menu.Id);
        Assert.True(menu.Controller.gameObject.activeInHierarchy);
        Assert.Empty(Debug.Exceptions);
    }
}
