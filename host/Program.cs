using System;
using BusSimulator.BackendController;
using BusSimulator.Menu;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// The start: sets up the stand-in engine, creates what the main scene would hold, runs
    /// frames until the start is over and prints what the player sees.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataPath = MainScene.Setup();
            LiveryStandIn.LiveryServer.Start();
            GameController gameController = MainScene.Build();

            bool started = StandIn.RunUntil(() => gameController.firstLoginExecuted || Object.FindObjectOfType<Popup>() != null, 60 * 60);
            StandIn.RunFrames(5);

            Console.WriteLine("data folder: " + dataPath);
            Console.WriteLine("signed in: " + (PlayFab.PlayFabClientAPI.IsClientLoggedIn() ? "yes" : "no"));
            if (PlayFab.PlayFabClientAPI.IsClientLoggedIn())
            {
                Console.WriteLine("player: " + AccountController.Instance.PlayerName + " (PlayFab id " + AccountController.Instance.PlayFabID + ")");
            }
            Console.WriteLine("cash: " + (int)gameController.player.cash + ", gold: " + (int)gameController.player.gold);
            Console.WriteLine("selected bus: " + gameController.player.selectedBusID);
            MenuModel menu = TitleScreenController.Instance.menuHolder.GetCurrentMenu();
            Console.WriteLine("menu shown: " + (menu != null ? menu.Id : "none"));
            Popup popup = Object.FindObjectOfType<Popup>();
            if (popup != null)
            {
                Console.WriteLine("popup: " + popup.TitleText.text + ": " + popup.MessageText.text);
            }
            // The run ends as the player quitting: the engine writes PlayerPrefs.
            Application.Quit();
            LiveryStandIn.LiveryServer.Stop();
            return started ? 0 : 1;
        }
    }
}
