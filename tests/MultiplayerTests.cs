using System;
using System.Collections.Generic;
using BusSimulator.Menu;
using BusSimulator.Modules;
using PlayFab.LocalServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestScene;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

public class MultiplayerTests
{
    /// <summary>
    /// The best-server button: a PlayFab Photon token signs the player in to Photon with the
    /// configured send rates; a created room is locked by its hashed password and remembered for
    /// "continue"; random join in the lobby skips locked rooms and opens a new public room.
    /// </summary>
    [Fact]
    public void BestServerSignsInWithPlayFabTokenThenRoomsAreCreatedAndJoined()
    {
        GameController game = Boot(nameof(BestServerSignsInWithPlayFabTokenThenRoomsAreCreatedAndJoined));
        BOMultiplayerAuth auth = BuildMultiplayer();
        MultiplayerServerLogin login = Add<MultiplayerServerLogin>("ServerLogin");
        login.gameObject.AddComponent<CanvasGroup>();
        login.gameObject.SetActive(true);
        login.Init();

        Get<Button>(login, "bestServerButton").onClick.Invoke();
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.connectedAndReady, 300));
        Assert.Equal(PlayFabServer.CurrentPlayer.PlayFabId, PhotonNetwork.player.UserId);
        Assert.False(string.IsNullOrEmpty(PhotonNetwork.playerName));
        Assert.Equal(game.database.gameConfig.multiplayer.photonSendRate, PhotonNetwork.sendRate);
        Assert.Equal(game.database.gameConfig.multiplayer.photonSendRateOnSerialize, PhotonNetwork.sendRateOnSerialize);

        PhotonNetwork.JoinLobby(new TypedLobby { Name = "MainLobby", Type = LobbyType.SqlLobby });
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.insideLobby, 60));
        auth.CreateRoom(new BOMultiplayerAuth.CreateRoomRequest
        {
            roomName = "A room name longer than twenty-five",
            password = "secret",
            maxPlayerInRoom = 4,
            sourceCity = "JKT",
            destinationCity = "BDG",
            gameMode = MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY,
            roomOwnerUserId = PhotonNetwork.player.UserId,
        });
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.inRoom, 60));
        Room locked = PhotonNetwork.room;
        Assert.Equal("A room name longer than t", locked.Name);
        Assert.Equal(BOMultiplayerAuth.RoomType.LOCKED, locked.CustomProperties["C4"]);
        Assert.True(MD5Hasher.VerifyMd5Hash("secret", (string)locked.CustomProperties["pass"]));
        Assert.Equal(locked.Name, BOContinue.GetLastJoinedRoom());

        PhotonNetwork.LeaveRoom(false);
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.connectedAndReady, 60));
        PhotonStandIn.AddRemotePlayer("Rival", "rival-id", null, locked.Name);
        PhotonNetwork.JoinLobby(new TypedLobby { Name = "MainLobby", Type = LobbyType.SqlLobby });
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.insideLobby, 60));
        auth.JoinRandomRoom();
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.inRoom, 60));
        Assert.NotEqual(locked.Name, PhotonNetwork.room.Name);
        Assert.Equal(BOMultiplayerAuth.RoomType.OPEN, PhotonNetwork.room.CustomProperties["C4"]);
        Assert.Equal(game.database.gameConfig.multiplayer.maxPlayer, PhotonNetwork.room.MaxPlayers);
        Assert.Equal(PhotonNetwork.room.Name, BOContinue.GetLastJoinedRoom());
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// In a room: another player's spawn RPC gives a remote bus container on its view, its
    /// serialized state reaches that bus (ready), and a kick counts only from the room's owner.
    /// </summary>
    [Fact]
    public void RemotePlayerSpawnsInSyncAndOnlyTheOwnerCanKick()
    {
        GameController game = Boot(nameof(RemotePlayerSpawnsInSyncAndOnlyTheOwnerCanKick));
        BOMultiplayerAuth auth = BuildMultiplayer();
        BOPlayerQueuer queuer = BOPlayerQueuer.Instance;
        BOGameObjectHandler handler = BOGameObjectHandler.Instance;
        var popups = ListenPopups();
        PhotonPlayer host = JoinRemoteRoom(auth);
        PhotonPlayer rival = PhotonStandIn.AddRemotePlayer("Rival", "rival-id");
        StandIn.RunFrames(2);

        queuer.SpawnPlayer(game.player.selectedBusID, null);
        int hostView = host.ID * 1000 + 1;
        PhotonStandIn.SendRpc(host, 2, "SpawnOnNetwork", "bus-2", new Vector3(5, 0, 5), Quaternion.identity, hostView, "{}", host);
        StandIn.RunFrames(3);
        Assert.Contains(PhotonStandIn.SentRpcs, r => r.ViewId == 2 && r.Method == "SpawnOnNetwork");
        Assert.Same(handler.GetNetworkCar(PhotonNetwork.player.UserId), handler.playerNetworkCar);
        NetworkCar remote = handler.GetNetworkCar("host-id");
        Assert.Equal(hostView, remote.photonView.viewID);
        Assert.False(remote.photonView.isMine);
        Assert.Equal("bus-2", remote.carObjectPath);

        Assert.False(remote.isReady);
        PhotonStandIn.Serialize(host, hostView, 0.5f, 1f, 0f, 0f, new Vector3(6, 0, 5), Quaternion.identity, Vector3.zero, 0, 0, 0, 0, 1, 0, true, 1, 0, 0);
        StandIn.RunFrames(2);
        Assert.True(remote.isReady);

        // The host streams its livery, then a larger one: the second, with its own total size, loads whole.
        foreach (Texture2D sent in new[] { new Texture2D(8, 8), new Texture2D(64, 48) })
        {
            byte[] png = sent.EncodeToPNG();
            PhotonStandIn.SendRpc(host, hostView, "SetImage", png, "host-id", 0, png.Length, png.Length);
            StandIn.RunFrames(2);
            Assert.Equal((sent.width, sent.height), (remote.LiveryImage.finalTex.width, remote.LiveryImage.finalTex.height));
        }

        PhotonStandIn.SendRpc(rival, 2, "KickPlayerRPC", PhotonNetwork.player.UserId, "host-id");
        StandIn.RunFrames(3);
        Assert.True(PhotonNetwork.inRoom);
        PhotonStandIn.SendRpc(host, 2, "KickPlayerRPC", PhotonNetwork.player.UserId, "host-id");
        Assert.True(StandIn.RunUntil(() => !PhotonNetwork.inRoom, 30));
        Assert.Contains(game.GetLanguage("multiplayer_popup_kicked_title"), popups);

        // The kicked player joins the room again and both buses spawn anew: only the two live containers are listed.
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.connectedAndReady, 60));
        Assert.True(auth.JoinRoom("Convoy", false));
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.inRoom, 60));
        queuer.SpawnPlayer(game.player.selectedBusID, null);
        PhotonStandIn.SendRpc(host, 2, "SpawnOnNetwork", "bus-2", new Vector3(5, 0, 5), Quaternion.identity, hostView, "{}", host);
        StandIn.RunFrames(3);
        Assert.Equal(2, handler.NetworkCarList.Count);
        // The host spawns again on a new view: its entry takes the new view id.
        PhotonStandIn.SendRpc(host, 2, "SpawnOnNetwork", "bus-2", new Vector3(5, 0, 5), Quaternion.identity, hostView + 1, "{}", host);
        StandIn.RunFrames(3);
        Assert.Equal(hostView + 1, queuer.playerViewDictionary["host-id"].viewId);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// Once every player is ready, a convoy game shows "time's up" after its maximum duration
    /// (taken as 0 here); a lodger-chase game has no time limit.
    /// </summary>
    [Fact]
    public void ConvoyEndsWithTimesUpPopupLodgerChaseDoesNot()
    {
        GameController game = Boot(nameof(ConvoyEndsWithTimesUpPopupLodgerChaseDoesNot));
        var popups = ListenPopups();
        game.gameMode = GameMode.MULTIPLAYER_MODE;
        game.database.gameConfig.multiplayer.convoy.maxDuration = 0;
        string timesUp = game.GetLanguage("multiplayer_popup_timesup_title");
        foreach (var mode in new[] { MultiplayerMode.MultiplayerGameMode.LODGER_CHASE, MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY })
        {
            GameMode.MULTIPLAYER_MODE.mode = mode;
            var handler = new GameObject("GameHandler").AddComponent<BusSimulator.Multiplayer.MultiplayerGameHandler>();
            EventManager.TriggerEvent(new GameplayEvent.AllPlayerReady());
            StandIn.RunFrames(3);
            Assert.Equal(mode == MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY ? 1 : 0, popups.FindAll(t => t == timesUp).Count);
            Object.DestroyImmediate(handler.gameObject);
        }
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// A convoy player who started ten minutes before midnight rejoins after it and a restart of
    /// the game, twice: each time the time limit (under ten minutes here) counts from the stored
    /// start and has run out (the second from the start that the first wrote back).
    /// </summary>
    [Fact]
    public void RejoinedConvoyCountsItsTimeLimitFromAStartBeforeMidnight()
    {
        Boot(nameof(RejoinedConvoyCountsItsTimeLimitFromAStartBeforeMidnight));
        PlayerPrefs.SetString(MultiplayerConst.LongPlayStartTime, DateTime.Today.AddMinutes(-10).ToString("o"));
        Application.Quit();
        GameController game = Boot(nameof(RejoinedConvoyCountsItsTimeLimitFromAStartBeforeMidnight), null, false);
        var popups = ListenPopups();
        game.gameMode = GameMode.MULTIPLAYER_MODE;
        GameMode.MULTIPLAYER_MODE.mode = MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY;
        GameMode.MULTIPLAYER_MODE.IsContinue = true;
        game.database.gameConfig.multiplayer.convoy.maxDuration = 590;
        for (int rejoin = 1; rejoin <= 2; rejoin++)
        {
            var handler = new GameObject("GameHandler").AddComponent<BusSimulator.Multiplayer.MultiplayerGameHandler>();
            EventManager.TriggerEvent(new GameplayEvent.AllPlayerReady());
            StandIn.RunFrames(3);
            Assert.Equal(rejoin, popups.FindAll(t => t == game.GetLanguage("multiplayer_popup_timesup_title")).Count);
            Object.DestroyImmediate(handler.gameObject);
        }
    }

    /// <summary>
    /// Entering the lobby with a changed custom livery: the image holder resizes it and the
    /// livery server stores it for the player; another client's download gets it back. After a
    /// reset the livery is deleted; while the server is down the change stays pending.
    /// </summary>
    [Fact]
    public void CustomLiveryIsUploadedDownloadedAndDeletedOnTheLiveryServer()
    {
        GameController game = Boot(nameof(CustomLiveryIsUploadedDownloadedAndDeletedOnTheLiveryServer));
        BuildMultiplayer();
        BusSimulator.Modules.BussidAPI api = new GameObject("BussidAPI").AddComponent<BusSimulator.Modules.BussidAPI>();
        api.account = BusSimulator.BackendController.AccountController.Instance;
        string playFabId = PlayFabServer.CurrentPlayer.PlayFabId;
        game.player.settings.customLivery.AddLivery(new BusLiveryModel { busID = game.player.selectedBusID, liveryName = "mine", liveryFile = "unused" });
        var livery = new Texture2D(64, 32);
        LiveryStandIn.LiveryServer.Start();
        try
        {
            bool done = false, failed = false;
            BOImageHolder.Instance.PrepareResizeImage(livery, () => done = true);
            Assert.True(StandIn.RunUntil(() => done, 60));
            PlayerPrefs.SetInt("liveryChanged", 1);
            done = false;
            api.SendLiveryFromBOImageHolder(() => done = true, () => failed = true);
            Assert.True(WaitHttp(() => done || failed));
            Assert.False(failed);
            Assert.NotNull(LiveryStandIn.LiveryServer.Livery(playFabId));
            Assert.Equal(0, PlayerPrefs.GetInt("liveryChanged"));

            Texture2D downloaded = null;
            api.Get(new BusSimulator.Modules.BussidAPI.GetRequest { playfabId = playFabId }, r => downloaded = r.image, () => failed = true);
            Assert.True(WaitHttp(() => downloaded != null || failed));
            Assert.Equal((64, 32), (downloaded.width, downloaded.height));

            game.player.settings.customLivery.RemoveLivery(game.player.selectedBusID);
            done = false;
            BOImageHolder.Instance.PrepareResizeImage(null, () => done = true);
            Assert.True(StandIn.RunUntil(() => done, 60));
            PlayerPrefs.SetInt("liveryChanged", 1);
            LiveryStandIn.LiveryServer.Stop();
            done = false;
            api.SendLiveryFromBOImageHolder(() => done = true, () => failed = true);
            Assert.True(WaitHttp(() => done || failed));
            Assert.True(failed);
            Assert.Equal(1, PlayerPrefs.GetInt("liveryChanged"));

            LiveryStandIn.LiveryServer.Start();
            done = failed = false;
            api.SendLiveryFromBOImageHolder(() => done = true, () => failed = true);
            Assert.True(WaitHttp(() => done || failed));
            Assert.True(done);
            Assert.Null(LiveryStandIn.LiveryServer.Livery(playFabId));
            Assert.Equal(0, PlayerPrefs.GetInt("liveryChanged"));
        }
        finally
        {
            LiveryStandIn.LiveryServer.Stop();
        }
    }

    // ---- building what the scenes hold ----

    /// <summary>The title scene's multiplayer object: auth, player queuer (view 2), game object handler, image holder, livery manager.</summary>
    internal static BOMultiplayerAuth BuildMultiplayer()
    {
        GameObject go = new GameObject("Multiplayer");
        go.SetActive(false);
        go.AddComponent<PhotonView>();
        BOMultiplayerAuth auth = go.AddComponent<BOMultiplayerAuth>();
        BOPlayerQueuer queuer = go.AddComponent<BOPlayerQueuer>();
        BOGameObjectHandler handler = go.AddComponent<BOGameObjectHandler>();
        handler.playerQueuer = queuer;
        handler.DestroyedInScene = new[] { "main" };
        go.AddComponent<BOImageHolder>();
        go.AddComponent<BOLiveryManager>().sendMethod = BOLiveryManager.SendMethod.BUSSID_SERVER;
        go.SetActive(true);
        handler.loadedScenes.Add("main");

        GameObject container = new GameObject("OnlinePlayerContainer");
        container.SetActive(false);
        container.AddComponent<PhotonView>();
        container.AddComponent<NetworkCar>();
        Resources.Register("MultiplayerModules/OnlinePlayerContainer", container);
        return auth;
    }

    /// <summary>Connects through the PlayFab token, then joins a room that another player ("Host", host-id) owns.</summary>
    internal static PhotonPlayer JoinRemoteRoom(BOMultiplayerAuth auth)
    {
        auth.ConnectPhotonServerRegion(CloudRegionCode.asia);
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.connectedAndReady, 300));
        var properties = new Hashtable { { "C0", "Convoy" }, { "C1", "JKT" }, { "C2", "BDG" }, { "C3", MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY }, { "C4", BOMultiplayerAuth.RoomType.OPEN }, { "ownr", "host-id" } };
        PhotonStandIn.CreateRemoteRoom("Convoy", new RoomOptions { MaxPlayers = 4, CustomRoomProperties = properties }, null, "Host", "host-id");
        Assert.True(auth.JoinRoom("Convoy", false));
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.inRoom, 60));
        return PhotonNetwork.masterClient;
    }

    /// <summary>Runs frames until done, sleeping a little between them while HTTP answers in real time.</summary>
    internal static bool WaitHttp(Func<bool> done)
    {
        for (int i = 0; i < 400 && !done(); i++)
        {
            System.Threading.Thread.Sleep(5);
            StandIn.RunFrames(1);
        }
        return done();
    }

    internal static List<string> ListenPopups()
    {
        var titles = new List<string>();
        EventManager.AddListener<UIEvent.ShowPopup>(e => titles.Add(e.parameter.title));
        return titles;
    }
}
