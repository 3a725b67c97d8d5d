/*
 * Keeps a registry of menus keyed by id and a back stack of visited menus, and shows, hides and
 * navigates back through them. Awake registers the inspector Menus list and, when
 * UseAutomaticPopulate is on, every MenuController found under this object, calling SetHolder and
 * Init on each. Goto pushes and shows menus, while Goback and Finish pop them. The navigator
 * button is wired by SetupNavigator and is also pressed by the Escape key. ResetMenu and Back
 * events from EventManager clear the stack or go back one step.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace BusSimulator.Menu {
    public class MenusHolder: MonoBehaviour {
        
        public enum NavigatorType { Back, Close, Custom }

        public Button _navigatorButton;
        public GameObject CloseSign;
        public GameObject BackSign;

        public bool UseAutomaticPopulate = false;
        
        private MenuModel _currentMenu;
        public List<MenuModel> Menus = new List<MenuModel>();
        private Dictionary<string, MenuModel> _menusDictionary = new Dictionary<string, MenuModel>();
        /// <summary>
        /// Back stack whose last element is the top. Goto never pushes a static menu, and
        /// AddLastMenu pushes without showing or hiding anything.
        /// </summary>
        private List<MenuModel> _lastMenu = new List<MenuModel>();

        private void Awake() {
            EventManager.AddListener<UIEvent.ResetMenu>(OnResetMenu);
            EventManager.AddListener<UIEvent.Back>(OnBack);
            // Inspector entries are registered before children are scanned, so when an id is
            // duplicated the inspector entry is kept and the child is only logged.
            PopulateMenus(Menus.ToArray());

            if (UseAutomaticPopulate) {
                PopulateMenusInChildren();
            }
        }

        private void OnDestroy() {
            EventManager.RemoveListener<UIEvent.ResetMenu>(OnResetMenu);
            EventManager.RemoveListener<UIEvent.Back>(OnBack);

            // Child-scanned models are also appended to Menus, so they get Deinit here as well.
            for (int i = 0, len = Menus.Count; i < len; i++) {
                Menus[i].Controller.Deinit();
            }
        }

        void Update() {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                // Escape acts as a click on the navigator, running whatever listener
                // SetupNavigator attached last.
                _navigatorButton.onClick.Invoke();
            }
        }

        private void PopulateMenusInChildren() {
            MenuController[] controllers = GetComponentsInChildren<MenuController>(true);
            Debug.Log("Menu length:" + controllers.Length);
            for (int i = 0, len = controllers.Length; i < len; i++) {           // dont make modification for menu here
                // Controllers with a null or empty MenuId are skipped entirely: they get no holder
                // and no Init, so their own Finish just deactivates them.
                if (controllers[i].MenuId != null && controllers[i].MenuId != string.Empty) {
                    if (!_menusDictionary.ContainsKey(controllers[i].MenuId)) {
                        controllers[i].SetHolder(this);
                        controllers[i].Init();

                        MenuModel model = new MenuModel() { Id = controllers[i].MenuId, Controller = controllers[i] };

                        _menusDictionary.Add(model.Id, model);
                        // Added to Menus as well as the dictionary so that OnDestroy reaches this
                        // controller too.
                        Menus.Add(model);
                    } else {
                        Debug.LogWarning("There's already menu with key: " + controllers[i].MenuId);
                    }
                }
            }
        }

        private void PopulateMenus(MenuModel[] menuArr) {
            for (int i = 0, len = menuArr.Length; i < len; i++) {
                if (!_menusDictionary.ContainsKey(menuArr[i].Id)) {
                    menuArr[i].Controller.SetHolder(this);
                    menuArr[i].Controller.Init();
                    _menusDictionary.Add(menuArr[i].Id, menuArr[i]);
                } else {
                    Debug.LogWarning("There's already menu with key: " + menuArr[i].Id);
                }
            }
        }

        public void Close(string menuId) {
            MenuModel model;
            if (_menusDictionary.TryGetValue(menuId, out model)) {
                model.Controller.Hide();
            }
        }

        public MenuModel GetCurrentMenu() {
            return _currentMenu;
        }

        /// <summary>
        /// Example: with stack [A], Goto(B) for a non-static B pushes B, shows it and hides A
        /// unless B has DontHideOther, giving [A, B]. Goto(B) again while B is on top neither
        /// pushes nor shows, but B still becomes current. A static target is shown and may hide the
        /// top, but it is never pushed, so Goback passes over it. A target sitting deeper in the
        /// stack is pushed again as a second copy.
        /// </summary>
        public void Goto(MenuModel target) {
            MenuModel latestModel = null;
            if (_lastMenu.Count > 0) {
                latestModel = _lastMenu[_lastMenu.Count - 1];
            }

            if (!target.Controller.StaticMenu && target != latestModel) {
                _lastMenu.Add(target);
                target.Controller.Show();
                if (!target.Controller.DontHideOther && latestModel != null) {
                    latestModel.Controller.Hide();
                }
            } else if (target.Controller.StaticMenu) {
                target.Controller.Show();
                if (!target.Controller.DontHideOther && latestModel != null) {
                    latestModel.Controller.Hide();
                }
            }

            _currentMenu = target;
        }

        public void Goto(MenuController target) {
            Goto(target.MenuId);
        }

        public void Goto(string menuId) {
            MenuModel model;
            if (_menusDictionary.TryGetValue(menuId, out model)) {
                Goto(model);
            } else {
                Debug.LogError("No intialized menu with id:" + menuId);
            }
        }

        public void Goback() {
            // With fewer than two entries nothing is popped, and an empty stack leaves the current
            // menu as it is. Otherwise the top is hidden (or its overrider runs), popped, and the
            // new top is shown.
            if (_lastMenu.Count > 1) {

                if (_lastMenu[_lastMenu.Count - 1].OnBackOverrider != null) {
                    _lastMenu[_lastMenu.Count - 1].OnBackOverrider.Invoke();
                } else {
                    _lastMenu[_lastMenu.Count - 1].Controller.Hide();
                }

                _lastMenu.RemoveAt(_lastMenu.Count - 1);
                // Example: [A, B, C] becomes [A, B] and B is shown. Because popping requires two
                // entries, the first entry is never removed by Goback.
                _lastMenu[_lastMenu.Count - 1].Controller.Show();

            }

            if (_lastMenu.Count > 0) {
                _currentMenu = _lastMenu[_lastMenu.Count - 1];
            }
        }

        /// <summary>
        /// Removes the menu wherever it sits in the stack, not only from the top, then shows the
        /// new last entry, if any. A static menu is hidden but the stack is left unchanged.
        /// </summary>
        public void Finish(string menuId) {
            MenuModel model;
            if (_menusDictionary.TryGetValue(menuId, out model)) {

                if (model.OnBackOverrider != null) {
                    // Unlike Goback, Finish leaves _currentMenu unchanged.
                    model.OnBackOverrider.Invoke();
                } else {
                    model.Controller.Hide();
                }

                if (!model.Controller.StaticMenu) {
                    // List.Remove drops only the first matching entry, so if the same model was
                    // pushed twice, a later copy stays in the stack.
                    _lastMenu.Remove(model);
                    if (_lastMenu.Count > 0) {
                        _lastMenu[_lastMenu.Count - 1].Controller.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Each call removes every earlier listener, so only the latest setup is active. Back runs
        /// Goback and then onClick. Close and Custom only run onClick and differ in the visible
        /// sign: Close shows CloseSign, while Custom shows BackSign as Back does.
        /// </summary>
        public void SetupNavigator(NavigatorType type, Action onClick = null) {
            _navigatorButton.onClick.RemoveAllListeners();
            if (type == MenusHolder.NavigatorType.Back) {
                CloseSign.SetActive(false);
                BackSign.SetActive(true);

                _navigatorButton.onClick.RemoveAllListeners();
                _navigatorButton.onClick.AddListener(() => {
                    Goback();

                    if (onClick != null) {
                        onClick();
                    }
                });
            } else if (type == MenusHolder.NavigatorType.Close) {
                CloseSign.SetActive(true);
                BackSign.SetActive(false);

                _navigatorButton.onClick.RemoveAllListeners();
                _navigatorButton.onClick.AddListener(() => {
                    if (onClick != null) {
                        onClick();
                    }
                });
            } else if (type == MenusHolder.NavigatorType.Custom) {
                CloseSign.SetActive(false);
                BackSign.SetActive(true);

                _navigatorButton.onClick.RemoveAllListeners();
                _navigatorButton.onClick.AddListener(() => {
                    if (onClick != null) {
                        onClick();
                    }
                });
            }
        }

        /// <summary>
        /// Runs on ResetMenu. It hides every stacked menu, including those with an overrider,
        /// without invoking OnBackOverrider, then empties the stack while _currentMenu is left as
        /// it was.
        /// </summary>
        private void RemoveAllLastMenu() {
            if (_lastMenu != null) {
                foreach (MenuModel model in _lastMenu) {
                    model.Controller.Hide();
                }
                _lastMenu.Clear();
            }
        }

        /// <summary>
        /// A non-null overrider is stored on the shared MenuModel, so it stays attached for later
        /// pushes of the same id. A null argument keeps any overrider set earlier.
        /// </summary>
        public void AddLastMenu(MenuModel menu, Action onBackOverrider = null) {
            if (onBackOverrider != null) {
                menu.OnBackOverrider = onBackOverrider;
            }

            _lastMenu.Add(menu);
        }

        public void AddLastMenu(string menuId, Action onBackOverrider = null) {
            MenuModel menuModel;
            if (_menusDictionary.TryGetValue(menuId, out menuModel)) {
                AddLastMenu(menuModel, onBackOverrider);
            } else {
                Debug.LogError("No intialized menu with id:" + menuId);
            }
        }

        public void RemoveFromLastMenu() {
            if (_lastMenu != null) {
                _lastMenu.RemoveAt(_lastMenu.Count - 1);
            }
        }

        /// <summary>
        /// Searches from the top and removes only the most recent entry with that id, without
        /// hiding or showing anything.
        /// </summary>
        public void RemoveFromLastMenu(string menuId) {
            for (int i = _lastMenu.Count-1; i >= 0; i--) {
                if (_lastMenu[i].Id == menuId) {
                    _lastMenu.RemoveAt(i);
                    break;
                }
            }
        }

        private void OnResetMenu(UIEvent.ResetMenu eve) {
            RemoveAllLastMenu();
        }

        private void OnBack(UIEvent.Back eve) {
            Goback();
        }
    }

}
