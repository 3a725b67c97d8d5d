/*
 * Tracks which objects currently overlap this trigger; TollGate only charges a player who is
 * inside this set.
 */
using System.Collections.Generic;
using UnityEngine;

public class TollPayingArea : MonoBehaviour
{
    public HashSet<GameObject> payingObjects = new HashSet<GameObject>();

    void OnTriggerEnter(Collider other)
    {
        if (!payingObjects.Contains(other.gameObject))
        {
            payingObjects.Add(other.gameObject);
        }
    }

    void OnTriggerExit(Collider other)
    {
        payingObjects.Remove(other.gameObject);
    }
}
