using System;
using System.IO;
using System.Linq;
using BusSimulator.Core;
using BusSimulator.Menu;
using BusSimulator.Shop;
using Host;
using PlayFab.LocalServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestScene;
using DeadMosquito.AndroidGoodies;
using Object = UnityEngine.Object;

public class GarageTests
{
    /// <summary>
    /// Signs in with the bus prefabs registered, then builds the garage and shop as the title
    /// scene holds them: garage menu with bus chooser, tabs (livery, horn, accessory, colour
    /// window) and cart, and the shop menu with its bus chooser.
    /// </summary>
    class Scene
    {
        public GameController Game;
        public LoadBusModel LoadBus;
        public MenusHolder Holder;
        public Popup Popup;
        public GarageMenu Garage;
        public GarageTabs Tabs;
        public LiverySubMenu Livery;
        public HornSubMenu Horn;
        public AccessorySubMenu Accessory;
        public Cart Cart;
        public CustomColorWindow ColorWindow;
        public ShopMenu Shop;
        public string DataPath;
        public ServerAccount Account => PlayFabServer.CurrentPlayer;

        /// <summary>Taps the button of the open popup whose label starts with the text.</summary>
        public void Press(string label)
        {
            Assert.True(Popup.gameObject.activeSelf, "no popup open\n" + Trace());
            string shown = Game.GetLanguage(label);
            Popup.ButtonsParent.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text.StartsWith(shown ?? label)).onClick.Invoke();
            StandIn.RunFrames(2);
        }

        public void RunUntil(Func<bool> done) => Assert.True(StandIn.RunUntil(done, 600), Trace());
    }

    /// <summary>The errors and exceptions logged since the start, for failure messages.</summary>
    static readonly System.Collections.Generic.List<string> Logs = new System.Collections.Generic.List<string>();
    static string Trace() => string.Join("\n", Logs.Concat(Debug.Exceptions.Select(e => e.ToString())));

    static Scene Start(string name, int cash = 100000, params string[] ownedBuses)
    {
        var s = new Scene { DataPath = StartEngine(name) };
        Logs.Clear();
        Application.logMessageReceived += (m, st, t) => { if (t != LogType.Log) Logs.Add(t + ": " + m); };
        foreach (string id in new[] { "bus01", "bus02", "bus03" })
        {
            Resources.Register("PreviewBus/" + id, BusPrefab(id));
            Resources.Register("Bus/" + id, Inactive(id, null));
        }
        PlayerPrefs.SetString("CustomDeviceID", "garage-device");
        ServerAccount account = PlayFabServer.CreateAccount("garage-device");
        account.SetCurrency("RP", cash);
        foreach (string id in ownedBuses) PlayFabServer.Grant(account, "bus-main", id);
        s.Game = MainScene.Build();
        foreach (Accessory a in s.Game.database.accessoryList.accessoryList)
        {
            // The accessory list's prefab of each accessory: a tagged renderer and a text mesh.
            a.prefab = new GameObject(a.id);
            a.prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            a.prefab.tag = "AccessoryObject";
            Child(a.prefab, "text").AddComponent<TMPro.TextMeshPro>();
        }
        s.RunUntil(() => s.Game.firstLoginExecuted);
        StandIn.RunFrames(2);

        TitleScreenController title = TitleScreenController.Instance;
        s.LoadBus = title.LoadBus;
        s.Holder = title.menuHolder;
        s.Popup = ThePopup;

        // Garage menu.
        GameObject garage = Inactive("GarageMenu", s.Holder.gameObject);
        s.Garage = garage.AddComponent<GarageMenu>();
        s.Garage.MenuId = "GarageMenu";
        s.Garage.ChooseBusMenu = Child(garage, "ChooseBus").AddComponent<ChooseBus>();
        Set(s.Garage.ChooseBusMenu, "_BusGarage", s.LoadBus);
        s.Tabs = Inactive("Tabs", garage).AddComponent<GarageTabs>();
        s.Cart = Child(garage, "Cart").AddComponent<Cart>();
        Set(s.Cart, "garageTabs", s.Tabs);
        Set(s.Cart, "costText", new[] { Child(s.Cart.gameObject, "cost").AddComponent<Text>() });
        GameObject cartItem = Inactive("CartItemView", null);
        cartItem.AddComponent<CartItemView>();
        Wire(cartItem);
        Set(s.Cart, "cartItemViewPrefab", cartItem);

        s.Livery = SubMenu<LiverySubMenu>(s, garage);
        s.Livery.garageMenu = s.Garage;
        s.Horn = SubMenu<HornSubMenu>(s, garage);
        s.Horn.garageMenu = s.Garage;
        // One slot per default horn.
        s.Horn.customHornMenu = new CustomHornMenu[s.Game.database.defaultHorns.Length];
        for (int i = 0; i < s.Horn.customHornMenu.Length; i++)
        {
            foreach (string f in new[] { "hornButton", "pickButton", "resetButton" })
                typeof(CustomHornMenu).GetField(f).SetValueDirect(__makeref(s.Horn.customHornMenu[i]), Child(s.Horn.gameObject, f + i).AddComponent<Button>());
            s.Horn.customHornMenu[i].pathText = Child(s.Horn.gameObject, "path" + i).AddComponent<Text>();
        }
        s.Accessory = SubMenu<AccessorySubMenu>(s, Child(garage, "AccessoryPanel"));
        s.Accessory.garageMenu = s.Garage;
        s.Accessory.AccessoryTypes = new[] { 0, 1, 2 };
        GameObject itemView = Inactive("AccessoryItemView", null);
        itemView.AddComponent<AccessoryItemView>();
        Wire(itemView);
        s.Accessory.accessoryItemViewPrefab = itemView;
        s.Tabs.tabs = new GarageSubMenu[] { s.Livery, s.Horn, s.Accessory }.Select(m => new GarageTabs.Tab { button = Child(s.Tabs.gameObject, "TabButton").AddComponent<Button>(), subMenu = m }).ToArray();
        s.Tabs.gameObject.SetActive(true);

        s.ColorWindow = Child(garage, "ColorWindow").AddComponent<CustomColorWindow>();
        s.ColorWindow.colorPicker = Child(s.ColorWindow.gameObject, "Picker").AddComponent<ColorPicker>();
        Wire(s.ColorWindow.gameObject);
        s.ColorWindow.panel.SetActive(false);
        Register(s.Holder, s.Garage);
        foreach (GarageTabs.Tab tab in s.Tabs.tabs) Register(s.Holder, tab.subMenu);

        // Shop menu.
        GameObject shop = Inactive("ShopMenu", s.Holder.gameObject);
        s.Shop = shop.AddComponent<ShopMenu>();
        s.Shop.MenuId = "ShopMenu";
        ShopChooseBus chooser = Child(shop, "ShopChooseBus").AddComponent<ShopChooseBus>();
        Set(chooser, "_BusGarage", s.LoadBus);
        Set(s.Shop, "_shopChooseBusMenu", chooser);
        Register(s.Holder, s.Shop);
        return s;
    }

    static T SubMenu<T>(Scene s, GameObject parent) where T : GarageSubMenu
    {
        T menu = Child(parent, typeof(T).Name).AddComponent<T>();
        menu.MenuId = typeof(T).Name;
        menu.tabHandler = s.Tabs;
        menu.cart = s.Cart;
        return menu;
    }

    /// <summary>Wires each new object's engine fields as the inspector does, and enters it in the holder's menus.</summary>
    static void Register(MenusHolder holder, MenuController menu)
    {
        WireAll(menu.gameObject);
        holder.Menus.Add(Populate(holder, menu));
    }

    /// <summary>
    /// A preview bus as its prefab stands: the body renderer with the livery slots, and one
    /// root container with its pin per accessory type (roof, bumper, sticker).
    /// </summary>
    static GameObject BusPrefab(string id)
    {
        GameObject bus = Inactive(id, null);
        Set(bus.AddComponent<VehicleAccessoryController>(), "busID", id);
        GameObject body = Child(bus, "body");
        body.AddComponent<MeshRenderer>().sharedMaterials = Enumerable.Range(0, 6).Select(i => new Material((Shader)null)).ToArray();
        body.AddComponent<BusTexture>().doors = new BusTexture.MaterialConfig[0];
        for (int type = 0; type < 3; type++)
        {
            var container = Child(bus, "container" + type).AddComponent<AccessoryContainer>();
            container.transform.localPosition = new Vector3(2f * type, 0f, 0f);
            container.ID = "RT" + type + "I0";
            GameObject pinObject = Child(container.gameObject, "pin");
            pinObject.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            pinObject.AddComponent<SpriteRenderer>();
            pinObject.AddComponent<BoxCollider>();
            var pin = pinObject.AddComponent<InteractablePin>();
            pin.accessoryTypes = new[] { type };
            pin.container = container;
            if (type == 0)
            {
                var colorPin = Child(container.gameObject, "colorPin");
                colorPin.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                colorPin.transform.localPosition = Vector3.up;
                colorPin.AddComponent<SpriteRenderer>();
                colorPin.AddComponent<BoxCollider>();
                var cp = colorPin.AddComponent<InteractableColorPin>();
                cp.container = container;
                cp.accID = new[] { "acc1" };
            }
        }
        return bus;
    }

    static GameObject Inactive(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }


    static Texture2D BodyTexture(GameObject bus) => (Texture2D)bus.GetComponentInChildren<MeshRenderer>().sharedMaterials[4].mainTexture;

    /// <summary>
    /// The player owns two buses; the garage shows the active one with its default livery and its
    /// tabs; browsing to the other hides the tabs and offers Select, which makes it the active bus
    /// on the server, in the player's data and on screen.
    /// </summary>
    [Fact]
    public void GarageSelectsAnotherOwnedBusAsTheActiveBus()
    {
        Scene s = Start(nameof(GarageSelectsAnotherOwnedBusAsTheActiveBus), 100000, "bus01", "bus02");
        s.Holder.Goto("GarageMenu");
        s.RunUntil(() => s.Garage.ChooseBusMenu.BusIdText.text == "bus01");
        StandIn.RunFrames(3);
        Assert.Equal("bus01-default", BodyTexture(s.LoadBus.CurrentActiveBus).name);
        Assert.Equal(1f, Get<CanvasGroup>(s.Garage, "_TabButtons").alpha);
        // Dragging sideways turns the showroom.
        Input.StandInSetAxis("Mouse X", 1f);
        StandIn.RunFrames(1);
        Input.StandInSetAxis("Mouse X", 0f);
        Assert.NotEqual(Quaternion.identity, TitleScreenController.Instance.rotateGarasi.rotatingObject.transform.rotation);

        s.Garage.ChooseBusMenu.Up();
        s.RunUntil(() => s.Garage.ChooseBusMenu.BusIdText.text == "bus02");
        Assert.Equal("bus02-default", BodyTexture(s.LoadBus.CurrentActiveBus).name);
        Assert.Equal(0f, Get<CanvasGroup>(s.Garage, "_TabButtons").alpha);
        Assert.True(Get<Button>(s.Garage, "_SelectButton").gameObject.activeSelf);

        Get<Button>(s.Garage, "_SelectButton").onClick.Invoke();
        s.RunUntil(() => s.Game.player.selectedBusID == "bus02");
        StandIn.RunFrames(3);
        Assert.Equal("bus02", s.Account.GetData("BUSSID_SelectedBusId"));
        Assert.Equal(1f, Get<CanvasGroup>(s.Garage, "_TabButtons").alpha);
        Assert.Equal(1, PlayerPrefs.GetInt("liveryChanged"));

        // The player taps Up and leaves the garage at once, then comes back: the active bus shows and Up browses again.
        s.Garage.ChooseBusMenu.Up();
        s.Holder._navigatorButton.onClick.Invoke();
        StandIn.RunFrames(5);
        s.Holder.Goto("GarageMenu");
        s.RunUntil(() => s.LoadBus.CurrentActiveBusId == "bus02" && s.Garage.ChooseBusMenu.BusIdText.text == "bus02");
        s.Garage.ChooseBusMenu.Up();
        s.RunUntil(() => s.LoadBus.CurrentActiveBusId == "bus01" && s.Garage.ChooseBusMenu.BusIdText.text == "bus01");
        Assert.True(Debug.Exceptions.Count == 0, Trace());
    }

    static string WritePicture(Scene s, string file)
    {
        var picture = new Texture2D(8, 4);
        string path = Path.Combine(s.DataPath, file);
        File.WriteAllBytes(path, picture.EncodeToPNG());
        return path;
    }

    void OpenGarage(Scene s)
    {
        s.Holder.Goto("GarageMenu");
        s.RunUntil(() => s.Garage.ChooseBusMenu.BusIdText.text == "bus01");
        StandIn.RunFrames(3);
    }

    /// <summary>
    /// A picked picture previews on the bus; paying with too little money saves nothing; paying
    /// the fee writes livery/bus01.png and keeps the livery; leaving the tab with a new preview
    /// asks first and discards it; reset returns the default livery.
    /// </summary>
    [Fact]
    public void CustomLiveryIsPaidSavedConfirmedOnTabSwitchAndReset()
    {
        Scene s = Start(nameof(CustomLiveryIsPaidSavedConfirmedOnTabSwitchAndReset), 10000);
        OpenGarage(s);
        GameObject bus = s.LoadBus.CurrentActiveBus;
        AGGallery.StandInHandFile(WritePicture(s, "picked.png"));
        s.Livery.pickButton.onClick.Invoke();
        StandIn.RunFrames(2);
        s.Press("popup_devicegallery");
        s.RunUntil(() => s.Livery.applyButton.gameObject.activeSelf);
        Assert.Equal(1024, BodyTexture(bus).width);

        string money = s.Game.GetLanguage("popup_paymentalt_money");
        s.Livery.applyButton.onClick.Invoke();
        StandIn.RunFrames(2);
        s.Press(money);
        StandIn.RunFrames(10);
        string saved = Path.Combine(s.DataPath, "livery", "bus01.png");
        Assert.False(File.Exists(saved));
        Assert.Equal(10000, s.Account.Balance("RP"));

        s.Account.SetCurrency("RP", 60000);
        s.Livery.applyButton.onClick.Invoke();
        StandIn.RunFrames(2);
        s.Press(money);
        s.RunUntil(() => File.Exists(saved));
        StandIn.RunFrames(5);
        Assert.Equal(10000, s.Account.Balance("RP"));
        Assert.Equal(10000, (int)s.Game.player.cash);
        Assert.Equal("bus01.png", s.Game.player.settings.customLivery.GetLivery("bus01").liveryName);
        Texture2D livery = BodyTexture(bus);
        Assert.Equal(1024, livery.width);
        Assert.False(s.Livery.applyButton.gameObject.activeSelf);

        // A new preview, then the horn tab: the player is asked; yes discards the preview.
        AGGallery.StandInHandFile(WritePicture(s, "other.png"));
        s.Livery.pickButton.onClick.Invoke();
        StandIn.RunFrames(2);
        s.Press("popup_devicegallery");
        s.RunUntil(() => BodyTexture(bus) != livery);
        s.Tabs.tabs[1].button.onClick.Invoke();
        StandIn.RunFrames(2);
        Assert.Equal(s.Game.GetLanguage("garage_tab_navtitle"), s.Popup.TitleText.text);
        Assert.True(s.Livery.gameObject.activeSelf);
        s.Press("popup_yes");
        Assert.True(s.Horn.gameObject.activeSelf);
        Assert.False(s.Livery.gameObject.activeSelf);
        Assert.Same(livery, BodyTexture(bus));

        s.Tabs.tabs[0].button.onClick.Invoke();
        s.Livery.resetButton.onClick.Invoke();
        StandIn.RunFrames(2);
        s.Press("popup_yes");
        Assert.Equal("bus01-default", BodyTexture(bus).name);
        Assert.Null(s.Game.player.settings.customLivery.GetLivery("bus01"));
        Assert.True(Debug.Exceptions.Count == 0, Trace());
    }

    /// <summary>
    /// A picked file that is no sound is refused; a picked sound plays from its slot; a
    /// rewarded ad pays for it (no money taken) and saves horn/bus01/Horn-000.wav; reset deletes it.
    /// </summary>
    [Fact]
    public void CustomHornIsPaidByAdSavedAndReset()
    {
        Scene s = Start(nameof(CustomHornIsPaidByAdSavedAndReset));
        OpenGarage(s);
        s.Tabs.tabs[1].button.onClick.Invoke();
        string notes = Path.Combine(s.DataPath, "notes.txt"), picked = Path.Combine(s.DataPath, "horn.wav");
        File.WriteAllText(notes, "no sound");
        byte[] wav = System.Text.Encoding.ASCII.GetBytes("RIFF\u0004\0\0\0WAVE");
        File.WriteAllBytes(picked, wav);
        void Pick(string file)
        {
            AGFilePicker.StandInHandFile(file);
            s.Horn.customHornMenu[0].pickButton.onClick.Invoke();
            StandIn.RunFrames(2);
            s.Press("popup_devicegallery");
        }
        void PayByAd()
        {
            Tapdaq.AdManager.StandInMakeReady(Tapdaq.TDAdType.TDAdTypeRewardedVideo);
            s.Horn.applyButton.onClick.Invoke();
            StandIn.RunFrames(2);
            s.Press("\t\t" + s.Game.GetLanguage("popup_paymentalt_ad"));
            s.RunUntil(() => Tapdaq.AdManager.StandInShowing != null);
            Tapdaq.AdManager.StandInCloseAd(true);
        }
        Pick(notes);
        Assert.False(StandIn.RunUntil(() => s.Horn.customHornMenu[0].pathText.text.EndsWith("notes.txt"), 300));
        Pick(picked);
        s.RunUntil(() => s.Horn.customHornMenu[0].pathText.text.EndsWith("horn.wav"));
        Assert.True(s.Horn.applyButton.gameObject.activeSelf);

        s.Horn.customHornMenu[0].hornButton.onClick.Invoke();
        Assert.True(s.Horn.source.isPlaying);
        Assert.Equal("horn", s.Horn.source.clip.name);

        PayByAd();
        string saved = Path.Combine(s.DataPath, "horn", "bus01", "Horn-000.wav");
        s.RunUntil(() => File.Exists(saved));
        Assert.Equal(wav, File.ReadAllBytes(saved));
        Assert.Equal("Horn-000.wav", s.Game.player.settings.customHorn.GetBusHornModelAt("bus01", 0).fileName);
        Assert.Equal(100000, s.Account.Balance("RP"));
        Assert.False(s.Horn.applyButton.gameObject.activeSelf);

        // The player picks another sound for the same slot and pays again: the slot's file holds the new sound.
        string other = Path.Combine(s.DataPath, "other.wav");
        byte[] otherWav = System.Text.Encoding.ASCII.GetBytes("RIFF\u0008\0\0\0WAVEdata");
        File.WriteAllBytes(other, otherWav);
        Pick(other);
        s.RunUntil(() => s.Horn.customHornMenu[0].pathText.text.EndsWith("other.wav"));
        PayByAd();
        s.RunUntil(() => !s.Horn.applyButton.gameObject.activeSelf);
        Assert.True(File.Exists(saved));
        Assert.Equal(otherWav, File.ReadAllBytes(saved));

        s.Horn.customHornMenu[0].resetButton.onClick.Invoke();
        StandIn.RunFrames(2);
        s.Press("popup_yes");
        Assert.False(File.Exists(saved));
        Assert.Null(s.Game.player.settings.customHorn.GetBusHornModelAt("bus01", 0));
        Assert.True(Debug.Exceptions.Count == 0, Trace());
    }

    /// <summary>
    /// The shop buys a bus the player can pay for (server inventory and cash, local cash, the
    /// Bought button) and refuses one they cannot (InsufficientFunds popup, nothing bought).
    /// </summary>
    [Fact]
    public void ShopBuysABusWithCashAndRefusesWhenShort()
    {
        Scene s = Start(nameof(ShopBuysABusWithCashAndRefusesWhenShort), 200000);
        ShopChooseBus chooser = Get<ShopChooseBus>(s.Shop, "_shopChooseBusMenu");
        Button buy = Get<Button>(s.Shop, "_buyButton"), bought = Get<Button>(s.Shop, "_boughtButton");
        s.Holder.Goto("ShopMenu");
        s.RunUntil(() => s.LoadBus.CurrentActiveBusId == "bus01" && bought.gameObject.activeSelf);
        StandIn.RunFrames(3);

        chooser.Up();
        s.RunUntil(() => s.LoadBus.CurrentActiveBusId == "bus02");
        Assert.EndsWith("150,000", Get<Text>(chooser, "_BusPrice").text.Replace('.', ','));
        Assert.True(buy.gameObject.activeSelf);
        buy.onClick.Invoke();
        s.RunUntil(() => bought.gameObject.activeSelf);
        Assert.Contains("bus02", s.Account.Inventory.Select(i => i.ItemId));
        Assert.Equal(50000, s.Account.Balance("RP"));
        Assert.Equal(50000, (int)s.Game.player.cash);

        chooser.Up();
        s.RunUntil(() => s.LoadBus.CurrentActiveBusId == "bus03");
        buy.onClick.Invoke();
        s.RunUntil(() => s.Popup.gameObject.activeSelf);
        Assert.Equal(s.Game.GetLanguage("warning_shop_error_out_money"), s.Popup.MessageText.text);
        Assert.DoesNotContain("bus03", s.Account.Inventory.Select(i => i.ItemId));
        Assert.DoesNotContain("bus03", s.Game.player.inventory.Select(i => i.ItemId));
        Assert.Equal(50000, s.Account.Balance("RP"));

        // The player leaves on the last bus and the store drops it; reopened, the shop shows its first bus and price, not stuck loading.
        s.Press("popup_yes");
        s.Holder._navigatorButton.onClick.Invoke();
        StandIn.RunFrames(2);
        PlayFabServer.Data.Stores["bus"].Store.RemoveAll(i => i.ItemId == "bus03");
        s.Holder.Goto("ShopMenu");
        s.RunUntil(() => s.LoadBus.CurrentActiveBusId == "bus01" && bought.gameObject.activeSelf);
        Assert.Equal("Rp. 0", Get<Text>(chooser, "_BusPrice").text);
        Assert.False(TitleScreenController.Instance.menu.loadingListener.TextLoading.activeSelf);
        Assert.True(Debug.Exceptions.Count == 0, Trace());
    }

    /// <summary>
    /// In the accessory tab a pin lists what its container takes (not the bus's default there);
    /// a chosen accessory goes on the bus and into the cart with a colour picked for it; checkout
    /// buys it on the server and keeps it, with its colour, in the player's accessories; the
    /// colour of an owned accessory is saved at once.
    /// </summary>
    [Fact]
    public void AccessoryCartCheckoutBuysTheAccessoryWithItsColour()
    {
        Scene s = Start(nameof(AccessoryCartCheckoutBuysTheAccessoryWithItsColour));
        OpenGarage(s);
        s.Tabs.tabs[2].button.onClick.Invoke();
        StandIn.RunFrames(2);
        InteractablePin Pin(string container) => s.LoadBus.CurrentActiveBus.GetComponentsInChildren<InteractablePin>().First(p => p.container.ID == container);
        AccessoryItemView View(string id) => s.Accessory.contentParent.GetComponentsInChildren<AccessoryItemView>(true).First(v => v.ID == id);
        // The garage camera's pin raycaster, as the main scene holds it; a finger taps where a pin shows.
        Camera.main.transform.position = new Vector3(0f, 1f, -10f);
        Camera.main.gameObject.AddComponent<PinObjectRaycaster>().layerMask = ~0;
        StandIn.RunFrames(1);
        void Tap(Component pin)
        {
            Input.StandInSetTouches(new Touch { position = Camera.main.WorldToScreenPoint(pin.transform.position), phase = TouchPhase.Began });
            StandIn.RunFrames(1);
            Input.StandInSetTouches();
        }

        Tap(Pin("RT1I0"));
        Assert.False(View("acc2-RT1I0").gameObject.activeSelf);
        Tap(Pin("RT0I0"));
        Assert.True(View("acc1-RT0I0").gameObject.activeSelf);
        View("acc1-RT0I0").PurchaseToggle.isOn = true;
        AccessoryContainer roof = Pin("RT0I0").container;
        Assert.Equal("acc1", roof.SpawnedAccessory.id);
        Assert.Equal("Rp. 10.000", Get<Text[]>(s.Cart, "costText")[0].text);

        InteractableColorPin colorPin = roof.GetComponentInChildren<InteractableColorPin>();
        Tap(colorPin);
        s.ColorWindow.colorPicker.PickByUser(Color.red);
        s.ColorWindow.submitButton.onClick.Invoke();

        // Checkout while the game is under maintenance: the notice shows with no loading overlay left over it, nothing is bought.
        s.Game.lastGameStatus.MaintenanceMode = true;
        Get<Button>(s.Cart, "purchaseButton").onClick.Invoke();
        StandIn.RunFrames(2);
        s.Press("shop_buy");
        StandIn.RunFrames(5);
        Assert.Equal(s.Game.GetLanguage("maintenance_msg"), s.Popup.MessageText.text);
        Assert.False(TitleScreenController.Instance.menu.loadingListener.PlainLoading.activeSelf);
        Assert.Equal(100000, s.Account.Balance("RP"));
        s.Press("popup_ok");
        s.Game.lastGameStatus.MaintenanceMode = false;

        Get<Button>(s.Cart, "purchaseButton").onClick.Invoke();
        StandIn.RunFrames(2);
        s.Press("shop_buy");
        s.RunUntil(() => s.Account.GetData("BUSSID_Accessories_bus01") != null);
        StandIn.RunFrames(3);
        Assert.Equal(90000, s.Account.Balance("RP"));
        Assert.Equal(90000, (int)s.Game.player.cash);
        BusAccessoryData owned = s.Game.player.busAccessory;
        Assert.Contains("acc1-RT0I0", owned.GetBusAccessoryModel("bus01").purchaseIDs);
        Assert.Equal(Color.red, owned.GetBusAccessoryColor("bus01").GetCustomColor("acc1-RT0I0").color);
        Assert.True(s.Cart.IsEmpty());

        Tap(Pin("RT0I0"));
        Tap(colorPin);
        s.ColorWindow.colorPicker.PickByUser(Color.blue);
        s.ColorWindow.submitButton.onClick.Invoke();
        Assert.Equal(Color.blue, owned.GetBusAccessoryColor("bus01").GetCustomColor("acc1-RT0I0").color);
        Assert.True(s.Cart.IsEmpty());
        Assert.True(Debug.Exceptions.Count == 0, Trace());
    }
}
