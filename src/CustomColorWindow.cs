/*
 * Lets the user recolour one spawned accessory. A ColorPin event with open set shows the panel and
 * records the pin, its purchase ID and the container's current colour. Picker changes are applied
 * to the container right away. Close restores the recorded colour, and submit either saves the
 * colour into the player's data for the selected bus or, when that bus does not own the purchase
 * ID, sends it out in an AccessoryCosmeticQueue event. Both buttons then reactivate the pin, and
 * every handler except the event one relies on selectedPin, so SetupWindow must have run first.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomColorWindow : MonoBehaviour
{
    public GameObject panel;
    public Button submitButton;
    public Button closeButton;

    public ColorPicker colorPicker;

    InteractableColorPin selectedPin;
    Color originalColor;
    string purchaseID;
    
    void Awake()
    {
        // Listeners run in the order added, so saving happens before the pin is reactivated.
        submitButton.onClick.AddListener(SaveCustomColor);
        submitButton.onClick.AddListener(SetColorPinActive);

        closeButton.onClick.AddListener(RevertCustomColor);
        closeButton.onClick.AddListener(SetColorPinActive);

        colorPicker.onColorChangedByUser += ApplyColor;

        EventManager.AddListener<UIEvent.ColorPin>(ShowColorWindow);
    }

    void OnDestroy()
    {
        submitButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();

        colorPicker.onColorChangedByUser -= ApplyColor;

        EventManager.RemoveListener<UIEvent.ColorPin>(ShowColorWindow);
    }

    void ShowColorWindow(UIEvent.ColorPin e)
    {
        if (e.open == true)
        {
            // An open request while the panel is already visible is ignored, so the first pin's
            // state stays in place.
            if (panel.gameObject.activeSelf == false)
            {
                panel.SetActive(true);
                SetupWindow(e.pinColor);
            }
        }
        else
        {
            if (panel.gameObject.activeSelf == true)
            {
                // Closing through the event also discards unsaved picker changes.
                panel.SetActive(false);
                RevertCustomColor();
            }
        }
    }

    void SetupWindow(InteractableColorPin pinColor)
    {
        selectedPin = pinColor;

        purchaseID = pinColor.container.SpawnedAccessory.id + '-' + pinColor.container.ID;

        // The colour comes from the container's stored value, not from a renderer's material.
        originalColor = pinColor.container.spawnAccessoryMaterialColor;
        colorPicker.SetColor(originalColor);
    }

    void ApplyColor(Color color)
    {
        selectedPin.container.SetColor(color);
    }

    void SaveCustomColor()
    {
        var selectedBusID = GameController.Instance.player.selectedBusID;
        var busAccessory = GameController.Instance.player.busAccessory;

        if (busAccessory != null)
        {
            var busAccessoryModel = busAccessory.GetBusAccessoryModel(selectedBusID);

            if (busAccessoryModel != null)
            {
                // The purchase is already owned by this bus, so the colour is written straight
                // into the player's saved data.
                if (busAccessoryModel.purchaseIDs.Contains(purchaseID))
                {
                    var busAccessoryColor = busAccessory.GetBusAccessoryColor(selectedBusID);

                    if (busAccessoryColor != null)
                    {
                        var customColor = busAccessoryColor.GetCustomColor(purchaseID);

                        // Updates the existing entry for this purchase ID, or appends one if there
                        // is none.
                        if (customColor != null)
                        {
                            customColor.color = selectedPin.container.spawnAccessoryMaterialColor;
                        }
                        else
                        {
                            customColor = new BusAccessoryColor.CustomColor()
                            {
                                purchaseID = purchaseID,
                                color = selectedPin.container.spawnAccessoryMaterialColor
                            };
                            busAccessoryColor.customColors.Add(customColor);
                        }
                    }
                    else
                    {
                        var customColor = new BusAccessoryColor.CustomColor()
                        {
                            purchaseID = purchaseID,
                            color = selectedPin.container.spawnAccessoryMaterialColor
                        };

                        // This is the first custom colour for this bus, so a new per-bus record is
                        // created holding it.
                        busAccessoryColor = new BusAccessoryColor
                        {
                            busID = selectedBusID,
                            customColors = new List<BusAccessoryColor.CustomColor>() { customColor }
                        };

                        busAccessory.AddBusAccessoryColor(busAccessoryColor);
                    }

                    GameController.Instance.player.busAccessory = busAccessory;

                    if (GameController.Instance.player != null)
                    {
                        GameController.Instance.player.SaveToPlayerPref();
                    }
                    panel.SetActive(false);
                    return;
                }
                else
                {
                    // The bus does not own this purchase yet, so the colour is handed off as the
                    // second argument of the queue event rather than saved.
                    var customColor = new BusAccessoryColor.CustomColor()
                    {
                        purchaseID = purchaseID,
                        color = selectedPin.container.spawnAccessoryMaterialColor
                    };
                    EventManager.TriggerEvent(new UIEvent.AccessoryCosmeticQueue(null, customColor, null));
                    panel.SetActive(false);
                    return;
                }
            }
            else
            {
                var customColor = new BusAccessoryColor.CustomColor()
                {
                    purchaseID = purchaseID,
                    color = selectedPin.container.spawnAccessoryMaterialColor
                };
                EventManager.TriggerEvent(new UIEvent.AccessoryCosmeticQueue(null, customColor, null));
                panel.SetActive(false);
                return;
            }
        }
        else
        {
            var customColor = new BusAccessoryColor.CustomColor()
            {
                purchaseID = purchaseID,
                color = selectedPin.container.spawnAccessoryMaterialColor
            };
            EventManager.TriggerEvent(new UIEvent.AccessoryCosmeticQueue(null, customColor, null));
            panel.SetActive(false);
            return;
        }
    }

    void RevertCustomColor()
    {
        // Puts back the colour recorded when the window opened.
        selectedPin.container.SetColor(originalColor);
    }

    void SetColorPinActive()
    {
        selectedPin.SetPinActive(true);
    }
}
