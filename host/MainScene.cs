using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BusSimulator.BackendController;
using BusSimulator.Modules;
using BusSimulator.Menu;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Creates what the main scene would hold for the start, wired as the scene wires it: the
    /// persistent GameController (with its Database, BackendListener, GreedyManager and the
    /// AccountController), then the title screen with its menus, popup and loading overlays.
    /// </summary>
    public static class MainScene
    {
        /// <summary>The version of this build, as the scene's GameController holds it.</summary>
        public const int GameVersion = 1;

        /// <summary>
        /// Sets the stand-in engine up on the given data folder (null: BUS_DATA_PATH, or a folder of
        /// its own) and the game's server on its folder (null: BUS_SERVER_PATH, or a folder of its own).
        /// </summary>
        public static string Setup(string dataPath = null, string serverPath = null)
        {
            dataPath = dataPath ?? Environment.GetEnvironmentVariable("BUS_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "bus-data");
            Directory.CreateDirectory(dataPath);
            StandIn.Reset(dataPath);
            PlayFab.LocalServer.PlayFabServer.Open(serverPath ?? Environment.GetEnvironmentVariable("BUS_SERVER_PATH") ?? Path.Combine(Path.GetTempPath(), "bus-server"));
            // A new start: no script's listener from an earlier run is left on the game's events,
            // and the game modes are new, as in a new process.
            EventManager.RemoveAllListeners();
            GameMode.FREE_MODE = new FreeMode();
            GameMode.CAREER_MODE = new CareerMode();
            GameMode.MULTIPLAYER_MODE = new MultiplayerMode();
            return dataPath;
        }

        public static GameController Build()
        {
            // GameController's object: persistent, with the game's data and backend components.
            GameObject controllerObject = Inactive("GameController");
            GameController gameController = controllerObject.AddComponent<GameController>();
            gameController.gameVersion = GameVersion;
            gameController.database = controllerObject.AddComponent<Database>();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(DataFile("database.json")), gameController.database);
            gameController.database.accessoryList = StandIn.LoadAsset<VehicleAccessoryList>(File.ReadAllText(DataFile("accessories.json")));
            gameController.greedyManager = controllerObject.AddComponent<GreedyManager>();
            gameController.backendListener = controllerObject.AddComponent<BackendListener>();
            gameController.backendListener.AccountController = controllerObject.AddComponent<AccountController>();
            WireEngineFields(controllerObject);
            controllerObject.SetActive(true);

            // The title screen: menus holder with the main menu, header, popup and loading overlays.
            GameObject title = Inactive("TitleScreen");
            TitleScreenController titleScreen = title.AddComponent<TitleScreenController>();
            titleScreen.LoadBus = Child<LoadBusModel>(title, "LoadBus");
            Camera garageCamera = Child<Camera>(title, "Main Camera");
            garageCamera.tag = "MainCamera";
            titleScreen.rotateGarasi = garageCamera.gameObject.AddComponent<CameraPanRotation>();

            Menus menus = Child<Menus>(title, "Menus");
            titleScreen.menu = menus;
            menus.loadingListener = Child<LoadingListener>(menus.gameObject, "Loading");
            menus.popupText = Child<PopupText>(menus.gameObject, "PopupText");
            Popup popup = Child<Popup>(menus.gameObject, "Popup");
            popup.ButtonTemplate = Child<Button>(popup.gameObject, "ButtonTemplate");
            popup.ButtonTemplate.gameObject.AddComponent<Image>();
            popup.ButtonTemplate.gameObject.AddComponent<LayoutElement>();
            Child<Text>(popup.ButtonTemplate.gameObject, "Label");
            // The popup's sprite bank: the play icon that ad buttons carry (blank art).
            Sprite play = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            play.name = "icon_play";
            popup.spriteBank = new[] { play };
            popup.gameObject.SetActive(false);
            PopupListener popupListener = Child<PopupListener>(menus.gameObject, "PopupListener");
            popupListener.Popup = popup;

            MenusHolder holder = Child<MenusHolder>(menus.gameObject, "MenusHolder");
            titleScreen.menuHolder = holder;
            Set(popupListener, "menusHolder", holder);
            popup.MenuId = "Popup";
            popup.DontHideOther = true;
            holder.Menus.Add(new MenuModel { Id = popup.MenuId, Controller = popup });
            HeaderMenu header = Child<HeaderMenu>(holder.gameObject, "Header");
            Set(menus, "headerMenu", header);
            TTCountdown energy = Child<TTCountdown>(header.gameObject, "Energy");
            Set(header, "panelEnergy", energy);
            // The energy panel's five stamina tokens.
            Set(energy, "CurrentValueTokens", new[] { 1, 2, 3, 4, 5 }.Select(i => Child<Image>(energy.gameObject, "Token" + i)).ToArray());
            header.MenuId = MenuNames.HeaderMenu;
            header.StaticMenu = header.DontHideOther = true;
            holder.Menus.Add(new MenuModel { Id = header.MenuId, Controller = header });
            // Shown after sign-in, as the scene holds it.
            header.gameObject.SetActive(false);
            MainMenu mainMenu = Child<MainMenu>(holder.gameObject, "MainMenu");
            mainMenu.MenuId = MenuNames.MainMenu;
            holder.Menus.Add(new MenuModel { Id = mainMenu.MenuId, Controller = mainMenu });
            mainMenu.gameObject.SetActive(false);

            foreach (Transform part in title.GetComponentsInChildren<Transform>(true))
            {
                WireEngineFields(part.gameObject);
            }
            title.SetActive(true);
            return gameController;
        }

        /// <summary>A file of the game's server data (data/), found beside the build.</summary>
        public static string DataFile(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "data", name);
        }

        static GameObject Inactive(string name)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// Gives every empty engine or UI reference of the object's game components (buttons,
        /// texts, images, child objects) an object of its own, as the scene's inspector does.
        /// The game's own components are wired above, by name.
        /// </summary>
        public static void WireEngineFields(GameObject owner)
        {
            Assembly game = typeof(GameController).Assembly;
            foreach (MonoBehaviour behaviour in owner.GetComponents<MonoBehaviour>())
            {
                for (Type type = behaviour.GetType(); type != null && type.Assembly == game; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                        Type fieldType = field.FieldType;
                        if (!serialized || field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly || field.GetValue(behaviour) != null && !(field.GetValue(behaviour) is Object))
                        {
                            continue;
                        }
                        // Serialized arrays, lists and plain classes are never null in a loaded scene.
                        if (fieldType.IsArray)
                        {
                            field.SetValue(behaviour, Array.CreateInstance(fieldType.GetElementType(), 0));
                        }
                        else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>) || !typeof(Object).IsAssignableFrom(fieldType) && fieldType.IsClass && !fieldType.IsGenericType && fieldType.Assembly != typeof(object).Assembly && fieldType.IsDefined(typeof(SerializableAttribute), false) && fieldType.GetConstructor(Type.EmptyTypes) != null)
                        {
                            field.SetValue(behaviour, Activator.CreateInstance(fieldType));
                        }
                        if (fieldType.Assembly == game || !typeof(Object).IsAssignableFrom(fieldType) || field.GetValue(behaviour) as Object != null)
                        {
                            continue;
                        }
                        if (fieldType == typeof(GameObject))
                        {
                            GameObject child = new GameObject(field.Name);
                            child.transform.SetParent(behaviour.transform, false);
                            field.SetValue(behaviour, child);
                        }
                        else if (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract)
                        {
                            GameObject child = new GameObject(field.Name);
                            child.transform.SetParent(behaviour.transform, false);
                            field.SetValue(behaviour, fieldType == typeof(Transform) ? child.transform : child.AddComponent(fieldType));
                        }
                    }
                }
            }
        }
    }
}
