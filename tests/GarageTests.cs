using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BusSimulator.Core;
using BusSimulator.Menu;
using BusSimulator.Shop;
using Host;
using PlayFab.LocalServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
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

        public T Field<T>(object target, string name) => (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

        /// <summary>Taps the button of the open popup whose label starts with the text.</summary>
        public void Press(string label)
        {
            Assert.True(Popup.gameObject.activeSelf, "no popup open");
            Popup.ButtonsParent.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text.StartsWith(label)).onClick.Invoke();
            StandIn.RunFrames(2);
        }

        public void RunUntil(Func<bool> done) => Assert.True(StandIn.RunUntil(done, 600), string.Join("\n", Logs.Concat(Debug.Exceptions.Select(e => e.ToString()))));
    }

    public static System.Collections.Generic.List<string> Logs = new System.Collections.Generic.List<string>();
    static Scene Start(string name, int cash = 100000, params string[] ownedBuses)
    {
        var s = new Scene { DataPath = Path.Combine(Path.GetTempPath(), "bus-tests", name) };
        if (Directory.Exists(s.DataPath)) Directory.Delete(s.DataPath, true);
        MainScene.Setup(s.DataPath);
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
            a.prefab.AddComponent<MeshRenderer>();
            a.prefab.tag = "AccessoryObject";
            Child(a.prefab, "text").AddComponent<TMPro.TextMeshPro>();
            a.prefab.SetActive(false);
        }
        s.RunUntil(() => s.Game.firstLoginExecuted);
        StandIn.RunFrames(2);

        TitleScreenController title = TitleScreenController.Instance;
        s.LoadBus = title.LoadBus;
        s.Holder = title.menuHolder;
        s.Popup = Object.FindObjectOfType<PopupListener>().Popup;
        s.Popup.ButtonTemplate.gameObject.AddComponent<Image>();
        s.Popup.ButtonTemplate.gameObject.AddComponent<LayoutElement>();
        Child(s.Popup.ButtonTemplate.gameObject, "label").AddComponent<Text>();

        // Garage menu.
        GameObject garage = Inactive("GarageMenu", s.Holder.gameObject);
        s.Garage = garage.AddComponent<GarageMenu>();
        s.Garage.MenuId = "GarageMenu";
        s.Garage.ChooseBusMenu = Child(garage, "ChooseBus").AddComponent<ChooseBus>();
        Set(s.Garage.ChooseBusMenu, "_BusGarage", s.LoadBus);
        s.Tabs = Inactive("Tabs", garage).AddComponent<GarageTabs>();
        s.Cart = Child(garage, "Cart").AddComponent<Cart>();
        Set(s.Cart, "garageTabs", s.Tabs);
        GameObject cartItem = Inactive("CartItemView", null);
        Wire(cartItem.AddComponent<CartItemView>());
        Set(s.Cart, "cartItemViewPrefab", cartItem);

        s.Livery = SubMenu<LiverySubMenu>(s, garage);
        s.Livery.garageMenu = s.Garage;
        s.Horn = SubMenu<HornSubMenu>(s, garage);
        s.Horn.garageMenu = s.Garage;
        s.Horn.customHornMenu = new CustomHornMenu[1];
        foreach (string f in new[] { "hornButton", "pickButton", "resetButton" })
            typeof(CustomHornMenu).GetField(f).SetValueDirect(__makeref(s.Horn.customHornMenu[0]), Child(s.Horn.gameObject, f).AddComponent<Button>());
        s.Horn.customHornMenu[0].pathText = Child(s.Horn.gameObject, "path").AddComponent<Text>();
        s.Accessory = SubMenu<AccessorySubMenu>(s, Child(garage, "AccessoryPanel"));
        s.Accessory.garageMenu = s.Garage;
        s.Accessory.AccessoryTypes = new[] { 0, 1, 2 };
        GameObject itemView = Inactive("AccessoryItemView", null);
        Wire(itemView.AddComponent<AccessoryItemView>());
        s.Accessory.accessoryItemViewPrefab = itemView;
        s.Tabs.tabs = new GarageSubMenu[] { s.Livery, s.Horn, s.Accessory }.Select(m => new GarageTabs.Tab { button = Child(s.Tabs.gameObject, "TabButton").AddComponent<Button>(), subMenu = m }).ToArray();
        s.Tabs.gameObject.SetActive(true);

        s.ColorWindow = Child(garage, "ColorWindow").AddComponent<CustomColorWindow>();
        s.ColorWindow.colorPicker = Child(s.ColorWindow.gameObject, "Picker").AddComponent<ColorPicker>();
        Wire(s.ColorWindow);
        s.ColorWindow.panel.SetActive(false);
        Register(s.Holder, s.Garage);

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
        menu.tabHandler = s.Tabs;
        menu.cart = s.Cart;
        return menu;
    }

    /// <summary>Wires each new object's engine fields as the inspector does, and enters it in the holder's menus.</summary>
    static void Register(MenusHolder holder, MenuController menu)
    {
        foreach (MonoBehaviour b in menu.GetComponentsInChildren<MonoBehaviour>(true)) Wire(b);
        var model = new MenuModel { Id = menu.MenuId, Controller = menu };
        holder.Menus.Add(model);
        typeof(MenusHolder).GetMethod("PopulateMenus", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(holder, new object[] { new[] { model } });
    }

    static void Wire(Component c) => typeof(MainScene).GetMethod("WireEngineFields", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { c.gameObject });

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
            container.ID = "RT" + type + "I0";
            GameObject pinObject = Child(container.gameObject, "pin");
            pinObject.AddComponent<SpriteRenderer>();
            pinObject.AddComponent<BoxCollider>();
            var pin = pinObject.AddComponent<InteractablePin>();
            pin.accessoryTypes = new[] { type };
            pin.container = container;
            if (type == 0)
            {
                var colorPin = Child(container.gameObject, "colorPin");
                colorPin.AddComponent<SpriteRenderer>();
                colorPin.AddComponent<BoxCollider>();
                colorPin.AddComponent<InteractableColorPin>().container = container;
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

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static void Set(object target, string field, object value) => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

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
        Assert.Equal(1f, s.Field<CanvasGroup>(s.Garage, "_TabButtons").alpha);

        s.Garage.ChooseBusMenu.Up();
        s.RunUntil(() => s.Garage.ChooseBusMenu.BusIdText.text == "bus02");
        Assert.Equal("bus02-default", BodyTexture(s.LoadBus.CurrentActiveBus).name);
        Assert.Equal(0f, s.Field<CanvasGroup>(s.Garage, "_TabButtons").alpha);
        Assert.True(s.Field<Button>(s.Garage, "_SelectButton").gameObject.activeSelf);

        s.Field<Button>(s.Garage, "_SelectButton").onClick.Invoke();
        s.RunUntil(() => s.Game.player.selectedBusID == "bus02");
        StandIn.RunFrames(3);
        Assert.Equal("bus02", s.Account.GetData("BUSSID_SelectedBusId"));
        Assert.Equal(1f, s.Field<CanvasGroup>(s.Garage, "_TabButtons").alpha);
        Assert.Equal(1, PlayerPrefs.GetInt("liveryChanged"));
        Assert.Empty(Debug.Exceptions);
    }
}
