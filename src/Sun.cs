/*
 * Exposes one light through a static instance set in Awake, so static calls can change its color
 * and rotation. Both calls do nothing while no instance exists.
 */
using UnityEngine;

public class Sun : MonoBehaviour
{
    public static Sun instance;
    Light lightSource;

    void Awake()
    {
        instance = this;
        lightSource = GetComponent<Light>();
    }

    public static void SetColor(Color color)
    {
        if (instance && instance.lightSource)
        {
            instance.lightSource.color = color;
        }
    }

    public static void SetRotation(Quaternion rot)
    {
        if (instance)
        {
            instance.transform.rotation = rot;
        }
    }
}
