/*
 * Hooks spawned tire and velg objects into the vehicle controller's wheels once accessories finish
 * loading. Awake finds the controller and subscribes to OnAccessoriesLoaded. For the matching
 * accessory controller, RegisterWheel walks wheelContainers and picks each tire transform by
 * container ID and index. It parents the chosen velg under that transform and hands it to the
 * controller wheel with the same index.
 */
using UnityEngine;

/// <summary>
/// One wheel's lookup: container IDs for ContainerByID, plus indices into TireObject.tires and
/// VelgObject.velgs.
/// </summary>
[System.Serializable]
public class WheelContainerReference
{
    public string wheelPart;
    public string tireContainerID;
    public int tireObjectIndex;
    public string velgContainerID;
    public int velgObjectIndex;


}

public class WheelRegistration : MonoBehaviour
{
    public EVP.VehicleController vController;

    /// <summary>
    /// Entry i drives vController.wheels[i], so this order must match the controller's wheel array.
    /// </summary>
    public WheelContainerReference[] wheelContainers;

    void Awake()
    {
        if(vController == null)
        {
            vController = GetComponent<EVP.VehicleController>();
        }

        EventManager.AddListener<GameplayEvent.OnAccessoriesLoaded>(OnAccessoriesLoaded);
    }

    void OnDestroy()
    {
        EventManager.RemoveListener<GameplayEvent.OnAccessoriesLoaded>(OnAccessoriesLoaded);
    }

    public void OnAccessoriesLoaded(GameplayEvent.OnAccessoriesLoaded e)
    {
        // Only react to the accessory controller that belongs to this vehicle's hierarchy.
        if (!e.accessoryController.transform.IsChildOf(transform) && !transform.IsChildOf(e.accessoryController.transform))
        {
            return;
        }

        RegisterWheel(e.accessoryController);
    }

    public void RegisterWheel(VehicleAccessoryController vehicleAccessoryController)
    {
        for (int i = 0; i < wheelContainers.Length; i++)
        {
            AccessoryContainer tireContainer = null;
            // A missing tire container or TireObject skips this wheel and leaves its previous
            // wheel transform in place.
            if (vehicleAccessoryController.ContainerByID.TryGetValue(wheelContainers[i].tireContainerID, out tireContainer))
            {
                var tireObject = tireContainer.spawnedAccessoryObject.GetComponent<TireObject>();

                if (tireObject != null)
                {
                    Transform tireTransform = tireObject.tires[wheelContainers[i].tireObjectIndex].transform;

                    AccessoryContainer velgContainer = null;
                    vehicleAccessoryController.ContainerByID.TryGetValue(wheelContainers[i].velgContainerID, out velgContainer);

                    if (velgContainer != null)
                    {
                        var velgObject = velgContainer.spawnedAccessoryObject.GetComponent<VelgObject>();

                        // Reparenting makes the velg follow whatever moves the tire transform.
                        velgObject.velgs[wheelContainers[i].velgObjectIndex].transform.SetParent(tireTransform);
                    }

                    Debug.Log("tireTransform:" + tireTransform.name);
                    vController.wheels[i].wheelTransform = tireTransform;
                }
            }
        }
    }
}
