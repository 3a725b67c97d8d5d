using System;
using System.IO;
using System.Reflection;
using BusSimulator.Menu;
using Host;
using UnityEngine;
using Xunit;

/// <summary>What the test files share: the start on a test's own data folder, objects as a scene holds them, inspector fields.</summary>
internal static class TestScene
{
    /// <summary>Sets the engine up on the test's own data and server folders (deleted first unless kept, as the same device starting again); returns the data folder.</summary>
    internal static string StartEngine(string name, bool fresh = true)
    {
        string dataPath = Path.Combine(Path.GetTempPath(), "bus-tests", name);
        foreach (string path in new[] { dataPath, dataPath + "-server" })
        {
            if (fresh && Directory.Exists(path)) Directory.Delete(path, true);
        }
        MainScene.Setup(dataPath, dataPath + "-server");
        return dataPath;
    }

    /// <summary>The start on the test's own data folder: prepare runs before the main scene is built (server, prefs); runs until the player is signed in and the header, shown then, has reloaded the player's data for its stamina countdown.</summary>
    internal static GameController Boot(string name, Action prepare = null, bool fresh = true)
    {
        StartEngine(name, fresh);
        prepare?.Invoke();
        GameController gc = MainScene.Build();
        Assert.True(StandIn.RunUntil(() => gc.firstLoginExecuted, 600));
        TTCountdown energy = UnityEngine.Object.FindObjectOfType<TTCountdown>();
        StandIn.RunUntil(() => energy == null || !PlayFab.PlayFabClientAPI.IsClientLoggedIn() || Get<bool>(energy, "_IsUpdating"), 600);
        return gc;
    }

    /// <summary>The main scene's popup.</summary>
    internal static Popup ThePopup => UnityEngine.Object.FindObjectOfType<PopupListener>().Popup;

    /// <summary>Enters the menu in the holder's menus as the holder's Awake does (its private PopulateMenus); returns the entry.</summary>
    internal static MenuModel Populate(MenusHolder holder, MenuController menu)
    {
        var model = new MenuModel { Id = menu.MenuId, Controller = menu };
        typeof(MenusHolder).GetMethod("PopulateMenus", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(holder, new object[] { new[] { model } });
        return model;
    }

    /// <summary>Gives the object's empty engine and UI references objects of their own, as the inspector does (the host's wiring).</summary>
    internal static void Wire(GameObject owner)
    {
        MainScene.WireEngineFields(owner);
    }

    /// <summary>Wires every object under root that holds a script, as the host wires the main scene.</summary>
    internal static void WireAll(GameObject root)
    {
        foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
        {
            MainScene.WireEngineFields(behaviour.gameObject);
        }
    }

    /// <summary>A component on a new inactive object (under a parent, if given), wired as the scene's inspector does.</summary>
    internal static T Add<T>(string name, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        T component = go.AddComponent<T>();
        Wire(go);
        return component;
    }

    internal static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    internal static T Child<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    internal static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    internal static T Get<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }
}
