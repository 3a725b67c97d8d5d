/*
 * Sets GameController's isCrane flag while this component is enabled and clears it on disable.
 */
using UnityEngine;

public class RestorePlaces : MonoBehaviour
{
    private GameObject craneLoader;

    private bool startDetect;

    void OnEnable()
    {
        GameController.Instance.isCrane = true;
    }

    void OnDisable()
    {
        GameController.Instance.isCrane = false;
    }
}
