/*
 * Spawns and sets up accessories in a bus's AccessoryContainer children. Containers are collected
 * once into containerByID, keyed by container ID. SetBusAccessories finds each container's
 * purchase ID in the given model and spawns the accessory named by the ID's prefix. It then
 * applies custom color, text and strobe colors, or the accessory's defaults. Containers without a
 * purchase ID fall back to the bus's own layout, and the method ends by raising the multiplayer or
 * single-player loaded event. The parameterless overload feeds in the local player's saved
 * customization for busID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BusSimulator.Core;

using UnityEngine;

public class VehicleAccessoryController : MonoBehaviour
{
    /// <summary>
    /// Keys both the Database bus lookup and the player's saved customization.
    /// </summary>
    [SerializeField] string busID;

    Dictionary<string, AccessoryContainer> containerByID = new Dictionary<string, AccessoryContainer>();
    public Dictionary<string, AccessoryContainer> ContainerByID => containerByID;

    /// <summary>
    /// GetComponentsInChildren also searches this object; when two containers share an ID, the
    /// later one overwrites the earlier, and existing entries are never removed.
    /// </summary>
    public void StoreAccessoryContainers()
    {
        AccessoryContainer[] allContainer = GetComponentsInChildren<AccessoryContainer>();

        for (int i = 0; i < allContainer.Length; i++)
        {
            containerByID[allContainer[i].ID] = allContainer[i];
        }
    }

    public void SetBusAccessories(BusAccessoryModel model, BusAccessoryColor color, BusAccessoryText text, BusStrobeColor strobeColor, bool isMultiplayer, string userId = null)
    {

        // Filled lazily only while empty, so containers added after the first fill are picked up
        // only by calling StoreAccessoryContainers again.
        if (containerByID.Count <= 0)
        {
            StoreAccessoryContainers();
        }

        Bus bus = Database.GetBus(busID);

        // An unknown bus ends the call before any container changes, and no loaded event is
        // raised.
        if (bus == default)
        {
            Debug.LogError("No bus data with id:" + GameController.Instance.player.selectedBusID);
            return;
        }

        BusAccessoryModel busAccessory = model;
        BusAccessoryColor busAccessoryColor = color;
        BusAccessoryText busAccessoryText = text;
        BusStrobeColor busStrobeColor = strobeColor;

        foreach (AccessoryContainer container in containerByID.Values)
        {
            string purchaseID = string.Empty;

            // With no model or an empty purchaseIDs list, purchaseID stays empty and the container
            // takes the bus default below.
            if (busAccessory != null && busAccessory.purchaseIDs.Count > 0)
            {
                purchaseID = busAccessory.GetPurchaseID(container.ID);
            }

            if (!string.IsNullOrEmpty(purchaseID))
            {
                // The accessory type is the text before the first '-', e.g. "typeA-3" gives
                // "typeA"; an ID without '-' is used whole.
                string accessoryType = purchaseID.Split('-')[0];
                Accessory accessory = GameController.Instance.database.accessoryList.GetAccessory(accessoryType);

                if (accessory != null)
                {
                    container.SpawnAccessory(accessory);

                    // Color precedence: the custom color saved for this purchase ID, else the
                    // accessory's default, also when no color data was passed.
                    if (accessory.customizableColor)
                    {
                        if (busAccessoryColor != null)
                        {
                            BusAccessoryColor.CustomColor customColor = busAccessoryColor.GetCustomColor(purchaseID);

                            if (customColor != null)
                            {
                                container.SetColor(customColor.color);
                            }
                            else
                            {
                                container.SetColor(accessory.defaultColor);
                            }
                        }
                        else
                        {
                            container.SetColor(accessory.defaultColor);
                        }
                    }

                    // Text follows the same precedence, with text and text color taken together.
                    if (accessory.customizableText)
                    {
                        if (busAccessoryText != null)
                        {
                            BusAccessoryText.CustomText customText = busAccessoryText.GetCustomText(purchaseID);

                            if (customText != null)
                            {
                                container.SetText(customText.text, customText.color);
                            }
                            else
                            {
                                container.SetText(accessory.defaultText, accessory.defaultTextColor);
                            }
                        }
                        else
                        {
                            container.SetText(accessory.defaultText, accessory.defaultTextColor);
                        }
                    }

                    // Strobe colors apply only when the spawned object has a Strobe component; a
                    // saved entry supplies three colors, else SetDefaultColor is used.
                    Strobe strobeLight = container.spawnedAccessoryObject.GetComponent<Strobe>();
                    if (strobeLight != null)
                    {
                        if (busStrobeColor != null)
                        {
                            BusStrobeColor.CustomColor customColor = busStrobeColor.GetCustomColor(purchaseID);

                            if (customColor != null)
                            {
                                strobeLight.SetColor(customColor.color1, customColor.color2, customColor.color3);
                            }
                            else
                            {
                                strobeLight.SetDefaultColor();
                            }
                        }
                        else
                        {
                            strobeLight.SetDefaultColor();
                        }
                    }
                }
                else
                {
                    // An unknown accessory type leaves this container as it was, with no default
                    // applied.
                    Debug.LogError("NO ACCESSORY FOUND");
                }
            }
            else
            {
                SetDefaultBusAccessory(container);
            }
        }

        Debug.Log("USERIDFORACCESSORY:" + userId);
        // The multiplayer event needs both isMultiplayer and a non-empty userId; otherwise the
        // single-player event is raised even in multiplayer.
        if (isMultiplayer && userId != null
                                && userId != string.Empty)
        {
            EventManager.TriggerEvent(new GameplayEvent.OnMultiplayerAccessoriesLoaded(this, userId));
        }
        else
        {
            EventManager.TriggerEvent(new GameplayEvent.OnAccessoriesLoaded(this));
        }
    }

    /// <summary>
    /// When the player has no busAccessory data, all four arguments stay null, so every container
    /// gets the bus default; this path is never multiplayer.
    /// </summary>
    public void SetBusAccessories()
    {
        BusAccessoryModel busAccessory = null;
        BusAccessoryColor busAccessoryColor = null;
        BusAccessoryText busAccessoryText = null;
        BusStrobeColor busStrobeColor = null;

        if (GameController.Instance.player.busAccessory != null)
        {
            busAccessory = GameController.Instance.player.busAccessory.GetBusAccessoryModel(busID);
            busAccessoryColor = GameController.Instance.player.busAccessory.GetBusAccessoryColor(busID);
            busAccessoryText = GameController.Instance.player.busAccessory.GetBusAccessoryText(busID);
            busStrobeColor = GameController.Instance.player.busAccessory.GetBusStrobeColor(busID);
        }

        SetBusAccessories(busAccessory, busAccessoryColor, busAccessoryText, busStrobeColor, false);
    }

    /// <summary>
    /// Uses only the bus's own purchase ID for the container, with default color and text and no
    /// strobe setup.
    /// </summary>
    void SetDefaultBusAccessory(AccessoryContainer container)
    {
        Bus bus = Database.GetBus(busID);
        string purchaseID = bus.GetPurchaseID(container.ID);

        if (!string.IsNullOrEmpty(purchaseID))
        {
            string accessoryType = purchaseID.Split('-')[0];
            Accessory accessory = GameController.Instance.database.accessoryList.GetAccessory(accessoryType);

            if (accessory != null)
            {
                container.SpawnAccessory(accessory);

                if (accessory.customizableColor)
                {
                    container.SetColor(accessory.defaultColor);
                }

                if (accessory.customizableText)
                {
                    container.SetText(accessory.defaultText, accessory.defaultTextColor);
                }
            }
            else
            {
                Debug.LogError("NO ACCESSORY FOUND");
            }
        }
        else
        {
            // No default for this container removes whatever accessory it currently holds.
            container.DestroyAccessory(container.SpawnedAccessory);
        }
    }

    /// <summary>
    /// Unlike SetBusAccessories, this raises no loaded event.
    /// </summary>
    public void SetDefaultBusAccessories()
    {
        if (containerByID.Count <= 0)
        {
            StoreAccessoryContainers();
        }

        foreach (AccessoryContainer container in containerByID.Values)
        {
            SetDefaultBusAccessory(container);
        }
    }
}
