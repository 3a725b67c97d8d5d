using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using BusSimulator.BackendController;
using BusSimulator.CustomEVP;
using BusSimulator.Menu;
using BusSimulator.Modules;
using BusSimulator.Modules.LiveryReporter;
using BusSimulator.Vehicle;
using PlayfabPhotonChat;
using PlayFab.LocalServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static MultiplayerTests;
using static TestScene;

public class MultiplayerMenuTests
{
    /// <summary>
    /// In a gameplay scene a rival's bus shows the livery it keeps on the livery server; the pause
    /// menu's reporter lists it, the player picks reasons and sends the report, the report server
    /// stores it, and the rival's bus goes back to its default livery.
    /// </summary>
    [Fact]
    public async System.Threading.Tasks.Task ReportedLiveryIsStoredOnTheServerAndHiddenOnTheRivalsBus()
    {
        GameController game = Boot(nameof(ReportedLiveryIsStoredOnTheServerAndHiddenOnTheRivalsBus));
        BOMultiplayerAuth auth = BuildMultiplayer();
        BOGameObjectHandler.Instance.loadedScenes.Clear();
        new GameObject("BussidAPI").AddComponent<BussidAPI>().account = AccountController.Instance;
        RegisterRemoteBus("bus02");
        var popups = ListenPopups();
        ServerAccount rivalAccount = PlayFabServer.CreateAccount("rival-device");
        rivalAccount.SessionTicket = "rival-session";
        LiveryStandIn.LiveryServer.Start();
        try
        {
            // The rival's own client uploaded its livery.
            using (var http = new HttpClient())
            using (var form = new MultipartFormDataContent())
            {
                form.Add(new StringContent("rival-session"), "session");
                form.Add(new ByteArrayContent(new Texture2D(64, 32).EncodeToPNG()), "file", "livery.png");
                Assert.True((await http.PostAsync("http://127.0.0.1:8090/livery/upload", form)).IsSuccessStatusCode);
            }
            JoinRemoteRoom(auth);
            PhotonPlayer rival = PhotonStandIn.AddRemotePlayer("Rival", rivalAccount.PlayFabId);
            PhotonStandIn.SendRpc(rival, 2, "SpawnOnNetwork", "bus02", Vector3.zero, Quaternion.identity, rival.ID * 1000 + 1, "{}", rival);
            StandIn.RunFrames(2);
            NetworkCar rivalCar = BOGameObjectHandler.Instance.GetNetworkCar(rivalAccount.PlayFabId);
            BusTexture rivalBody = rivalCar.GetComponentInChildren<BusTexture>();
            Assert.True(rivalCar.isLiveryDefault);
            Assert.True(WaitHttp(() => !rivalCar.isLiveryDefault));
            Assert.Equal(64, rivalBody.ShownTexture.width);

            LiveryReporterMenu reporter = BuildLiveryReporter(game);
            EventManager.TriggerEvent(new UIEvent.ShowLiveryReporter());
            StandIn.RunFrames(2);
            Assert.True(reporter.gameObject.activeSelf);
            LiveryItem row = reporter.GetComponentsInChildren<LiveryItem>().Single();
            Assert.Equal("Rival", Get<Text>(row, "nickNameText").text);
            Get<Button>(row, "reportButton").onClick.Invoke();
            RecyclingListController reasons = Get<RecyclingListController>(reporter, "reasonList");
            RecyclingButton[] reasonRows = reasons.GetComponentsInChildren<RecyclingButton>();
            Assert.Equal(game.database.reportReasons.Select(r => r.text), reasonRows.Select(r => r.Model.Label));
            reasonRows[1].GetComponent<Button>().onClick.Invoke();
            reasonRows[0].GetComponent<Button>().onClick.Invoke();
            Get<Button>(reporter, "sendReportButton").onClick.Invoke();

            Assert.True(WaitHttp(() => !reporter.gameObject.activeSelf));
            LiveryStandIn.LiveryServer.LiveryReport report = LiveryStandIn.LiveryServer.Reports.Single();
            Assert.Equal(rivalAccount.PlayFabId, report.PlayFabId);
            Assert.Equal("Rival", report.DisplayName);
            Assert.Equal(PlayFabServer.CurrentPlayer.PlayFabId, report.Reporter);
            Assert.Equal(game.database.reportReasons[1].text + "," + game.database.reportReasons[0].text, report.Reason);
            Assert.Contains(game.GetLanguage("multiplayer_popup_title_report"), popups);
            Assert.True(rivalCar.isLiveryDefault);
            Assert.NotEqual(64, rivalBody.ShownTexture.width);
            Assert.Contains(rivalAccount.PlayFabId, BOGameObjectHandler.Instance.reportedLiveryPhotonUserIds);
            Assert.Empty(Debug.Exceptions);
        }
        finally
        {
            LiveryStandIn.LiveryServer.Stop();
        }
    }

    /// <summary>
    /// The room's chat, spawned from its prefab and connected: RPC chat sends the player's text to
    /// the room and shows everyone's rows (the oldest dropped past the maximum) with a peek on the
    /// chat button, which opens the chat; Photon Chat joins the room's channel, shows the others'
    /// messages beside the floating button, whose quick reply publishes to the channel.
    /// </summary>
    [Fact]
    public void ChatSendsAndShowsMessagesOverRpcAndPhotonChat()
    {
        GameController game = Boot(nameof(ChatSendsAndShowsMessagesOverRpcAndPhotonChat));
        PhotonPlayer host = JoinRemoteRoom(BuildMultiplayer());
        string Json(string user, string text) => JsonUtility.ToJson(new ChatController.Message { username = user, text = text });
        string[] Rows(ChatController c) => c.GetComponentsInChildren<MessageItem>().Select(m => Get<TMPro.TextMeshProUGUI>(m, "MessageText").text).ToArray();

        ChatButton button = Add<ChatButton>("ChatButton");
        button.gameObject.AddComponent<Button>();
        ChatController chat = SpawnChat(ChatSpawner.ChatSystem.RPCChat, button);
        Assert.True(button.gameObject.activeSelf);
        Assert.Equal(0f, chat.GetComponent<CanvasGroup>().alpha);
        button.GetComponent<Button>().onClick.Invoke();
        StandIn.RunSeconds(0.3f);
        Assert.Equal(1f, chat.GetComponent<CanvasGroup>().alpha);
        Assert.False(button.gameObject.activeSelf);
        chat.maxMessage = 2;
        Get<TMPro.TMP_InputField>(chat, "InputFieldChat").text = "Halo semua";
        Get<Button>(chat, "SendButton").onClick.Invoke();
        StandIn.RunFrames(2);
        Assert.Contains(PhotonStandIn.SentRpcs, r => r.Method == "PublishMessageRPC" && ((string)r.Args[0]).Contains("Halo semua"));
        Assert.Equal("", Get<TMPro.TMP_InputField>(chat, "InputFieldChat").text);
        PhotonStandIn.SendRpc(host, ChatViewId, "PublishMessageRPC", Json("Host", "Siap\n"));
        PhotonStandIn.SendRpc(host, ChatViewId, "PublishMessageRPC", Json("Host", "Berangkat\n"));
        StandIn.RunFrames(3);
        Assert.Equal(new[] { "Berangkat\n", "Siap\n" }, Rows(chat));

        game.gameMode = GameMode.MULTIPLAYER_MODE;
        FloatingChatButton floating = Add<FloatingChatButton>("FloatingChatButton");
        FloatingContent line = Get<GameObject>(floating, "floatingContentPrefab").AddComponent<FloatingContent>();
        Wire(line.gameObject);
        chat = SpawnChat(ChatSpawner.ChatSystem.PhotonChat, floating);
        string room = PhotonNetwork.room.Name;
        Assert.True(StandIn.RunUntil(() => Rows(chat).Length == 1, 60));
        PhotonStandIn.PublishChat("host-id", room, Json("Host", "<b>Tunggu</b>\n"));
        StandIn.RunFrames(3);
        Assert.Equal("<noparse><</noparse>b>Tunggu<noparse><</noparse>/b>\n", Rows(chat)[0]);
        Assert.Equal("<b>Host</b> <noparse><</noparse>b>Tunggu<noparse><</noparse>/b>\n", Get<TMPro.TextMeshProUGUI>(floating.GetComponentsInChildren<FloatingContent>().Last(), "TextContent").text);
        Get<TMPro.TMP_InputField>(floating, "quickReplyField").onEndEdit.Invoke("OK");
        StandIn.RunFrames(3);
        Assert.Equal("OK\n", Rows(chat)[0]);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// Reaching the master joins the SQL lobby and shows the room list; a mode filter and a name
    /// search list the open rooms of that mode and count them; a picked room shows its details, a
    /// wrong password only a popup, the right one joins and opens the room menu, where the player
    /// gets ready and another player joining gets one row.
    /// </summary>
    [Fact]
    public void RoomListFiltersSearchesAndJoinsARoomWithItsPassword()
    {
        GameController game = Boot(nameof(RoomListFiltersSearchesAndJoinsARoomWithItsPassword));
        var popups = ListenPopups();
        MultiplayerLobby lobby = ConnectToLobby(BuildMultiplayer(), BuildLobby());
        MenusHolder holder = TitleScreenController.Instance.menuHolder;
        MultiplayerRoomListMenu list = lobby.GetComponentInChildren<MultiplayerRoomListMenu>(true);
        Assert.Equal("Asia, Singapore", Get<TMPro.TextMeshProUGUI>(list, "RegionName").text);
        var sqlLobby = new TypedLobby { Name = "MainLobby", Type = LobbyType.SqlLobby };
        RemoteRoom("Konvoi Jakarta", MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY, null, sqlLobby);
        RemoteRoom("Konvoi Bandung", MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY, "rahasia", sqlLobby);
        RemoteRoom("Kejar Bandung", MultiplayerMode.MultiplayerGameMode.LODGER_CHASE, null, sqlLobby);
        RemoteRoom("Konvoi Lama", MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY, null, null);
        string[] Rows() => list.RoomScrollRect.GetComponentsInChildren<RecyclingButton>().Select(b => b.Model.Label).ToArray();
        TMPro.TextMeshProUGUI count = Get<TMPro.TextMeshProUGUI>(list, "RommCountText");

        list.FilterButtons[0].Button.onClick.Invoke();
        StandIn.RunFrames(2);
        Assert.Equal(new[] { "Konvoi Jakarta", "Konvoi Bandung" }, Rows());
        Assert.Equal("2", count.text);
        Get<Button>(list, "SearchRoomButton").onClick.Invoke();
        Get<TMPro.TMP_InputField>(list, "SearchTextField").text = "Bandung";
        Get<Button>(list, "SearchActionButton").onClick.Invoke();
        StandIn.RunFrames(2);
        Assert.Equal(new[] { "Konvoi Bandung" }, Rows());
        Assert.Equal("1", count.text);
        Assert.False(Get<RectTransform>(list, "SearchScreen").gameObject.activeSelf);

        list.RoomScrollRect.GetComponentsInChildren<RecyclingButton>().Single().GetComponent<Button>().onClick.Invoke();
        StandIn.RunFrames(1);
        Assert.Equal("Konvoi Bandung", Get<TMPro.TextMeshProUGUI>(list, "NameText").text);
        Assert.Equal("Pemilik", Get<TMPro.TextMeshProUGUI>(list, "OwnerText").text);
        Assert.Equal("Happy Convoy", Get<TMPro.TextMeshProUGUI>(list, "ModeText").text);
        Assert.Equal("1/4", Get<TMPro.TextMeshProUGUI>(list, "PlayerText").text);
        Assert.True(Get<RectTransform>(list, "PasswordRect").gameObject.activeSelf);
        Button join = Get<Button>(list, "JoinRoomButton");
        Get<InputField>(list, "PasswordField").text = "salah";
        join.onClick.Invoke();
        StandIn.RunFrames(3);
        Assert.Contains(game.GetLanguage("multiplayer_popup_passwordwrong_title"), popups);
        Assert.False(PhotonNetwork.inRoom);
        Get<InputField>(list, "PasswordField").text = "rahasia";
        join.onClick.Invoke();
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.inRoom, 60));
        StandIn.RunFrames(2);
        Assert.Equal("Konvoi Bandung", PhotonNetwork.room.Name);
        Assert.Equal("MultiplayerRoomMenu", holder.GetCurrentMenu().Id);
        MultiplayerRoomMenu roomMenu = (MultiplayerRoomMenu)holder.GetCurrentMenu().Controller;
        Assert.True(roomMenu.gameObject.activeSelf);
        Assert.False(list.gameObject.activeSelf);
        Assert.Equal("2/4", Get<TMPro.TextMeshProUGUI>(roomMenu, "playerCountText").text);
        Assert.False(Get<Button>(roomMenu, "startGameButton").gameObject.activeSelf);

        Get<Button>(roomMenu, "readyButton").onClick.Invoke();
        StandIn.RunFrames(3);
        Assert.Equal(true, PhotonNetwork.player.CustomProperties["rdy"]);
        Assert.Contains("Ready", Get<TMPro.TextMeshProUGUI>(roomMenu.currentPlayerLobbyItemDict[PhotonNetwork.player.UserId], "readyText").text);
        Assert.DoesNotContain("Not", Get<TMPro.TextMeshProUGUI>(roomMenu.currentPlayerLobbyItemDict[PhotonNetwork.player.UserId], "readyText").text);

        PhotonStandIn.AddRemotePlayer("Teman", "teman-id");
        StandIn.RunFrames(2);
        Assert.Equal(3, Object.FindObjectsOfType<PlayerLobbyItem>().Count(row => row.name.EndsWith("(Clone)")));
        Assert.Equal("3/4", Get<TMPro.TextMeshProUGUI>(roomMenu, "playerCountText").text);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The room list's Create button opens the create-room menu: the player count stays within the
    /// configured limits, the mode toggles set the multiplayer mode, and creating before a route is
    /// chosen only says so.
    /// </summary>
    [Fact]
    public void CreateRoomMenuKeepsPlayerLimitsAndNeedsARoute()
    {
        GameController game = Boot(nameof(CreateRoomMenuKeepsPlayerLimitsAndNeedsARoute));
        var popups = ListenPopups();
        MultiplayerLobby lobby = ConnectToLobby(BuildMultiplayer(), BuildLobby());
        MenusHolder holder = TitleScreenController.Instance.menuHolder;
        MultiplayerRoomListMenu list = lobby.GetComponentInChildren<MultiplayerRoomListMenu>(true);

        Get<Button>(list, "CreateRoomButton").onClick.Invoke();
        Assert.Equal("MultiplayerCreateRoomMenu", holder.GetCurrentMenu().Id);
        MultiplayerCreateRoomMenu create = (MultiplayerCreateRoomMenu)holder.GetCurrentMenu().Controller;
        Assert.True(create.gameObject.activeSelf);
        Assert.False(list.gameObject.activeSelf);
        TMPro.TextMeshProUGUI players = Get<TMPro.TextMeshProUGUI>(create, "playerNumText");
        Assert.Equal("2", players.text);
        Get<Button>(create, "decreasePlayerButton").onClick.Invoke();
        Assert.Equal("2", players.text);
        for (int i = 0; i < 8; i++) Get<Button>(create, "increasePlayerButton").onClick.Invoke();
        Assert.Equal("8", players.text);
        Assert.Equal(MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY, GameMode.MULTIPLAYER_MODE.mode);
        Get<Toggle>(create, "lodgerChaseGameModeToggle").isOn = true;
        Assert.Equal(MultiplayerMode.MultiplayerGameMode.LODGER_CHASE, GameMode.MULTIPLAYER_MODE.mode);

        Get<InputField>(create, "roomNameInputField").text = "Konvoi Kita";
        Get<Button>(create, "createButton").onClick.Invoke();
        StandIn.RunFrames(3);
        Assert.Contains(game.GetLanguage("multiplayer_popup_title_nomap"), popups);
        Assert.False(PhotonNetwork.inRoom);
        Get<Button>(create, "cancelButton").onClick.Invoke();
        Assert.Equal("MultiplayerRoomListMenu", holder.GetCurrentMenu().Id);
        Assert.True(list.gameObject.activeSelf);
        Assert.False(create.gameObject.activeSelf);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// After a dropped connection the player comes back: the lobby opens the rejoin menu, which
    /// rejoins the saved room and asks the master; the master's answer (not in its history) is
    /// shown once and stands (no more asks, no time-out leave); OK leaves the room for the lobby.
    /// Back after the seat expired, the failed rejoin returns to the master server and joins the
    /// room afresh.
    /// </summary>
    [Fact]
    public void RejoinAsksTheMasterOnceAndFollowsItsAnswer()
    {
        GameController game = Boot(nameof(RejoinAsksTheMasterOnceAndFollowsItsAnswer));
        BOMultiplayerAuth auth = BuildMultiplayer();
        MultiplayerLobby lobby = BuildLobby();
        var popups = ListenPopups();
        MenusHolder holder = TitleScreenController.Instance.menuHolder;
        auth.ConnectPhotonServerRegion(CloudRegionCode.asia);
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.insideLobby, 300));
        RemoteRoom("Konvoi", MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY, null, new TypedLobby { Name = "MainLobby", Type = LobbyType.SqlLobby });
        lobby.JoinRoom("Konvoi", false);
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.inRoom, 60));
        PhotonPlayer master = PhotonNetwork.masterClient;
        PhotonStandIn.DropConnection(DisconnectCause.DisconnectByServerTimeout);
        Assert.True(StandIn.RunUntil(() => !PhotonNetwork.connected, 60));
        Assert.Equal("Konvoi", BOContinue.GetLastJoinedRoom());

        auth.ConnectPhotonServerRegion(CloudRegionCode.asia);
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.inRoom, 300));
        MultiplayerRejoinRoomMenu rejoin = lobby.GetComponentInChildren<MultiplayerRejoinRoomMenu>(true);
        Assert.True(rejoin.gameObject.activeSelf);
        StandIn.RunFrames(2);
        int Asks() => PhotonStandIn.SentRpcs.Count(r => r.Method == "AskMasterRejoinRPC");
        Assert.Equal(1, Asks());
        PhotonStandIn.SendRpc(master, 2, "PlayerAcknowledgedRPC", PhotonNetwork.player.UserId, BOPlayerQueuer.RejoinMessage.RejoinFailedPlayerNotFoundInHistory, null);
        StandIn.RunSeconds(30f);
        Assert.Equal(1, Asks());
        Assert.True(PhotonNetwork.inRoom);
        Assert.Contains(game.GetLanguage("multiplayer_popup_historynotfound_title"), popups);
        Assert.DoesNotContain(game.GetLanguage("multiplayer_playeronline"), popups);

        Popup popup = TitleScreenController.Instance.menu.GetComponentInChildren<Popup>(true);
        Assert.Equal(game.GetLanguage("multiplayer_popup_historynotfound_text"), popup.MessageText.text);
        popup.ButtonsParent.GetComponentsInChildren<Button>().Single().onClick.Invoke();
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.insideLobby, 60));
        StandIn.RunSeconds(2.5f);
        Assert.False(rejoin.gameObject.activeSelf);
        Assert.True(lobby.GetComponentInChildren<MultiplayerRoomListMenu>(true).gameObject.activeSelf);

        // Dropped again, back after the room's 60 s seat expired: the rejoin fails, and from the master server the menu joins afresh.
        lobby.JoinRoom("Konvoi", false);
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.inRoom, 60));
        int seat = PhotonNetwork.player.ID;
        PhotonStandIn.DropConnection(DisconnectCause.DisconnectByServerTimeout);
        StandIn.RunSeconds(61f);
        auth.ConnectPhotonServerRegion(CloudRegionCode.asia);
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.inRoom, 300));
        StandIn.RunFrames(2);
        Assert.Equal("Konvoi", PhotonNetwork.room.Name);
        Assert.NotEqual(seat, PhotonNetwork.player.ID);
        Assert.Equal(2, Asks());
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The create-room menu's map button shows the route map over the lobby; the player taps
    /// Jakarta and Bandung and Go: the map closes and the button names the route's cities. Create
    /// makes the room with the typed name, password, player count, mode and the route's ends in
    /// its lobby properties, and the room menu opens showing the route and the owner's start.
    /// </summary>
    [Fact]
    public void RoomCreatedWithTheRouteChosenOnTheMapOpensTheRoomMenu()
    {
        MultiplayerRoomMenu roomMenu = CreateRoomThroughMap(nameof(RoomCreatedWithTheRouteChosenOnTheMapOpensTheRoomMenu));
        MultiplayerLobby lobby = roomMenu.GetComponentInParent<MultiplayerLobby>();
        MultiplayerCreateRoomMenu create = lobby.GetComponentInChildren<MultiplayerCreateRoomMenu>(true);
        Room room = PhotonNetwork.room;
        Assert.Equal("Konvoi Kita", room.Name);
        Assert.Equal(3, room.MaxPlayers);
        var expected = new ExitGames.Client.Photon.Hashtable { { "C0", "Konvoi Kita" }, { "C1", "jakarta" }, { "C2", "bandung" }, { "C3", MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY },
            { "C4", BOMultiplayerAuth.RoomType.LOCKED }, { "ownr", PhotonNetwork.player.UserId }, { "ownk", PhotonNetwork.player.NickName } };
        foreach (var key in expected.Keys) Assert.Equal(expected[key], room.CustomProperties[key]);
        Assert.True(MD5Hasher.VerifyMd5Hash("rahasia", (string)room.CustomProperties["pass"]));

        Assert.Equal("MultiplayerRoomMenu", TitleScreenController.Instance.menuHolder.GetCurrentMenu().Id);
        Assert.False(create.gameObject.activeSelf);
        Assert.Equal("Jakarta>Cikampek>Bandung", Get<TMPro.TextMeshProUGUI>(roomMenu, "roomInfo").text);
        Assert.Equal("1/3", Get<TMPro.TextMeshProUGUI>(roomMenu, "playerCountText").text);
        Assert.True(Get<Button>(roomMenu, "startGameButton").gameObject.activeSelf);
        Assert.False(Get<Button>(roomMenu, "startGameButton").interactable);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// In the created room a second player joins, spawns and is ready: the owner's start button
    /// opens with the wait countdown; start records the player count, tells the others to prepare
    /// (the room hidden), loads the Gameplay scene, and the convoy fee is charged on the server.
    /// </summary>
    [Fact]
    public void OwnerStartsWhenAllAreReadyAndGameplayChargesTheConvoyFee()
    {
        MultiplayerRoomMenu roomMenu = CreateRoomThroughMap(nameof(OwnerStartsWhenAllAreReadyAndGameplayChargesTheConvoyFee));
        GameController game = GameController.Instance;
        int cash = PlayFabServer.CurrentPlayer.Balance("RP");
        PhotonPlayer rival = PhotonStandIn.AddRemotePlayer("Rival", "rival-id", new ExitGames.Client.Photon.Hashtable { { "rdy", true } });
        PhotonStandIn.SendRpc(rival, 2, "SpawnOnNetwork", "bus02", Vector3.zero, Quaternion.identity, rival.ID * 1000 + 1, "{}", rival);
        StandIn.RunFrames(3);
        Button start = Get<Button>(roomMenu, "startGameButton");
        Assert.Equal("2/3", Get<TMPro.TextMeshProUGUI>(roomMenu, "playerCountText").text);
        Assert.True(start.interactable);
        Assert.True(Get<RectTransform>(roomMenu, "playerCountdownRect").gameObject.activeSelf);

        RouteTests.RegisterGameplayPrefabs(game);
        SceneManager.sceneLoaded += RouteTests.BuildScene;
        try
        {
            start.onClick.Invoke();
            Assert.Equal(2, PhotonNetwork.room.CustomProperties["maxplyrcount"]);
            Assert.Contains(PhotonStandIn.SentRpcs, r => r.Method == "PrepareGameRPC" && r.Target == PhotonTargets.Others);
            Assert.False(PhotonNetwork.room.IsVisible);
            Assert.True(StandIn.RunUntil(() => SceneManager.GetActiveScene().name == "Gameplay", 300));
            Assert.True(StandIn.RunUntil(() => game.player.cash != cash, 300));
        }
        finally
        {
            SceneManager.sceneLoaded -= RouteTests.BuildScene;
        }
        Assert.Equal(cash - 10000, PlayFabServer.CurrentPlayer.Balance("RP"));
        Assert.Equal(cash - 10000, (int)game.player.cash);
        AssertNoRoomFaults();
    }

    /// <summary>
    /// A guest in another player's room: each row shows its player's bus preview; when the owner
    /// prepares the game, the lobby's overlay counts down from 5 and then the Gameplay scene loads;
    /// short of the convoy fee, the guest is told so and nothing is charged. In the trip the owner's
    /// bus appears and follows the owner's moves, the owner's clock and rain reach the guest, and
    /// the convoy runs out of time.
    /// </summary>
    [Fact]
    public void GuestCountsDownThenDrivesWithTheOwnersBusClockAndRainUntilTheConvoyEnds()
    {
        MultiplayerLobby lobby = EnterLobbyOnTheMap(nameof(GuestCountsDownThenDrivesWithTheOwnersBusClockAndRainUntilTheConvoyEnds));
        GameController game = GameController.Instance;
        RegisterRemoteBus("bus02");
        foreach (string bus in new[] { "bus02", game.player.selectedBusID }) Resources.Register("PreviewBus/" + bus, new GameObject(bus));
        RemoteRoom("Konvoi", MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY, null, new TypedLobby { Name = "MainLobby", Type = LobbyType.SqlLobby }, "jakarta", "bandung");
        lobby.JoinRoom("Konvoi", false);
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.inRoom, 60));
        // The owner's client: connected without a custom livery, its bus spawned.
        PhotonPlayer owner = PhotonNetwork.masterClient;
        int ownerView = owner.ID * 1000 + 1;
        owner.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "b_lvry", false } });
        PhotonStandIn.SendRpc(owner, 2, "SpawnOnNetwork", "bus02", Vector3.zero, Quaternion.identity, ownerView, "{}", owner);
        StandIn.RunFrames(2);
        MultiplayerRoomMenu roomMenu = lobby.GetComponentInChildren<MultiplayerRoomMenu>(true);
        Assert.Equal("Jakarta>Cikampek>Bandung", Get<TMPro.TextMeshProUGUI>(roomMenu, "roomInfo").text);
        Assert.Equal(2, roomMenu.currentPlayerLobbyItemDict.Count);
        Assert.True(StandIn.RunUntil(() => roomMenu.currentPlayerLobbyItemDict.Values.All(row => Get<RawImage>(row, "playerImage").texture is RenderTexture), 300));
        var popups = ListenPopups();
        PlayFabServer.CurrentPlayer.SetCurrency("RP", 5000);

        RouteTests.RegisterGameplayPrefabs(GameController.Instance);
        RegisterMultiplayerGameplay(game);
        SceneManager.sceneLoaded += RouteTests.BuildScene;
        try
        {
            PhotonStandIn.SendRpc(PhotonNetwork.masterClient, 2, "PrepareGameRPC");
            StandIn.RunFrames(2);
            Assert.True(Get<RectTransform>(lobby, "StartGameLoadingverlay").gameObject.activeSelf);
            TMPro.TextMeshProUGUI countdown = Get<TMPro.TextMeshProUGUI>(lobby, "CountdownText");
            Assert.Equal(GameController.Instance.GetLanguage("multiplayer_startgame_countdown") + " 5...", countdown.text);
            StandIn.RunSeconds(1.9f);
            Assert.EndsWith(" 1...", countdown.text);
            Assert.NotEqual("Gameplay", SceneManager.GetActiveScene().name);
            Assert.True(StandIn.RunUntil(() => SceneManager.GetActiveScene().name == "Gameplay", 300));
            string noMoney = GameController.Instance.GetLanguage("multiplayer_popup_monyeinsufficient_title");
            Assert.True(StandIn.RunUntil(() => popups.Contains(noMoney), 300));
        }
        finally
        {
            SceneManager.sceneLoaded -= RouteTests.BuildScene;
        }
        Assert.Equal(5000, PlayFabServer.CurrentPlayer.Balance("RP"));

        new GameObject("MultiplayerGameHandler").AddComponent<BusSimulator.Multiplayer.MultiplayerGameHandler>();
        game.database.gameConfig.multiplayer.convoy.maxDuration = 0;
        NetworkCar ownerCar = BOGameObjectHandler.Instance.GetNetworkCar(owner.UserId);
        foreach (Vector3 at in new[] { new Vector3(10, 0, 20), new Vector3(10, 0, 40) })
        {
            PhotonStandIn.Serialize(owner, ownerView, 0f, 0f, 0f, 0f, at, Quaternion.identity, Vector3.zero, 0, 0, 0, 0, 1, 0, true, 1, 0, 0);
            StandIn.RunFrames(3);
            Assert.True(Vector3.Distance(at, ownerCar.carObject.transform.position) < 0.1f, ownerCar.carObject.transform.position.ToString());
        }
        Assert.Same(GameState.ON_GOING, game.GameState);
        Assert.True(StandIn.RunUntil(() => popups.Contains(game.GetLanguage("multiplayer_popup_timesup_title")), 60));

        for (int i = 0; i < 2; i++)   // the owner's time of day (view 5) at its send rate: day delta, rain timers and state, lightning, cycle
        {
            PhotonStandIn.Serialize(owner, 5, 0.25f, 100f, 50f, 30f, BUSSIDRain.State.RainMedium, 7f, 1440f, 24, 1f, 360f);
            StandIn.RunFrames(3);
        }
        DayNightController tod = game.todController;
        Assert.Equal(0.25f, tod.fullDayDelta, 3);
        Assert.Equal(360f, tod.currentCycleTime, 0);
        Assert.Equal((100f, BUSSIDRain.State.RainMedium), (tod.rainManager.GetComponent<RainGenerator>().timeToRain, tod.rainManager.state));
        AssertNoRoomFaults();
    }

    // ---- building what the scenes and prefabs hold ----

    /// <summary>Faults thrown by the room flow's own code (the gameplay prefabs here are bare, so their parts may log others).</summary>
    static void AssertNoRoomFaults()
    {
        var faults = Debug.Exceptions.Where(e => new[] { "Multiplayer", "BOPlayerQueuer", "RouteScene", "TitleScreen" }.Any(k => (e.StackTrace ?? "").Contains(k))).ToList();
        Assert.True(faults.Count == 0, string.Join("\n", faults));
    }

    /// <summary>
    /// What a multiplayer trip adds to the gameplay prefabs (RouteTests): the shared time-of-day
    /// object (view 5), the day/night settings' gradients and the scene's skybox it reads, and on
    /// the player's own bus the wheels and accessories its network car links.
    /// </summary>
    static void RegisterMultiplayerGameplay(GameController game)
    {
        GameObject tod = new GameObject("TimeOfDayController_Multiplayer");
        tod.SetActive(false);
        tod.AddComponent<PhotonView>();
        tod.AddComponent<BODayNightController>();
        Resources.Register("MultiplayerModules/TimeOfDayController_Multiplayer", tod);
        tod.SetActive(true);
        DayNightSettings settings = game.todControllerPrefab.GetComponent<DayNightController>().settings;
        settings.citySettings = settings.countySettings = new DayNightSettings.GradientSettings();
        RenderSettings.skybox = new Material((Shader)null);

        GameObject bus = Resources.Load<GameObject>("Bus/" + game.player.selectedBusID);
        bus.SetActive(false);
        bus.AddComponent<WheelRegistration>();
        Set(Child<VehicleAccessoryController>(bus, "Accessories"), "busID", game.player.selectedBusID);
        WireAll(bus);
        bus.SetActive(true);
    }

    /// <summary>Signs in on the route map (RouteTests) with its multiplayer lobby, in multiplayer mode, and reaches the room list.</summary>
    static MultiplayerLobby EnterLobbyOnTheMap(string name)
    {
        RouteSelectionMenuV2 route = RouteTests.StartAtRouteMap(name);
        BOMultiplayerAuth auth = BuildMultiplayer();
        MultiplayerLobby lobby = BuildLobby(route);
        GameController.Instance.gameMode = GameMode.MULTIPLAYER_MODE;
        return ConnectToLobby(auth, lobby);
    }

    /// <summary>Connects to the Asia region and runs until the lobby is joined and its room list shows.</summary>
    static MultiplayerLobby ConnectToLobby(BOMultiplayerAuth auth, MultiplayerLobby lobby)
    {
        auth.ConnectPhotonServerRegion(CloudRegionCode.asia);
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.insideLobby && lobby.GetComponentInChildren<MultiplayerRoomListMenu>(true).gameObject.activeSelf, 300));
        return lobby;
    }

    /// <summary>
    /// From the room list, creates a room as the player does: the map picks Jakarta → Bandung
    /// (the map closes, its button naming the route), then name, password, 3 players.
    /// </summary>
    static MultiplayerRoomMenu CreateRoomThroughMap(string name)
    {
        MultiplayerLobby lobby = EnterLobbyOnTheMap(name);
        RouteSelectionMenuV2 route = lobby.routeSelection;
        Get<Button>(lobby.GetComponentInChildren<MultiplayerRoomListMenu>(true), "CreateRoomButton").onClick.Invoke();
        MultiplayerCreateRoomMenu create = lobby.GetComponentInChildren<MultiplayerCreateRoomMenu>(true);
        Get<Button>(create, "openMapButton").onClick.Invoke();
        Assert.Equal(0f, lobby.GetComponent<CanvasGroup>().alpha);
        Assert.True(route.mapMenu.mapContent.activeSelf);
        RouteTests.Tap(route.mapMenu, "jakarta");
        RouteTests.Tap(route.mapMenu, "bandung");
        Assert.Equal("150 km", route.detailPanel.distanceText.text);
        route.goButton.onClick.Invoke();
        Assert.Equal("Jakarta>Cikampek>Bandung", Get<TMPro.TextMeshProUGUI>(create, "openMapButtonText").text);
        Assert.Equal(1f, lobby.GetComponent<CanvasGroup>().alpha);
        Assert.False(route.mapMenu.mapContent.activeSelf);
        Get<InputField>(create, "roomNameInputField").text = "Konvoi Kita";
        Get<InputField>(create, "passwordInputField").text = "rahasia";
        Get<Button>(create, "increasePlayerButton").onClick.Invoke();
        Get<Button>(create, "createButton").onClick.Invoke();
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.inRoom, 60));
        StandIn.RunFrames(3);
        return lobby.GetComponentInChildren<MultiplayerRoomMenu>(true);
    }


    /// <summary>Another player's room (its owner "Pemilik" in it) with the properties a created room lists in the lobby; no route cities unless given.</summary>
    static void RemoteRoom(string name, MultiplayerMode.MultiplayerGameMode mode, string password, TypedLobby lobby, string source = "", string destination = "")
    {
        var properties = new ExitGames.Client.Photon.Hashtable { { "C0", name }, { "C1", source }, { "C2", destination }, { "C3", mode }, { "C4", password == null ? BOMultiplayerAuth.RoomType.OPEN : BOMultiplayerAuth.RoomType.LOCKED },
            { "ownr", name + "-owner" }, { "ownk", "Pemilik" }, { "mpng", 40 }, { "pass", password == null ? "" : MD5Hasher.GetMd5Hash(password) } };
        var options = new RoomOptions { MaxPlayers = 4, PlayerTtl = 60000, CustomRoomProperties = properties, CustomRoomPropertiesForLobby = new[] { "C0", "C1", "C2", "C3", "C4", "ownk", "mpng", "pass" } };
        PhotonStandIn.CreateRemoteRoom(name, options, lobby, "Pemilik", name + "-owner");
    }

    /// <summary>
    /// The route selection's multiplayer lobby with its sub-menus (room list with its filter
    /// buttons and room rows, create-room, room with its chat and player rows, rejoin, server
    /// login; each keeps the menus beneath shown), registered in the menus holder as it
    /// populates its children; the lobby shown. Given the route menu with its map (RouteTests), the lobby is that menu's own.
    /// </summary>
    static MultiplayerLobby BuildLobby(RouteSelectionMenuV2 route = null)
    {
        MenusHolder holder = TitleScreenController.Instance.menuHolder;
        MultiplayerLobby lobby = route?.MultiplayerMenu;
        if (route == null)
        {
            route = Add<RouteSelectionMenuV2>("RouteSelection");
            route.mapMenu = Add<MapMenu>("Map");
            route.detailPanel = Add<RouteDetailMenu>("Detail");
            route.mapMenu.UILineRenderer = Add<UILineRenderer>("Line");
            route.tabButton = new[] { Add<Button>("Source"), Add<Button>("Destination"), Add<Button>("Ready") };
            lobby = Add<MultiplayerLobby>("MultiplayerLobby");
            lobby.transform.SetParent(holder.transform, false);
            lobby.routeSelection = route;
        }
        lobby.gameObject.AddComponent<CanvasGroup>();
        lobby.MenuId = "MultiplayerLobby";
        foreach (Type type in new[] { typeof(MultiplayerRoomListMenu), typeof(MultiplayerCreateRoomMenu), typeof(MultiplayerRoomMenu), typeof(MultiplayerRejoinRoomMenu), typeof(MultiplayerServerLogin) })
        {
            GameObject go = new GameObject(type.Name);
            go.SetActive(false);
            go.transform.SetParent(lobby.transform, false);
            go.AddComponent<CanvasGroup>();
            MenuController menu = (MenuController)go.AddComponent(type);
            Wire(go);
            menu.MenuId = type.Name;
            menu.DontHideOther = true;
            if (type != typeof(MultiplayerServerLogin)) Set(menu, "multiplayerLobby", lobby);
        }
        MultiplayerRoomListMenu list = lobby.GetComponentInChildren<MultiplayerRoomListMenu>(true);
        list.FilterButtons = new[] { MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY, MultiplayerMode.MultiplayerGameMode.LODGER_CHASE }
            .Select(mode => new MultiplayerRoomListMenu.FilterButtonModel { Button = Add<Button>(mode.ToString()), Mode = mode }).ToArray();
        list.RoomScrollRect = Add<RecyclingListController>("Rooms");
        list.RoomScrollRect.buttonTemplate = Add<RecyclingButton>("RoomButton");
        list.RoomScrollRect.buttonTemplate.gameObject.AddComponent<Button>();
        Wire(list.RoomScrollRect.buttonTemplate.gameObject.AddComponent<BUSSIDOLRoomButton>().gameObject);
        list.RoomScrollRect.gameObject.SetActive(true);

        RegisterChat(ChatSpawner.ChatSystem.RPCChat);
        MultiplayerRoomMenu room = lobby.GetComponentInChildren<MultiplayerRoomMenu>(true);
        ChatSpawner chat = Add<ChatSpawner>("ChatSpawner");
        chat.chatSystem = ChatSpawner.ChatSystem.RPCChat;
        Set(room, "chatSpawner", chat);
        BOPlayerPreviewer previewer = Add<BOPlayerPreviewer>("Previewer");
        previewer.roomMenu = room;
        Set(room, "playerPreviewer", previewer);
        PlayerLobbyItem row = Add<PlayerLobbyItem>("PlayerLobbyItem");
        Resources.Register("GUI/PlayerLobbyItem", row.gameObject);
        row.gameObject.SetActive(true);

        holder.UseAutomaticPopulate = true;
        typeof(MenusHolder).GetMethod("PopulateMenusInChildren", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(holder, null);
        lobby.gameObject.SetActive(true);
        return lobby;
    }

    const int ChatViewId = 7;

    /// <summary>The chat prefab of the system (view ChatViewId for RPC chat) with its message row.</summary>
    static void RegisterChat(ChatSpawner.ChatSystem system)
    {
        GameObject prefab = new GameObject(system == ChatSpawner.ChatSystem.PhotonChat ? "Chat_PhotonChat" : "Chat_RPC");
        prefab.SetActive(false);
        prefab.AddComponent<RectTransform>();
        prefab.AddComponent<CanvasGroup>();
        if (system == ChatSpawner.ChatSystem.RPCChat) prefab.AddComponent<PhotonView>().viewID = ChatViewId;
        ChatController chat = system == ChatSpawner.ChatSystem.PhotonChat ? prefab.AddComponent<ChatControllerPhotonChat>() : (ChatController)prefab.AddComponent<ChatControllerRPC>();
        Wire(prefab);
        chat.MessageItemPrefab = new GameObject("MessageItem");
        chat.MessageItemPrefab.AddComponent<RectTransform>();
        chat.MessageItemPrefab.AddComponent<CanvasGroup>();
        Wire(chat.MessageItemPrefab.AddComponent<MessageItem>().gameObject);
        Resources.Register(prefab.name, prefab);
        Resources.Register("MessageItem", chat.MessageItemPrefab);
        prefab.SetActive(true);
    }

    /// <summary>The room menu's chat spawner with the chat prefab of the system: spawned and connected.</summary>
    static ChatController SpawnChat(ChatSpawner.ChatSystem system, ChatActionButton button)
    {
        RegisterChat(system);
        button.gameObject.SetActive(true);
        ChatSpawner spawner = Add<ChatSpawner>("ChatSpawner");
        Set(spawner, "chatActionButton", button);
        spawner.chatSystem = system;
        spawner.gameObject.SetActive(true);
        ChatController spawned = spawner.Spawn();
        spawner.ConnectChat();
        StandIn.RunFrames(2);
        return spawned;
    }

    /// <summary>The "Bus/&lt;id&gt;" prefab a remote player's bus is made from (vehicle, audio, effects, body texture, accessories, wheels), its lamp meshes and name tag; prefabs are active.</summary>
    static void RegisterRemoteBus(string busId)
    {
        GameObject bus = new GameObject(busId);
        bus.SetActive(false);
        bus.AddComponent<BUSSIDVehicleStandardInput>();
        bus.AddComponent<MachineController>();
        bus.AddComponent<WheelRegistration>();
        GameObject body = new GameObject("Body");
        body.transform.SetParent(bus.transform, false);
        body.AddComponent<MeshRenderer>().sharedMaterials = Enumerable.Range(0, 6).Select(i => new Material((Shader)null)).ToArray();
        body.AddComponent<BusTexture>();
        GameObject accessories = new GameObject("Accessories");
        accessories.transform.SetParent(bus.transform, false);
        Set(accessories.AddComponent<VehicleAccessoryController>(), "busID", busId);
        WireAll(bus);
        BUSSIDVehicleVisualEffects fx = bus.GetComponent<BUSSIDVehicleVisualEffects>();
        fx.bodyRenderer.sharedMaterials = new[] { new Material((Shader)null) };
        fx.bodyMeshRenderer.sharedMaterials = new[] { new Material((Shader)null), new Material((Shader)null) };
        fx.rightRearviewMatIndex = 1;
        fx.leftRearviewEnabledMat = fx.leftRearviewDisabledMat = fx.rightRearviewEnabledMat = fx.rightRearviewDisabledMat = new Material((Shader)null);
        fx.rainDropMaterial = fx.rainClearMaterial = new Material((Shader)null);
        BUSSIDVehicleAudio audio = bus.GetComponent<BUSSIDVehicleAudio>();
        audio.engine.audioSource = audio.engineExtras.transmissionAudioSource = audio.reverseSignal.reverseSignalAudioSource = audio.turnSignal.turnSignalAudioSource = audio.klaxon.klaxonAudioSource = audio.wind.windAudioSource = bus.AddComponent<AudioSource>();
        audio.klaxon.customKlaxonAudio = new AudioClip[3];
        Resources.Register("Bus/" + busId, bus);
        bus.SetActive(true);
        foreach (string lamp in new[] { "LightMesh/LampuDekat", "LightMesh/LampuJauh" }) Resources.Register(lamp, new GameObject(lamp));
        GameObject stats = new GameObject("PlayerStats");
        stats.SetActive(false);
        stats.AddComponent<CanvasGroup>();
        stats.AddComponent<PlayerStats>();
        Wire(stats);
        Resources.Register("Multiplayer/PlayerStats", stats);
        stats.SetActive(true);
        Resources.Load<GameObject>("MultiplayerModules/OnlinePlayerContainer").SetActive(true);
    }

    /// <summary>The gameplay UI's livery reporter (inactive until asked) with its holder, row prefab and reason list.</summary>
    static LiveryReporterMenu BuildLiveryReporter(GameController game)
    {
        LiveryReporterMenu menu = Add<LiveryReporterMenu>("LiveryReporter");
        LiveryItem row = Add<LiveryItem>("LiveryItem");
        Set(menu, "LiveryItemPrefab", row.gameObject);
        Get<ScrollRect>(menu, "scrollView").content = menu.gameObject.AddComponent<RectTransform>();
        RecyclingListController reasons = Add<RecyclingListController>("Reasons");
        reasons.transform.SetParent(menu.transform, false);
        reasons.gameObject.SetActive(true);
        reasons.buttonTemplate = Add<RecyclingButton>("Reason");
        reasons.buttonTemplate.gameObject.AddComponent<Button>();
        reasons.buttonTemplate.gameObject.AddComponent<ReasonButtonItem>().toggle = reasons.buttonTemplate.gameObject.AddComponent<Toggle>();
        Set(menu, "reasonList", reasons);
        new GameObject("LiveryReporterHolder").AddComponent<LiveryReporterHolder>().liveryReporterMenu = menu;
        StandIn.RunFrames(1);
        return menu;
    }
}
