/*
 * Holds a rim prefab's velg objects, which WheelRegistration reparents under tire transforms.
 */
using UnityEngine;

public class VelgObject : MonoBehaviour
{
    public GameObject[] velgs;
}
