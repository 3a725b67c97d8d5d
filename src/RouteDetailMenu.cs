using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Detail panel of the chosen route: source, destination, the cities passed and the distance.
/// </summary>
public class RouteDetailMenu : MonoBehaviour
{
    public Text sourceText;
    public Text destinationText;
    public Text viaText;
    public Text distanceText;

    private Dictionary<string, int> _distanceList;

    /// <summary>
    /// The cities of the route in driving order: the first is the source, the last the
    /// destination.
    /// </summary>
    public List<string> CityList { get; set; }

    /// <summary>
    /// Distance from the destination to each city (the route is searched from the destination), so
    /// the source's entry is the route's length.
    /// </summary>
    public Dictionary<string, int> DistanceList
    {
        set { _distanceList = value; }
    }

    public void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);
        if (visible)
        {
            Refresh();
        }
    }

    void Refresh()
    {
        bool hasRoute = CityList != null && CityList.Count > 0;
        string source = hasRoute ? CityList[0] : string.Empty;
        string destination = hasRoute ? CityList[CityList.Count - 1] : string.Empty;

        SetText(sourceText, source);
        SetText(destinationText, destination);
        SetText(viaText, CityList != null && CityList.Count > 2
            ? string.Join(" - ", CityList.GetRange(1, CityList.Count - 2).ToArray())
            : string.Empty);

        int distance;
        SetText(distanceText, hasRoute && _distanceList != null && _distanceList.TryGetValue(source, out distance)
            ? distance + " km"
            : string.Empty);
    }

    void SetText(Text text, string value)
    {
        if (text != null)
        {
            text.text = value;
        }
    }
}
