using UnityEngine;

/// <summary>
/// A component of the player's bus. Its only caller, RouteSceneController, fetches it and uses
/// nothing of it.
/// </summary>
public class BUSSIDPlayerReservePoints : MonoBehaviour
{
}
