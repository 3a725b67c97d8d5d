/*
 * Holds Unity tag names as constants. Each value has to match a tag defined in the project,
 * because Unity compares tags by exact string.
 */
using UnityEngine;

public class TagManager
{
	public const string Player = "Player";
	public const string OtherPlayer = "OtherPlayer";
	public const string Passenger = "Passenger";
	public const string RestorePoint = "RestorePoint";
	public const string TrafficCar = "TrafficCar";
	public const string DestinationPoint = "DestinationPoint";
	public const string CountyArea = "CountyArea";
	public const string DropPoint = "DropPoint"; 
	public const string PickupPoint = "PickupPoint"; 
	public const string SceneData = "SceneData";
	public const string ItsManager = "iTSManager";
	public const string Spawner = "Spawner";
	public const string Streamer = "SceneStreamer";
	/// <summary>
	/// The constant is named StreetLight but its value differs, so search the scene by the value.
	/// </summary>
	public const string StreetLight = "LightOn";
	public const string AdsModel = "AdsModel";
	public const string AccessoryObject = "AccessoryObject";
}
