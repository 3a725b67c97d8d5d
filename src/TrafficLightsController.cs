using UnityEngine;

public class TrafficLightsController : MonoBehaviour
{
    /// <summary>
    /// Assigned on enable, before the area scene's sceneLoaded sets its traffic up. Assignment
    /// replaces any previous handler. OnDisable clears it so lights in a disabled scene are not
    /// switched on.
    /// </summary>
    void OnEnable()
    {
        GameController.Instance.sceneController.Traffic.LoadTrafficLights = EnableTrafficLights;
	}

	private void EnableTrafficLights()
	{
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            gameObject.transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    void OnDisable()
    {
       GameController.Instance.sceneController.Traffic.LoadTrafficLights = null;
    }
}
