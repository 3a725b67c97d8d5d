using System;
using System.Collections.Generic;
using System.Linq;
using BusSimulator.BackendController;
using BusSimulator.Core;
using BusSimulator.UI;
using GreedyGame.Runtime;
using PlayFab.LocalServer;
using Tapdaq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestScene;

public class AdsAndDataTests
{
    /// <summary>
    /// The start on the test's own folder (deleted first unless <paramref name="keep"/>, as the
    /// same device starting again); prepare runs before the scene is built (server, prefs).
    /// </summary>
    static GameController Boot(string name, Action prepare = null, bool keep = false)
    {
        GameController gc = TestScene.Boot(name, prepare, !keep);
        StandIn.RunFrames(3);
        return gc;
    }

    /// <summary>
    /// The main-menu interstitial waits until the game was played tapdaq.delay times (counted once
    /// per run); then the ready ad shows when the full-screen loading ends, and closing it rewards.
    /// </summary>
    [Fact]
    public void MainMenuInterstitialWaitsForThePlayCountAndItsCloseRewards()
    {
        Boot(nameof(MainMenuInterstitialWaitsForThePlayCountAndItsCloseRewards), () => PlayerPrefs.SetInt("playCount", 1));
        AdManager.StandInMakeReady(TDAdType.TDAdTypeInterstitial, "main-menu");
        EventManager.TriggerEvent(new UIEvent.FullScreenLoadingFinished());
        EventManager.TriggerEvent(new UIEvent.FullScreenLoadingFinished());
        StandIn.RunFrames(2);
        Assert.Empty(AdManager.StandInShown);
        Assert.Equal(2, PlayerPrefs.GetInt("playCount"));

        Boot(nameof(MainMenuInterstitialWaitsForThePlayCountAndItsCloseRewards), () => PlayerPrefs.SetInt("playCount", 2));
        int rewarded = 0;
        Action reward = () => rewarded++;
        TapdaqController.OnRewarded += reward;
        try
        {
            AdManager.StandInMakeReady(TDAdType.TDAdTypeInterstitial, "main-menu");
            EventManager.TriggerEvent(new UIEvent.FullScreenLoadingFinished());
            StandIn.RunFrames(2);
            Assert.Equal("main-menu", AdManager.StandInShowing.tag);
            AdManager.StandInCloseAd(false);
            StandIn.RunFrames(2);
            Assert.Equal(1, rewarded);
            Assert.Single(AdManager.StandInShown);
        }
        finally
        {
            TapdaqController.OnRewarded -= reward;
        }
    }

    /// <summary>
    /// An ad that isn't ready is loaded instead of shown; a rewarded video rewards only when valid
    /// (else errors), an interstitial's close always rewards; the default-tag ones load again after
    /// closing. Area changes show an interstitial always, on even or on odd counts, or never.
    /// </summary>
    [Fact]
    public void AdsRewardAValidVideoOrAnyClosedInterstitialAndLoadAgain()
    {
        Boot(nameof(AdsRewardAValidVideoOrAnyClosedInterstitialAndLoadAgain));
        var events = new List<string>();
        TapdaqController.AdEvent notAvailable = e => events.Add("no " + e.adType);
        TapdaqController.AdEvent displayed = e => events.Add("shown " + e.adType);
        Action rewarded = () => events.Add("rewarded"), error = () => events.Add("error");
        TapdaqController.AdNotAvailable += notAvailable;
        TapdaqController.AdDidDisplay += displayed;
        TapdaqController.OnRewarded += rewarded;
        TapdaqController.OnError += error;
        try
        {
            void Watch(TDAdType type, bool valid)
            {
                TapdaqController.ShowAd(type);
                StandIn.RunFrames(1);
                AdManager.StandInCloseAd(valid);
                StandIn.RunFrames(2);
            }
            TapdaqController.ShowAd(TDAdType.TDAdTypeRewardedVideo);
            StandIn.RunFrames(2);
            Assert.Equal(new[] { "no TDAdTypeRewardedVideo" }, events);
            AdManager.StandInMakeReady(TDAdType.TDAdTypeRewardedVideo);
            Watch(TDAdType.TDAdTypeRewardedVideo, false);
            AdManager.StandInMakeReady(TDAdType.TDAdTypeRewardedVideo);
            Watch(TDAdType.TDAdTypeRewardedVideo, true);
            AdManager.StandInMakeReady(TDAdType.TDAdTypeInterstitial);
            Watch(TDAdType.TDAdTypeInterstitial, false);
            Assert.Equal(new[]
            {
                "no TDAdTypeRewardedVideo",
                "shown TDAdTypeRewardedVideo", "error", "no TDAdTypeRewardedVideo",
                "shown TDAdTypeRewardedVideo", "rewarded", "no TDAdTypeRewardedVideo",
                "shown TDAdTypeInterstitial", "rewarded", "no TDAdTypeInterstitial",
            }, events);
        }
        finally
        {
            TapdaqController.AdNotAvailable -= notAvailable;
            TapdaqController.AdDidDisplay -= displayed;
            TapdaqController.OnRewarded -= rewarded;
            TapdaqController.OnError -= error;
        }

        string Shows(AdSetting.LoadAdsMode mode) => string.Concat(Enumerable.Range(0, 4).Select(count => TapdaqController.ShouldShowAd(mode, count) ? "x" : "-"));
        Assert.Equal("xxxx", Shows(AdSetting.LoadAdsMode.Always));
        Assert.Equal("x-x-", Shows(AdSetting.LoadAdsMode.Even));
        Assert.Equal("-x-x", Shows(AdSetting.LoadAdsMode.Odd));
        Assert.Equal("----", Shows(AdSetting.LoadAdsMode.Disable));
    }

    /// <summary>
    /// A roadside board of the area's "Iklan" group shows its direct board until a campaign brands
    /// it, then its ad board with the branded texture; the bus passing it shows the HUD float unit
    /// (branded, opening the engagement window) and hides it triggerDelay seconds after leaving.
    /// </summary>
    [Fact]
    public void RoadsideBoardsShowTheBrandAndTheHudFloatUnitNearThem()
    {
        GameController gc = Boot(nameof(RoadsideBoardsShowTheBrandAndTheHudFloatUnitNearThem));
        GreedyManager greedy = gc.greedyManager;
        GreedyGameAgent agent = GreedyGameAgent.Instance;
        greedy.transparentTexture = new Texture2D(1, 1);
        greedy.unitDataLookup[StringManager.GGHUDFloat] = "unit-hud";   // the scene's unit list
        Texture2D hudBrand = new Texture2D(2, 2), boardBrand = new Texture2D(4, 4);
        agent.StandInBrand("unit-hud", hudBrand);
        agent.StandInMakeAvailable("campaign-1");
        StandIn.RunFrames(1);
        Assert.True(greedy.isGreedyAdsAvailable);

        // The UIController prefab's controller rig (UIController.Start picks it up once the bus is in).
        GameObject ui = new GameObject("UIController");
        ui.SetActive(false);
        gc.uiController = ui.AddComponent<UIController>();
        GameObject rig = new GameObject("ControllerRig");
        rig.SetActive(false);
        HUDController hud = rig.AddComponent<HUDController>();
        Wire(rig);
        RawImage floatImage = hud.floatUnitButton.gameObject.AddComponent<RawImage>();
        Set(gc.uiController, "_carInput", hud);
        rig.SetActive(true);

        // The area's board group and the bus's ad sensor.
        GameObject group = new GameObject("Iklan");
        group.AddComponent<qb_Group>().groupName = "Iklan";
        GameObject boardObject = new GameObject("Board");
        boardObject.SetActive(false);
        boardObject.tag = "AdsModel";
        boardObject.transform.SetParent(group.transform, false);
        GreedyObject board = boardObject.AddComponent<GreedyObject>();
        board.id = "unit-board";
        board.directBoard = new GameObject("Direct");
        board.admobBoard = new GameObject("Admob");
        board.admobBoard.SetActive(false);
        Material boardMaterial = new Material((Shader)null);
        board.admobBoard.AddComponent<MeshRenderer>().sharedMaterials = new[] { boardMaterial };
        foreach (GameObject part in new[] { board.directBoard, board.admobBoard }) part.transform.SetParent(boardObject.transform, false);
        GameObject zone = new GameObject("Zone");
        zone.transform.SetParent(boardObject.transform, false);
        Collider zoneCollider = zone.AddComponent<BoxCollider>();
        boardObject.SetActive(true);
        GameObject sensor = new GameObject("AdTrigger");
        sensor.AddComponent<BoxCollider>();
        sensor.AddComponent<GreedyNativeTrigger>();

        greedy.SetupNativeObjectForAdmob();
        StandIn.RunFrames(2);
        Assert.Same(hudBrand, floatImage.texture);
        Assert.False(board.active);
        Assert.True(board.directBoard.activeSelf);
        sensor.SendMessage("OnTriggerEnter", zoneCollider);
        Assert.False(hud.floatUnitButton.gameObject.activeSelf);

        agent.StandInBrand("unit-board", boardBrand);
        StandIn.RunFrames(1);
        Assert.Same(boardBrand, boardMaterial.GetTexture("_MainTex"));
        Assert.True(board.active);
        Assert.True(board.admobBoard.activeSelf);
        Assert.False(board.directBoard.activeSelf);

        sensor.SendMessage("OnTriggerEnter", zoneCollider);
        Assert.True(hud.floatUnitButton.gameObject.activeSelf);
        hud.floatUnitButton.onClick.Invoke();
        Assert.Equal(new[] { "unit-hud" }, agent.StandInEngagements);
        sensor.SendMessage("OnTriggerExit", zoneCollider);
        StandIn.RunSeconds(gc.database.adSetting.greedygame.triggerDelay - 0.5f);
        Assert.True(hud.floatUnitButton.gameObject.activeSelf);
        StandIn.RunSeconds(1f);
        Assert.False(hud.floatUnitButton.gameObject.activeSelf);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The paid services charge the server and answer Success while the money lasts, OutOfMoney
    /// when it is short, Error when the game is closed, and after each answer the player's money
    /// and the header show what the server holds; crane and repair answer only while the gameplay
    /// listeners are on.
    /// </summary>
    [Fact]
    public void PaidServicesChargeTheServerOnlyWhenTheMoneyIsEnough()
    {
        GameController gc = Boot(nameof(PaidServicesChargeTheServerOnlyWhenTheMoneyIsEnough));
        ServerAccount account = PlayFabServer.CurrentPlayer;
        Text money = Get<Text>(TitleScreenController.Instance.menu.GetComponentInChildren<HeaderMenu>(true), "playerMoney");
        var results = new List<TransactionResult>();
        void Pay<T>(T e) where T : GameEvent
        {
            int before = results.Count;
            EventManager.TriggerEvent(e);
            StandIn.RunFrames(6);
            if (results.Count > before) Assert.Equal(("Rp. " + account.Balance("RP").ToString("#,##0"), account.Balance("RP")), (money.text, (int)gc.player.cash));
        }

        Pay(new GameplayEvent.RepairBus(results.Add, null));
        gc.backendListener.AddGameplayEventListener();
        Pay(new GameplayEvent.CustomLivery(results.Add, null));
        Pay(new GameplayEvent.CraneService(results.Add, null));
        Pay(new GameplayEvent.RepairBus(results.Add, null));
        Pay(new GameplayEvent.PlayMultiplayerConvoy(results.Add, null));
        Pay(new GameplayEvent.CustomHorn(results.Add, null));
        account.SetCurrency("RP", 10000);
        Pay(new GameplayEvent.PlayMultiplayerLodger(results.Add, null));
        gc.lastGameStatus.MaintenanceMode = true;
        Pay(new GameplayEvent.CustomLivery(results.Add, null));
        Assert.Equal(GameController.Instance.GetLanguage("maintenance_msg"), ThePopup.MessageText.text);
        gc.lastGameStatus.MaintenanceMode = false;
        gc.backendListener.RemoveGameplayEventListener();
        Pay(new GameplayEvent.CraneService(results.Add, null));

        Assert.Equal(new[] { TransactionResult.Success, TransactionResult.Success, TransactionResult.Success, TransactionResult.Success, TransactionResult.OutOfMoney, TransactionResult.Success, TransactionResult.Error }, results);

        // The player pays for a livery while the server's transaction data is not JSON: the script fails, so the error callback answers, not out of money.
        PlayFabServer.Data.TitleData["transactionType"] = "transaction: misconfigured";
        gc.backendListener.AddGameplayEventListener();
        bool failed = false;
        Pay(new GameplayEvent.CustomLivery(results.Add, () => failed = true));
        Assert.True(failed);
        Assert.Equal(7, results.Count);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The player saved through the server (selected bus) comes back on the next load with the
    /// bus's accessories the server holds; a currency reset gives the starting money back.
    /// </summary>
    [Fact]
    public void SavedPlayerComesBackFromTheServerAndCurrencyResets()
    {
        GameController gc = Boot(nameof(SavedPlayerComesBackFromTheServerAndCurrencyResets));
        ServerAccount account = PlayFabServer.CurrentPlayer;
        PlayFabServer.Grant(account, "bus-main", "bus03");
        account.SetData("BUSSID_Accessories_bus03", "[\"acc-1\"]");
        gc.player.selectedBusID = "bus03";
        bool saved = false, loaded = false, reset = false;
        EventManager.TriggerEvent(new BackendEvent.SavePlayerData(gc.player, () => saved = true, null));
        Assert.True(StandIn.RunUntil(() => saved, 100));
        Assert.Equal("bus03", account.GetData("BUSSID_SelectedBusId"));

        EventManager.TriggerEvent(new BackendEvent.LoadPlayerData(() => loaded = true, null));
        Assert.True(StandIn.RunUntil(() => loaded, 100));
        Assert.Equal("bus03", gc.player.selectedBusID);
        Assert.Equal("bus03", PlayerPrefs.GetString("busId"));
        Assert.Equal(new[] { "acc-1" }, gc.player.busAccessory.GetBusAccessoryModel("bus03").purchaseIDs);

        account.SetCurrency("RP", 7);
        account.SetCurrency("GD", 0);
        gc.player.ResetCurrency(() => reset = true, null);
        Assert.True(StandIn.RunUntil(() => reset, 100));
        Assert.Equal(100000, account.Balance("RP"));
        Assert.Equal(5, account.Balance("GD"));
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The server's title data fills the database (prices, fuels, rewards, links, ad setting, game
    /// config, accessory prices); what it caches serves the next start offline, and an offline
    /// start with no cache asks to log in.
    /// </summary>
    [Fact]
    public void TitleDataFillsTheDatabaseAndItsCacheServesAnOfflineStart()
    {
        string name = nameof(TitleDataFillsTheDatabaseAndItsCacheServesAnOfflineStart);
        GameController gc = Boot(name, () =>
        {
            Dictionary<string, string> t = PlayFabServer.Data.TitleData;
            t["transactionType"] = "{\"transaction\":[{\"TransactionID\":\"CustomLivery\",\"Currency\":\"gold\",\"Value\":3}]}";
            t["fuels"] = "{\"fuels\":[{\"id\":\"solar\",\"price\":100.0},{\"id\":\"pertamax\",\"price\":150.0}]}";
            t["adSetting"] = t["adSetting"].Replace("\"delay\":2", "\"delay\":4");
            t["accessoryPrice"] = t["accessoryPrice"].Replace("25000", "30000");
            t["gameConfig"] = t["gameConfig"].Replace("\"maxPlayer\":8", "\"maxPlayer\":6");
        });
        void AssertCachedData()
        {
            Assert.Equal(CurrencyType.gold, Database.GetTransactionData("CustomLivery").Currency);
            Assert.Equal(3, Database.GetTransactionData("CustomLivery").Value);
            Assert.Null(Database.GetTransactionData("TollFee"));
            Assert.Equal(150f, Database.GetFuel("pertamax").price);
            Assert.Equal(CurrencyType.gold, Database.GetReward(3).type);
            Assert.Equal("local-tapdaq", Database.GetSDKKey("Tapdaq").SDKID);
            Assert.Equal("http://127.0.0.1:8090/links/twitter", Database.GetExternalLink("Twitter").BrowserLink);
            Assert.Equal(4, gc.database.adSetting.tapdaq.delay);
            Assert.Equal("bus02-default", Database.GetBus("bus02").defaultLivery);
        }
        AssertCachedData();
        Assert.Equal(30000, gc.database.accessoryList.accessoryPrice.priceList.Single(p => p.id == "acc-price-2").value);
        Assert.Equal(6, gc.database.gameConfig.multiplayer.maxPlayer);
        Assert.Equal(25000, gc.database.GetFare("cikampek", "bandung"));
        Assert.Equal(2, Database.bonusMultiplier);
        Application.Quit();

        gc = Boot(name, () => PlayerPrefs.SetString("CustomDeviceID", ""), keep: true);
        AssertCachedData();
        Assert.False(ThePopup.gameObject.activeSelf);

        Boot(name, () =>
        {
            PlayerPrefs.SetString("CustomDeviceID", "");
            PlayerPrefs.SetInt("cash", 1000);
            PlayerPrefs.SetInt("gold", 0);
            PlayerPrefs.SetString("busId", "bus01");
        });
        Assert.True(ThePopup.gameObject.activeSelf);
        Assert.Equal(GameController.Instance.GetLanguage("offline_datanotcomplete_message"), ThePopup.MessageText.text);
    }

    /// <summary>
    /// The shop loads the catalog once and the store on every load, marking the buses the player owns.
    /// </summary>
    [Fact]
    public void ShopLoadsTheCatalogOnceAndTheStoreEachTime()
    {
        GameController gc = Boot(nameof(ShopLoadsTheCatalogOnceAndTheStoreEachTime));
        var catalogLoads = new List<Database.ShopCatalogResult>();
        bool LoadShop()
        {
            bool done = false;
            gc.database.LoadShop(() => done = true, (result, items) => catalogLoads.Add(result), e => { }, items => { }, e => { });
            return StandIn.RunUntil(() => done, 100);
        }
        Assert.True(LoadShop());
        PlayFabServer.Data.Stores["bus"].Store.Single(i => i.ItemId == "bus02").VirtualCurrencyPrices["RP"] = 120000;
        Assert.True(LoadShop());

        Assert.Equal(new[] { Database.ShopCatalogResult.LOADED_NEW, Database.ShopCatalogResult.LOADED_CACHED }, catalogLoads);
        Assert.Equal(120000u, gc.database.GetBusModel("bus02").VirtualCurrencyPrices["RP"]);
        Assert.True(gc.database.GetBusModel("bus01").IsInInventory);
        Assert.False(gc.database.GetBusModel("bus02").IsInInventory);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The editor's JSON tool writes rewards, transactions and links in the form the database
    /// reads from title data.
    /// </summary>
    [Fact]
    public void JsonDatabaseWritesTitleDataTheDatabaseReads()
    {
        Boot(nameof(JsonDatabaseWritesTitleDataTheDatabaseReads), () =>
        {
            JsonDatabase tool = new GameObject("JsonDatabase").AddComponent<JsonDatabase>();
            tool.rewardData = new[] { new Reward { id = 1, type = CurrencyType.gold, value = 9 } };
            tool.transactions = new[] { new Transaction { TransactionID = "CustomHorn", Currency = CurrencyType.money, Value = 40000 } };
            tool.externalLinks = new[] { new ExternalLink { Name = "Facebook", BrowserLink = "http://127.0.0.1:8090/fb" } };
            tool.ConvertRewardToJson(false);
            PlayFabServer.Data.TitleData["rewards"] = tool.JsonData;
            tool.ConvertTransactionDataToJson(false);
            PlayFabServer.Data.TitleData["transactionType"] = tool.JsonData;
            tool.ConvertLinkDataToJson(false);
            PlayFabServer.Data.TitleData["externalLink"] = tool.JsonData;
        });
        Assert.Equal(9, Database.GetReward(1).value);
        Assert.Equal(40000, Database.GetTransactionData("CustomHorn").Value);
        Assert.Equal("http://127.0.0.1:8090/fb", Database.GetExternalLink("Facebook").BrowserLink);
        Assert.Empty(Debug.Exceptions);
    }
}
