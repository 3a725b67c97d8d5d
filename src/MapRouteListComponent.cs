/*
 * Fills one route-list row with a stop's origin, destination and distance, and tints the row's
 * three backgrounds with one colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapRouteListComponent : MonoBehaviour {
	
	public Text OriginText;
	public Text DestinationText;
	public Text DistanceText;
	public Image BGOrigin;
	public Image BGDestination;
	public Image BGDistance;

	void Start () {
		
	}

	void Update () {
		
	}

	public void SetData(MapMenu.StopStation stopStation){
		// Formats station and city as "Terminal A (City B)".
		OriginText.text = stopStation.OriginStationName +" ("+stopStation.OriginCityName +")";
		DestinationText.text = stopStation.DestinationStationName +" ("+stopStation.DestinationCityName +")";
		// The distance is printed as given, with " km" appended.
		DistanceText.text = stopStation.DistanceFromOrigin+" km";
	}

	public void SetColor(Color color){
		BGOrigin.color = color;
		BGDestination.color = color;
		BGDistance.color = color;
	}
}
