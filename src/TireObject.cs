/*
 * Holds a tire prefab's wheel transforms and the parts that TireRimLink switches on or off
 * together.
 */
using UnityEngine;

public class TireObject : MonoBehaviour
{
    public GameObject[] tires;

    public GameObject[] toggleParts;

    public void ToggleParts(bool value)
    {
        for (int i = 0; i < toggleParts.Length; i++)
        {
            toggleParts[i].SetActive(value);
        }
    }
}
