using System.Collections.Generic;
using System.IO;
using System.Linq;
using BusSimulator.Backend.Client;
using BusSimulator.BackendController;
using BusSimulator.Menu;
using Facebook.Unity;
using Host;
using PlayFab.LocalServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MultiplayerTests;
using static TestScene;

public class SignInTests
{
    static string PopupMessage()
    {
        return ThePopup.MessageText.text;
    }

    /// <summary>
    /// Login events after the start: the device finds its account; a Facebook prompt nobody accepts
    /// fails; an accepted one creates the Facebook account and loads it, and finds it the next time.
    /// </summary>
    [Fact]
    public void LoginEventsFindTheExistingAccountOrCreateOne()
    {
        GameController gameController = Boot(nameof(LoginEventsFindTheExistingAccountOrCreateOne));
        ServerAccount deviceAccount = PlayFabServer.CurrentPlayer;
        var codes = new List<Account.LoginResultCode>();
        int errors = 0;

        EventManager.TriggerEvent(new BackendEvent.DeviceIDLogin(true, false, codes.Add, () => errors++));
        StandIn.RunFrames(5);
        Assert.Equal(new[] { Account.LoginResultCode.ExistingAccount }, codes);
        Assert.Same(deviceAccount, PlayFabServer.CurrentPlayer);
        Assert.Single(PlayFabServer.Accounts);

        // Nobody accepts the Facebook prompt: the login fails and no account is made.
        EventManager.TriggerEvent(new BackendEvent.FacebookLogin(false, true, false, false, true, codes.Add, () => errors++));
        StandIn.RunFrames(5);
        Assert.Equal(1, errors);
        Assert.Single(PlayFabServer.Accounts);

        FB.StandInAcceptLogin("fb-1", new Dictionary<string, object> { { "name", "Budi" } });
        EventManager.TriggerEvent(new BackendEvent.FacebookLogin(true, true, false, false, true, codes.Add, () => errors++));
        Assert.True(StandIn.RunUntil(() => codes.Count == 2, 100));
        ServerAccount fbAccount = PlayFabServer.FindByFacebook("fb-1");
        Assert.Equal(Account.LoginResultCode.NewAccount, codes[1]);
        Assert.Same(fbAccount, PlayFabServer.CurrentPlayer);
        Assert.Equal("Budi", AccountController.Instance.FBNameTemp);
        Assert.Equal(fbAccount.Inventory.Select(i => i.ItemId), gameController.player.inventory.Select(i => i.ItemId));

        EventManager.TriggerEvent(new BackendEvent.FacebookLogin(false, true, false, false, false, codes.Add, () => errors++));
        Assert.True(StandIn.RunUntil(() => codes.Count == 3, 100));
        Assert.Equal(Account.LoginResultCode.ExistingAccount, codes[2]);
        Assert.Equal(2, PlayFabServer.Accounts.Count);
        Assert.Equal(1, errors);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The data load of an account that already played on this device: the login fail-safe mends
    /// the selected bus, duplicate buses leave the player's inventory (and the server's), and the
    /// Facebook data record of a linked account reaches the player's prefs.
    /// </summary>
    [Fact]
    public void DataLoadMendsTheAccountAndRestoresFacebookData()
    {
        ServerAccount account = null;
        GameController gameController = Boot(nameof(DataLoadMendsTheAccountAndRestoresFacebookData), () =>
        {
            PlayerPrefs.SetString("CustomDeviceID", "device-1");
            account = PlayFabServer.CreateAccount("device-1", "fb-9");
            account.GiftGranted = true;
            foreach (string bus in new[] { "bus02", "bus03", "bus02", "bus03" }) PlayFabServer.Grant(account, "bus-main", bus);
            account.SetData("BUSSID_SelectedBusId", "bus01");
            account.SetData("facebookData", "{\"Name\":\"Budi\",\"Email\":\"budi@example.com\"}");
        });

        Assert.Same(account, PlayFabServer.CurrentPlayer);
        Assert.Equal("bus02", gameController.player.selectedBusID);
        Assert.Equal(new[] { "bus02", "bus03" }, account.Inventory.Select(i => i.ItemId));
        Assert.Equal(new[] { "bus02", "bus03" }, gameController.player.inventory.Select(i => i.ItemId));
        // The Facebook link is judged from the account info of the previous load, so a reload restores it.
        bool loaded = false;
        EventManager.TriggerEvent(new BackendEvent.LoadPlayerData(() => loaded = true, null));
        Assert.True(StandIn.RunUntil(() => loaded, 100));
        Assert.Equal("Budi", PlayerPrefs.GetString("FBname"));
        Assert.Equal("budi@example.com", AccountController.Instance.FacebookUserInfo.Email);
        Assert.Equal(1, PlayerPrefs.GetInt("GIFT"));
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// Title data closes the game: maintenance shows the server's notice after the start and
    /// turns a Facebook login away (no account made); a newer game version asks for an update.
    /// </summary>
    [Fact]
    public void GameStatusGatesShowAPopupAndTurnLoginsAway()
    {
        Boot(nameof(GameStatusGatesShowAPopupAndTurnLoginsAway), () =>
        {
            PlayFabServer.Data.TitleData["maintenance_mode"] = "1";
            PlayFabServer.Data.TitleData["maintenance_notice"] = "Back at noon";
        });
        Assert.Equal("Back at noon", PopupMessage());

        int errors = 0;
        FB.StandInAcceptLogin("fb-1", null);
        EventManager.TriggerEvent(new BackendEvent.FacebookLogin(false, true, false, false, true, code => { }, () => errors++));
        StandIn.RunFrames(10);
        Assert.Equal(1, errors);
        Assert.Null(PlayFabServer.FindByFacebook("fb-1"));

        Boot(nameof(GameStatusGatesShowAPopupAndTurnLoginsAway), () => PlayFabServer.Data.TitleData["game_version"] = "2");
        Assert.Equal(GameController.Instance.GetLanguage("popup_newversion"), PopupMessage());
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// A banned account: the error reaches the UI log and the ban popup names the device; the
    /// start goes no further. A login that fails otherwise (a device without an id) goes on
    /// offline with the player saved in PlayerPrefs.
    /// </summary>
    [Fact]
    public void LoginErrorsShowTheBanOrGoOnOffline()
    {
        StartEngine(nameof(LoginErrorsShowTheBanOrGoOnOffline));
        PlayerPrefs.SetString("CustomDeviceID", "device-1");
        PlayFabServer.CreateAccount("device-1").Banned = true;
        GameObject logObject = new GameObject("Log");
        logObject.SetActive(false);
        Text log = logObject.AddComponent<LogListener>().Log = logObject.AddComponent<Text>();
        logObject.SetActive(true);
        GameController gameController = MainScene.Build();
        StandIn.RunFrames(30);
        Assert.False(gameController.firstLoginExecuted);
        Assert.Contains("1002", log.text);
        Assert.EndsWith("device id:device-1", PopupMessage());
        Assert.Null(PlayFabServer.CurrentPlayer);

        gameController = Boot(nameof(LoginErrorsShowTheBanOrGoOnOffline), () =>
        {
            PlayerPrefs.SetString("CustomDeviceID", "");
            PlayerPrefs.SetInt("cash", 1234);
            PlayerPrefs.SetInt("gold", 7);
            PlayerPrefs.SetString("busId", "bus03");
            PlayerPrefs.SetString("name", "Sari");
        });
        Assert.Empty(PlayFabServer.Accounts);
        Assert.Equal(1234, (int)gameController.player.cash);
        Assert.Equal(7, gameController.player.gold);
        Assert.Equal("bus03", gameController.player.selectedBusID);
        Assert.Equal("Sari", AccountController.Instance.PlayerName);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<MainMenu>());
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The profile menu: a name another player holds is refused and a free one is saved; unlinking
    /// Facebook clears the link on the server, the saved picture and the buttons.
    /// </summary>
    [Fact]
    public void ProfileSavesTheNameAndUnlinksFacebook()
    {
        ServerAccount account = null;
        string picture = null;
        Boot(nameof(ProfileSavesTheNameAndUnlinksFacebook), () =>
        {
            PlayerPrefs.SetString("CustomDeviceID", "device-1");
            account = PlayFabServer.CreateAccount("device-1", "fb-9");
            PlayFabServer.CreateAccount().DisplayName = "Taken";
            picture = Path.Combine(Application.persistentDataPath, "ProfilePicture.png");
            File.WriteAllBytes(picture, new Texture2D(2, 2).EncodeToPNG());
        });
        ProfileMenu profile = Add<ProfileMenu>("ProfileMenu");
        profile.gameObject.SetActive(true);
        Assert.Equal("ID: " + account.PlayFabId, profile.PlayfabIdText.text);
        Assert.True(profile.UnlinkFBButton.gameObject.activeSelf);

        profile.PlayerNameInputField.text = "Taken";
        profile.SavePlayerName();
        StandIn.RunFrames(10);
        Assert.Null(account.DisplayName);
        Assert.Equal(GameController.Instance.GetLanguage("profilemenu_savedisplayname_namenotavailable"), PopupMessage());
        Assert.True(profile.SetPlayerNameButton.interactable);

        profile.PlayerNameInputField.text = "Sari";
        profile.SavePlayerName();
        StandIn.RunFrames(10);
        Assert.Equal("Sari", account.DisplayName);
        Assert.Equal("Sari", PlayerPrefs.GetString("name"));
        Assert.Equal(GameController.Instance.GetLanguage("profilemenu_savedisplayname_success"), PopupMessage());

        profile.UnlinkFBButton.onClick.Invoke();
        StandIn.RunFrames(10);
        Assert.Null(account.FacebookId);
        Assert.False(File.Exists(picture));
        Assert.True(profile.LinkFBButton.gameObject.activeSelf);
        Assert.False(profile.UnlinkFBButton.gameObject.activeSelf);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// Opening the link menu when the Facebook user has no account of their own links them to the
    /// player's account; their profile is fetched, its picture saved as ProfilePicture.png and
    /// shown, and their data stored on the server.
    /// </summary>
    [Fact]
    public void LinkMenuLinksFacebookAndShowsTheProfilePicture()
    {
        Boot(nameof(LinkMenuLinksFacebookAndShowsTheProfilePicture));
        ServerAccount account = PlayFabServer.CurrentPlayer;
        string source = Path.Combine(Application.persistentDataPath, "fb.png");
        File.WriteAllBytes(source, new Texture2D(4, 3).EncodeToPNG());
        FB.StandInAcceptLogin("fb-5", new Dictionary<string, object>
        {
            { "name", "Budi" },
            { "picture", new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", "file://" + source } } } } },
        });
        DisplayPicture display = Add<DisplayPicture>("DisplayPicture");
        display.gameObject.SetActive(true);
        ProfileMenu profile = Add<ProfileMenu>("ProfileMenu");
        profile.gameObject.SetActive(true);
        LinkFBMenu linkMenu = Add<LinkFBMenu>("LinkFBMenu");
        linkMenu.ProfileMenu = profile;

        linkMenu.gameObject.SetActive(true);
        Assert.True(WaitHttp(() => account.GetData("facebookData") != null));
        Assert.Equal("fb-5", account.FacebookId);
        Assert.Contains("Budi", account.GetData("facebookData"));
        Assert.Equal(GameController.Instance.GetLanguage("popup_linkfb_sukses"), PopupMessage());
        Assert.True(profile.UnlinkFBButton.gameObject.activeSelf);
        Assert.Equal(4, display.DisplayPhoto.sprite.texture.width);
        Texture2D saved = new Texture2D(2, 2);
        saved.LoadImage(File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "ProfilePicture.png")));
        Assert.Equal(3, saved.height);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The Facebook user already has an account: the link menu logs back in by device and offers
    /// the choice; option A drops the device's account (it has no Facebook link), moves this device
    /// to the Facebook account and loads its player. Logging out of Facebook from the dialogue
    /// then signs Facebook out before the caller goes on.
    /// </summary>
    [Fact]
    public void LinkNewFacebookAccountMovesTheDeviceToIt()
    {
        ServerAccount fbAccount = null;
        Boot(nameof(LinkNewFacebookAccountMovesTheDeviceToIt), () =>
        {
            fbAccount = PlayFabServer.CreateAccount(facebookId: "fb-7");
            fbAccount.GiftGranted = true;
            fbAccount.DisplayName = "Budi";
            fbAccount.SetCurrency("RP", 5000);
            PlayFabServer.Grant(fbAccount, "bus-main", "bus03");
        });
        ServerAccount deviceAccount = PlayFabServer.CurrentPlayer;
        string picture = Path.Combine(Application.persistentDataPath, "fb.png");
        File.WriteAllBytes(picture, new Texture2D(2, 2).EncodeToPNG());
        FB.StandInAcceptLogin("fb-7", new Dictionary<string, object>
        {
            { "name", "Budi K" },
            { "picture", new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", "file://" + picture } } } } },
        });
        ProfileMenu profile = Add<ProfileMenu>("ProfileMenu");
        LinkFBMenu linkMenu = Add<LinkFBMenu>("LinkFBMenu");
        linkMenu.ProfileMenu = profile;
        linkMenu.gameObject.SetActive(true);
        StandIn.RunFrames(20);
        Assert.Equal("Budi K", linkMenu.FBnameText.text);
        Assert.Same(deviceAccount, PlayFabServer.CurrentPlayer);

        linkMenu.transform.Find("LinkNewFBButton").GetComponent<Button>().onClick.Invoke();
        Assert.True(WaitHttp(() => !linkMenu.gameObject.activeSelf));
        StandIn.RunFrames(2);
        Assert.DoesNotContain(deviceAccount, PlayFabServer.Accounts);
        Assert.Equal(deviceAccount.AndroidDeviceId, fbAccount.AndroidDeviceId);
        Assert.Same(fbAccount, PlayFabServer.CurrentPlayer);
        Assert.Equal(5000, (int)GameController.Instance.player.cash);
        Assert.Equal("Budi", profile.PlayerNameInputField.text);
        Assert.Equal(GameController.Instance.GetLanguage("popup_linkfb_sukses"), PopupMessage());

        LogoutFBDialogue dialogue = Add<LogoutFBDialogue>("LogoutFBDialogue");
        dialogue.gameObject.SetActive(true);
        bool signedOutFirst = false;
        EventManager.TriggerEvent(new UIEvent.ShowLogoutFBDialogue(LogoutFBDialogue.LogoutText.LoginWithOtherFB, () => signedOutFirst = !FB.IsLoggedIn));
        Assert.True(dialogue.Dialogue.activeSelf);
        Assert.Equal("LoginWithOtherFB", dialogue.Text.text);
        dialogue.Yes();
        Assert.True(signedOutFirst);
        Assert.False(dialogue.Dialogue.activeSelf);
        Assert.Empty(Debug.Exceptions);
    }
}
