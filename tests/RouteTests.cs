using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BusSimulator.Core;
using BusSimulator.Menu;
using BusSimulator.Modules;
using BusSimulator.UI;
using BusSimulator.Vehicle;
using CodeStage.AntiCheat.ObscuredTypes;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class RouteTests
{
    /// <summary>
    /// Free mode from the main menu, then the player taps Jakarta and Bandung on the map: the route
    /// runs through Cikampek over the two roads' tracks, the stop list shows each leg's km, and the
    /// Ready tab's detail panel shows the cities and the whole distance.
    /// </summary>
    [Fact]
    public void TappingTwoCitiesDrawsTheShortestRouteWithItsTracksStopsAndMinimaps()
    {
        RouteSelectionMenuV2 route = StartAtRouteMap(nameof(TappingTwoCitiesDrawsTheShortestRouteWithItsTracksStopsAndMinimaps));
        MapMenu map = route.mapMenu;

        Tap(map, "jakarta");
        Assert.Equal(1, route.CurrentTab);
        Tap(map, "jakarta");                       // the source can't be the destination too
        Assert.Null(map.DestinationCity);
        Tap(map, "bandung");
        Assert.Equal(2, route.CurrentTab);

        Assert.Equal(new[] { "jakarta", "jakarta-cikampek-toll", "cikampek", "cikampek-bandung-road", "bandung" }, map.SelectedTrack.Select(t => t.Name));
        Assert.Equal(new[] { "S-01", "jakarta-east", "jakarta-east", "cikampek-south", "cikampek-south" }, map.SelectedTrack.Select(t => t.GateId));
        Assert.Equal(new[] { 70, 0, 80, 0, 0 }, map.SelectedTrack.Select(t => t.Distance));
        Assert.Equal(new[] { "jakarta", "jakarta-cikampek", "jakarta-cikampek", "cikampek-bandung", "cikampek-bandung" }, map.SelectedMinimapList);
        Assert.Equal(4, map.UILineRenderer.transform.childCount);

        var rows = Object.FindObjectsOfType<MapRouteListComponent>().ToList();
        Assert.Equal(2, rows.Count);
        Assert.Equal("Terminal Jakarta (Jakarta)", rows[0].OriginText.text);
        Assert.Equal("Terminal Cikampek (Cikampek)", rows[0].DestinationText.text);
        Assert.Equal("70 km", rows[0].DistanceText.text);
        Assert.Equal("80 km", rows[1].DistanceText.text);

        Assert.True(route.detailPanel.gameObject.activeSelf);
        Assert.Equal("jakarta", route.detailPanel.sourceText.text);
        Assert.Equal("bandung", route.detailPanel.destinationText.text);
        Assert.Equal("cikampek", route.detailPanel.viaText.text);
        Assert.Equal("150 km", route.detailPanel.distanceText.text);

        route.resetButton.onClick.Invoke();
        Assert.Null(map.SourceCity);
        Assert.Equal(0, route.CurrentTab);
        Assert.True(Debug.Exceptions.Count == 0, string.Join("\n", Debug.Exceptions));
    }

    // ---------------------------------------------------------------- building

    static void Tap(MapMenu map, string city)
    {
        map.citiesLookup[city].GetComponent<Button>().onClick.Invoke();
        StandIn.RunFrames(1);
    }

    /// <summary>
    /// Signs in on the main scene, adds the route selection menu (map, tabs, detail panel, stop
    /// list) as the main scene holds it, and taps Free mode on the main menu.
    /// </summary>
    static RouteSelectionMenuV2 StartAtRouteMap(string name)
    {
        string dataPath = Path.Combine(Path.GetTempPath(), "bus-tests", name);
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        MainScene.Setup(dataPath);
        GameController gc = MainScene.Build();
        Assert.True(StandIn.RunUntil(() => gc.firstLoginExecuted, 600));
        StandIn.RunFrames(2);

        MenusHolder holder = TitleScreenController.Instance.menuHolder;
        GameObject menuObject = Inactive("RouteSelection");
        menuObject.transform.SetParent(holder.transform, false);
        RouteSelectionMenuV2 route = menuObject.AddComponent<RouteSelectionMenuV2>();
        route.MenuId = MenuNames.RouteSelection;
        route.tabButton = new[] { Child<Button>(menuObject, "Source"), Child<Button>(menuObject, "Destination"), Child<Button>(menuObject, "Ready") };
        route.detailPanel = Child<RouteDetailMenu>(menuObject, "Detail");
        route.MultiplayerMenu = Child<MultiplayerLobby>(menuObject, "Lobby");
        route.MultiplayerMenu.gameObject.SetActive(false);
        Set(route.MultiplayerMenu, "routeSelection", route);
        route.goButton = Child<Button>(menuObject, "Go");
        route.goButton.onClick.AddListener(() => route.OnClickReady(false));

        MapMenu map = Child<MapMenu>(menuObject, "Map");
        route.mapMenu = map;
        map.routeMenu = route;
        map.mapContent = new GameObject("MapContent");
        map.mapContent.transform.SetParent(map.transform, false);
        map.PositionHolder = Child<RectTransform>(map.gameObject, "Positions");
        string[] points = { "jakarta", "cikampek", "bandung", "toll-1", "road-1" };
        for (int i = 0; i < points.Length; i++)
        {
            Child<RectTransform>(map.PositionHolder.gameObject, points[i]).localPosition = new Vector3(100 * i, 40 * i, 0);
        }
        GameObject city = Inactive("City", typeof(RectTransform), typeof(Button), typeof(Image), typeof(CityOnMap));
        CityOnMap marker = city.GetComponent<CityOnMap>();
        marker.title = Child<Text>(city, "Title").gameObject;
        marker.title.AddComponent<Outline>();
        marker.image = city.GetComponent<Image>();
        map.cityPrefab = Prefab("Prefabs/CityOnMap", city);
        map.UILineRenderer = Child<UILineRenderer>(map.gameObject, "Line");
        map.UILineRenderer.prefab = Prefab("Prefabs/Line", Inactive("Line", typeof(RectTransform), typeof(Image), typeof(LineFromImage)));
        RouteScrollView stops = Child<RouteScrollView>(map.gameObject, "Stops");
        Set(map, "routeScrollView", stops);
        Set(stops, "RouteListComponentPrefab", Prefab("Prefabs/RouteRow", Inactive("Row", typeof(RectTransform), typeof(MapRouteListComponent))));
        Set(stops, "Viewport", Child<RectTransform>(stops.gameObject, "Viewport"));
        Set(stops, "Content", Child<RectTransform>(stops.gameObject, "Content"));
        Wire(menuObject);

        typeof(MenusHolder).GetMethod("PopulateMenus", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(holder, new object[] { new[] { new MenuModel { Id = route.MenuId, Controller = route } } });

        Get<Button>(TitleScreenController.Instance.GetComponentInChildren<MainMenu>(true), "freeModeButton").onClick.Invoke();
        StandIn.RunFrames(2);
        Assert.Same(GameMode.FREE_MODE, gc.gameMode);
        Assert.Equal(MenuNames.RouteSelection, holder.GetCurrentMenu().Id);
        return route;
    }

    /// <summary>An object standing where a prefab stands: out of the scene, its copies live.</summary>
    static GameObject Prefab(string path, GameObject go)
    {
        go.SetActive(false);
        Wire(go);
        Resources.Register(path, go);
        go.SetActive(true);
        return go;
    }

    static GameObject Inactive(string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        foreach (Type t in components) go.AddComponent(t);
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

    static T Get<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>Fills the empty engine and UI references under root as the host fills the main scene's.</summary>
    static void Wire(GameObject root)
    {
        MethodInfo wire = typeof(MainScene).GetMethod("WireEngineFields", BindingFlags.Static | BindingFlags.NonPublic);
        foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
        {
            wire.Invoke(null, new object[] { behaviour.gameObject });
        }
    }
}
