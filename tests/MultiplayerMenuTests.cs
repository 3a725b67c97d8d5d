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
using Host;
using PlayFab.LocalServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static MultiplayerTests;

public class MultiplayerMenuTests
{
    /// <summary>
    /// In a gameplay scene a rival's bus shows the livery it keeps on the livery server; the pause
    /// menu's reporter lists it, the player picks reasons and sends the report, the report server
    /// stores it, and the rival's bus goes back to its default livery.
    /// </summary>
    [Fact]
    public void ReportedLiveryIsStoredOnTheServerAndHiddenOnTheRivalsBus()
    {
        GameController game = StartGame(nameof(ReportedLiveryIsStoredOnTheServerAndHiddenOnTheRivalsBus));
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
                Assert.True(http.PostAsync("http://127.0.0.1:8090/livery/upload", form).Result.IsSuccessStatusCode);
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
        GameController game = StartGame(nameof(ChatSendsAndShowsMessagesOverRpcAndPhotonChat));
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
        MainScene.WireEngineFields(line.gameObject);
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

    // ---- building what the scenes and prefabs hold ----

    const int ChatViewId = 7;

    /// <summary>The room menu's chat spawner with the chat prefab of the system (view ChatViewId for RPC chat): spawned and connected.</summary>
    static ChatController SpawnChat(ChatSpawner.ChatSystem system, ChatActionButton button)
    {
        GameObject prefab = new GameObject(system == ChatSpawner.ChatSystem.PhotonChat ? "Chat_PhotonChat" : "Chat_RPC");
        prefab.SetActive(false);
        prefab.AddComponent<RectTransform>();
        prefab.AddComponent<CanvasGroup>();
        if (system == ChatSpawner.ChatSystem.RPCChat) prefab.AddComponent<PhotonView>().viewID = ChatViewId;
        ChatController chat = system == ChatSpawner.ChatSystem.PhotonChat ? prefab.AddComponent<ChatControllerPhotonChat>() : (ChatController)prefab.AddComponent<ChatControllerRPC>();
        MainScene.WireEngineFields(prefab);
        chat.MessageItemPrefab = new GameObject("MessageItem");
        chat.MessageItemPrefab.AddComponent<RectTransform>();
        chat.MessageItemPrefab.AddComponent<CanvasGroup>();
        MainScene.WireEngineFields(chat.MessageItemPrefab.AddComponent<MessageItem>().gameObject);
        Resources.Register(prefab.name, prefab);
        Resources.Register("MessageItem", chat.MessageItemPrefab);
        prefab.SetActive(true);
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
        foreach (MonoBehaviour behaviour in bus.GetComponentsInChildren<MonoBehaviour>(true)) MainScene.WireEngineFields(behaviour.gameObject);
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
        MainScene.WireEngineFields(stats);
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

    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
    }
}
