/*
 * Holds the text fields that display one route entry's details.
 */
using UnityEngine;
using UnityEngine.UI;

class RouteItem : MonoBehaviour
{

    public Text source;
    public Text destination;
    public Text distance;
    public Text maxTravelDuration;
    public Text status;
}
