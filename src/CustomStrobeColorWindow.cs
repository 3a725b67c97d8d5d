/*
 * Lets the user set up to three strobe colours on a spawned accessory that carries a Strobe
 * component. A StrobeColorPin event with open set shows the panel, records the pin, its purchase
 * ID and the strobe's three current colours, then asks the strobe which slots it supports; each
 * supported slot's button, indicator and picker are filled from those colours, and the first
 * usable slot is selected. Each picker changes only its own slot on the strobe and keeps the other
 * two. Submit saves all three colours for the selected bus, or sends them out in an
 * AccessoryCosmeticQueue event when the bus does not own the purchase, and close restores the
 * recorded colours.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serializable so the slot array can be filled in the Inspector.
/// </summary>
[System.Serializable]
public class StrobeColorUI
{
    /// <summary>
    /// Per slot: the button that selects it, the marker shown while it is selected, and the picker
    /// object shown with it.
    /// </summary>
    public Button slotButton;
    public GameObject selectedIndicator;
    public GameObject colorPicker;
}

public class CustomStrobeColorWindow : MonoBehaviour
{
    public GameObject panel;
    public Button submitButton;
    public Button closeButton;

    public StrobeColorUI[] strobeColorUI;

    public Image colorIndicator1;
    public Image colorIndicator2;
    public Image colorIndicator3;

    public ColorPicker colorPicker1;
    public ColorPicker colorPicker2;
    public ColorPicker colorPicker3;

    InteractableStrobeColorPin selectedPin;
    Strobe strobe;

    Color originalColor1;
    Color originalColor2;
    Color originalColor3;

    string purchaseID;

    void Awake()
    {
        submitButton.onClick.AddListener(SaveCustomColor);
        submitButton.onClick.AddListener(SetColorPinActive);

        closeButton.onClick.AddListener(RevertCustomColor);
        closeButton.onClick.AddListener(SetColorPinActive);

        for(int i = 0; i < strobeColorUI.Length; i++)
        {
            // Copies the loop index so each lambda keeps its own slot number; capturing i directly
            // would give every button the value left after the loop.
            int idx = i;
            strobeColorUI[i].slotButton.onClick.AddListener(() => SlotButtonClicked(idx));
        }

        colorPicker1.onColorChangedByUser += ApplyColor1;
        colorPicker2.onColorChangedByUser += ApplyColor2;
        colorPicker3.onColorChangedByUser += ApplyColor3;

        EventManager.AddListener<UIEvent.StrobeColorPin>(ShowColorWindow);
    }

    void OnDestroy()
    {
        submitButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();

        colorPicker1.onColorChangedByUser -= ApplyColor1;
        colorPicker2.onColorChangedByUser -= ApplyColor2;
        colorPicker3.onColorChangedByUser -= ApplyColor3;

        EventManager.RemoveListener<UIEvent.StrobeColorPin>(ShowColorWindow);
    }

    void ShowColorWindow(UIEvent.StrobeColorPin e)
    {
        if (e.open == true)
        {
            if (panel.gameObject.activeSelf == false)
            {
                panel.SetActive(true);

                // Puts the first picker's parent last among its siblings and shows only that
                // parent, hiding the other two pickers' parents.
                colorPicker1.transform.parent.SetAsLastSibling();

                colorPicker1.transform.parent.gameObject.SetActive(true);
                colorPicker2.transform.parent.gameObject.SetActive(false);
                colorPicker3.transform.parent.gameObject.SetActive(false);

                SetupWindow(e.pinStrobeColor);
            }
        }
        else
        {
            if (panel.gameObject.activeSelf == true)
            {
                panel.SetActive(false);
                RevertCustomColor();
            }
        }
    }

    void SetupWindow(InteractableStrobeColorPin pinStrobeColor)
    {
        selectedPin = pinStrobeColor;
        purchaseID = pinStrobeColor.container.SpawnedAccessory.id + '-' + pinStrobeColor.container.ID;
        // The spawned object must have a Strobe component, since every later step reads
        // strobe.group.
        strobe = pinStrobeColor.container.spawnedAccessoryObject.GetComponent<Strobe>();

        // The originals are taken before SupportColors because SetButtonActive fills indicators
        // and pickers from them.
        originalColor1 = strobe.group.color1;
        originalColor2 = strobe.group.color2;
        originalColor3 = strobe.group.color3;

        // The loop below reads the interactable flags this callback sets, so it selects the right
        // slot only once the callback has run.
        strobe.SupportColors((slot1, slot2, slot3) =>
        {
            SetButtonActive(0, slot1);
            SetButtonActive(1, slot2);
            SetButtonActive(2, slot3);
        });

        // Selects the first enabled slot; if no slot is enabled, none is selected.
        for(int i = 0; i < strobeColorUI.Length; i++)
        {
            if(strobeColorUI[i].slotButton.interactable)
            {
                SlotButtonClicked(i);
                break;
            }
        }
    }

    void SlotButtonClicked(int index)
    {
        // Leaves exactly one slot's marker and picker visible, the one at index.
        for(int i = 0; i < strobeColorUI.Length; i++)
        {
            if(i == index)
            {
                strobeColorUI[i].selectedIndicator.SetActive(true);
                strobeColorUI[i].colorPicker.SetActive(true);
            }
            else
            {
                strobeColorUI[i].selectedIndicator.SetActive(false);
                strobeColorUI[i].colorPicker.SetActive(false);
            }
        }
    }

    void SetButtonActive(int index,bool value)
    {
        strobeColorUI[index].slotButton.interactable = value;

        if (index == 0)
        {
            colorIndicator1.gameObject.SetActive(value);
            // A disabled slot hides its indicator and leaves its picker unchanged.
            if (value)
            {
                colorIndicator1.color = originalColor1;
                colorPicker1.SetColor(originalColor1);
            }
        }
        else if(index == 1)
        {
            colorIndicator2.gameObject.SetActive(value);
            if (value)
            {
                colorIndicator2.color = originalColor2;
                colorPicker2.SetColor(originalColor2);
            }
        }
        else if (index == 2)
        {
            colorIndicator3.gameObject.SetActive(value);
            if (value)
            {
                colorIndicator3.color = originalColor3;
                colorPicker3.SetColor(originalColor3);
            }
        }
    }

    void ApplyColor1(Color color)
    {
        colorIndicator1.color = color;
        // The other two colours are read back from the strobe so only slot 1 changes; ApplyColor2
        // and ApplyColor3 follow the same pattern for their own slots.
        strobe.SetColor(color, strobe.group.color2, strobe.group.color3);
    }

    void ApplyColor2(Color color)
    {
        colorIndicator2.color = color;
        strobe.SetColor(strobe.group.color1, color, strobe.group.color3);
    }

    void ApplyColor3(Color color)
    {
        colorIndicator3.color = color;
        strobe.SetColor(strobe.group.color1, strobe.group.color2, color);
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
                // The purchase is already owned by this bus, so the three colours are written into
                // the player's saved data.
                if (busAccessoryModel.purchaseIDs.Contains(purchaseID))
                {
                    var busStrobeColor = busAccessory.GetBusStrobeColor(selectedBusID);

                    if (busStrobeColor != null)
                    {
                        var customColor = busStrobeColor.GetCustomColor(purchaseID);

                        // Overwrites all three colours of the existing entry, even for slots the
                        // strobe does not support.
                        if (customColor != null)
                        {
                            customColor.color1 = strobe.group.color1;
                            customColor.color2 = strobe.group.color2;
                            customColor.color3 = strobe.group.color3;
                        }
                        else
                        {
                            customColor = new BusStrobeColor.CustomColor()
                            {
                                purchaseID = purchaseID,
                                color1 = strobe.group.color1,
                                color2 = strobe.group.color2,
                                color3 = strobe.group.color3
                            };
                            busStrobeColor.customColors.Add(customColor);
                        }
                    }
                    else
                    {
                        var customColor = new BusStrobeColor.CustomColor()
                        {
                            purchaseID = purchaseID,
                            color1 = strobe.group.color1,
                            color2 = strobe.group.color2,
                            color3 = strobe.group.color3
                        };

                        // This is the first strobe colour for this bus, so a new per-bus record is
                        // created holding it.
                        busStrobeColor = new BusStrobeColor
                        {
                            busID = selectedBusID,
                            customColors = new List<BusStrobeColor.CustomColor>() { customColor }
                        };

                        busAccessory.AddBusStrobeColor(busStrobeColor);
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
                    // The bus does not own this purchase yet, so the colours go out as the third
                    // argument of the queue event rather than being saved.
                    var customColor = new BusStrobeColor.CustomColor()
                    {
                        purchaseID = purchaseID,
                        color1 = strobe.group.color1,
                        color2 = strobe.group.color2,
                        color3 = strobe.group.color3
                    };
                    EventManager.TriggerEvent(new UIEvent.AccessoryCosmeticQueue(null, null, customColor));
                    panel.SetActive(false);
                    return;
                }
            }
            else
            {
                var customColor = new BusStrobeColor.CustomColor()
                {
                    purchaseID = purchaseID,
                    color1 = strobe.group.color1,
                    color2 = strobe.group.color2,
                    color3 = strobe.group.color3
                };
                EventManager.TriggerEvent(new UIEvent.AccessoryCosmeticQueue(null, null, customColor));
                panel.SetActive(false);
                return;
            }
        }
        else
        {
            var customColor = new BusStrobeColor.CustomColor()
            {
                purchaseID = purchaseID,
                color1 = strobe.group.color1,
                color2 = strobe.group.color2,
                color3 = strobe.group.color3
            };
            EventManager.TriggerEvent(new UIEvent.AccessoryCosmeticQueue(null, null, customColor));
            panel.SetActive(false);
            return;
        }
    }

    void RevertCustomColor()
    {
        // Restores all three colours recorded when the window opened.
        strobe.SetColor(originalColor1, originalColor2, originalColor3);
    }

    void SetColorPinActive()
    {
        selectedPin.SetPinActive(true);
    }
}
