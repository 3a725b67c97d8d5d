/*
 * Hides or shows parts of the spawned tire depending on the spawned rim's type. It rechecks
 * whenever either container spawns an accessory, so the result holds in either spawn order.
 */
using UnityEngine;

public class TireRimLink : MonoBehaviour
{
    const int WideRimType = 17;

    public AccessoryContainer tireContainer;
    public AccessoryContainer rimContainer;

    void Awake()
    {
        tireContainer.onAccessorySpawned += CheckRimType;
        rimContainer.onAccessorySpawned += CheckRimType;
    }

    void OnDestroy()
    {
        tireContainer.onAccessorySpawned -= CheckRimType;
        rimContainer.onAccessorySpawned -= CheckRimType;
    }

    void CheckRimType()
    {
        // With no rim spawned yet, the tire is left unchanged.
        if (rimContainer.SpawnedAccessory == null)
            return;

        // A WideRimType rim hides the tire parts; any other rim type shows them.
        if(rimContainer.SpawnedAccessory.type == WideRimType)
        {
            ToggleTireParts(false);
        }
        else
        {
            ToggleTireParts(true);
        }
    }

    void ToggleTireParts(bool value)
    {
        // Tire objects without a TireObject component are skipped.
        if (tireContainer.spawnedAccessoryObject != null)
        {
            var tireRenderers = tireContainer.spawnedAccessoryObject.GetComponent<TireObject>();
            if(tireRenderers != null)
            {
                tireRenderers.ToggleParts(value);
            }
        }
    }
}
