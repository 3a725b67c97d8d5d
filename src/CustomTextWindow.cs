/*
 * Lets the user edit the text and text colour of a spawned accessory's TextMeshPro. A TextPin
 * event with open set shows the panel, records the pin, its purchase ID and the mesh's current
 * text and colour, and puts the text in the input field with sprite tags turned back into bare
 * sprite names. Typing turns sprite names into sprite tags and writes the result to the mesh right
 * away; the picker sets the mesh colour right away. Submit saves text and colour for the selected
 * bus or sends them out in an AccessoryCosmeticQueue event when the bus does not own the purchase,
 * and close restores the recorded text and colour.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomTextWindow : MonoBehaviour
{
    public GameObject panel;
    public Button submitButton;
    public Button closeButton;

    public ColorPicker colorPicker;

    InteractableTextPin selectedPin;
    TextMeshPro accessoryTextMesh;
    TMP_SpriteAsset spriteAsset;

    public InputField customTextField;

    string originalText;
    Color originalColor;
    string purchaseID;

    void Awake()
    {
        submitButton.onClick.AddListener(SaveCustomText);
        submitButton.onClick.AddListener(SetColorPinActive);

        closeButton.onClick.AddListener(RevertCustomText);
        closeButton.onClick.AddListener(SetColorPinActive);

        customTextField.onValueChanged.AddListener(ApplyText);

        colorPicker.onColorChangedByUser += ApplyColor;

        EventManager.AddListener<UIEvent.TextPin>(ShowTextWindow);

        // The default TMP sprite asset supplies the sprite names that ConvertEmojiCodeToTag
        // matches.
        spriteAsset = TMP_Settings.GetSpriteAsset();
    }

    void OnDestroy()
    {
        submitButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        customTextField.onValueChanged.RemoveAllListeners();

        colorPicker.onColorChangedByUser -= ApplyColor;

        EventManager.RemoveListener<UIEvent.TextPin>(ShowTextWindow);
    }

    void ShowTextWindow(UIEvent.TextPin e)
    {
        if (e.open == true)
        {
            if (panel.gameObject.activeSelf == false)
            {
                panel.SetActive(true);
                SetupWindow(e.pinText);
            }
        }
        else
        {
            if (panel.gameObject.activeSelf == true)
            {
                panel.SetActive(false);
                RevertCustomText();
            }
        }
    }

    void SetupWindow(InteractableTextPin pinText)
    {
        selectedPin = pinText;
        purchaseID = pinText.container.SpawnedAccessory.id + '-' + pinText.container.ID;
        accessoryTextMesh = pinText.container.spawnedAccessoryTextMesh;

        // The originals are stored first because setting the input field's text raises
        // onValueChanged, and ApplyText then rewrites the mesh.
        StoreOriginalText(accessoryTextMesh);

        SetTextField(accessoryTextMesh);
    }

    void StoreOriginalText(TextMeshPro tmp)
    {
        // Without a text mesh, the originals from any earlier pin stay as they were; ApplyText,
        // ApplyColor and RevertCustomText skip a null mesh.
        if (tmp != null)
        {
            originalText = tmp.text;
            originalColor = tmp.color;
        }
    }

    void SetTextField(TextMeshPro tmp)
    {
        if (tmp != null)
        {
            // reverse set to true turns sprite tags into plain names for editing.
            customTextField.text = ConvertEmojiCodeToTag(accessoryTextMesh.text, true);
            colorPicker.SetColor(selectedPin.container.spawnedAccessoryTextMesh.color);
        }
    }

    /// <summary>
    /// Replaces plain substrings one sprite name at a time in list order: with a sprite named
    /// "smile", forward turns "hi smile" into "hi &lt;sprite name="smile"&gt;", and reverse turns
    /// it back.
    /// </summary>
    string ConvertEmojiCodeToTag(string text, bool reverse)
    {
        string targetText;
        string replaceText = string.Empty;

        for (int i = 0; i < spriteAsset.spriteInfoList.Count; i++)
        {
            string emojiCode = spriteAsset.spriteInfoList[i].name;

            if (reverse)
            {
                targetText = "<sprite name=\"" + emojiCode + "\">";
                replaceText = emojiCode;
            }
            else
            {
                targetText = emojiCode;
                replaceText = "<sprite name=\"" + emojiCode + "\">";
            }

            if (text.Contains(targetText))
            {
                text = text.Replace(targetText, replaceText);
            }
        }

        return text;
    }

    void ApplyText(string text)
    {
        if (accessoryTextMesh != null)
        {
            // What the mesh shows has tags in place of sprite names, while the field keeps the
            // plain names.
            accessoryTextMesh.text = ConvertEmojiCodeToTag(customTextField.text, false);
        }
    }

    void ApplyColor(Color color)
    {
        if (accessoryTextMesh != null)
        {
            accessoryTextMesh.color = color;
        }
    }

    void SaveCustomText()
    {
        // With no text mesh there is nothing to save, so the panel just closes.
        if (accessoryTextMesh == null)
        {
            panel.SetActive(false);
            return;
        }

        var selectedBusID = GameController.Instance.player.selectedBusID;
        var busAccessory = GameController.Instance.player.busAccessory;

        if (busAccessory != null)
        {
            var busAccessoryModel = busAccessory.GetBusAccessoryModel(selectedBusID);

            if (busAccessoryModel != null)
            {
                // The purchase is already owned by this bus, so text and colour are written into
                // the player's saved data.
                if (busAccessoryModel.purchaseIDs.Contains(purchaseID))
                {
                    var busAccessoryText = busAccessory.GetBusAccessoryText(selectedBusID);

                    if (busAccessoryText != null)
                    {
                        var customText = busAccessoryText.GetCustomText(purchaseID);

                        if (customText != null)
                        {
                            // The saved text is the mesh's version, with sprite tags, not the
                            // field's plain names.
                            customText.text = accessoryTextMesh.text;
                            customText.color = accessoryTextMesh.color;
                        }
                        else
                        {
                            customText = new BusAccessoryText.CustomText()
                            {
                                purchaseID = purchaseID,
                                text = accessoryTextMesh.text,
                                color = accessoryTextMesh.color
                            };
                            busAccessoryText.customTexts.Add(customText);
                        }
                    }
                    else
                    {
                        var customText = new BusAccessoryText.CustomText()
                        {
                            purchaseID = purchaseID,
                            text = accessoryTextMesh.text,
                            color = accessoryTextMesh.color
                        };

                        // This is the first custom text for this bus, so a new per-bus record is
                        // created holding it.
                        busAccessoryText = new BusAccessoryText
                        {
                            busID = selectedBusID,
                            customTexts = new List<BusAccessoryText.CustomText>() { customText }
                        };

                        busAccessory.AddBusAccessoryText(busAccessoryText);
                    }

                    GameController.Instance.player.busAccessory = busAccessory;

                    if(GameController.Instance.player != null)
                    {
                        GameController.Instance.player.SaveToPlayerPref();
                    }
                    panel.SetActive(false);
                    return;
                }
                else
                {
                    // The bus does not own this purchase yet, so the text goes out as the first
                    // argument of the queue event rather than being saved.
                    var customText = new BusAccessoryText.CustomText()
                    {
                        purchaseID = purchaseID,
                        text = accessoryTextMesh.text,
                        color = accessoryTextMesh.color
                    };
                    EventManager.TriggerEvent(new UIEvent.AccessoryCosmeticQueue(customText, null, null));
                    panel.SetActive(false);
                    return;
                }
            }
            else
            {
                var customText = new BusAccessoryText.CustomText()
                {
                    purchaseID = purchaseID,
                    text = accessoryTextMesh.text,
                    color = accessoryTextMesh.color
                };
                EventManager.TriggerEvent(new UIEvent.AccessoryCosmeticQueue(customText, null, null));
                panel.SetActive(false);
                return;
            }
        }
        else
        {
            var customText = new BusAccessoryText.CustomText()
            {
                purchaseID = purchaseID,
                text = accessoryTextMesh.text,
                color = accessoryTextMesh.color
            };
            EventManager.TriggerEvent(new UIEvent.AccessoryCosmeticQueue(customText, null, null));
            panel.SetActive(false);
            return;
        }
    }

    void RevertCustomText()
    {
        if (accessoryTextMesh != null)
        {
            // Restores the text and colour recorded when the window opened.
            accessoryTextMesh.text = originalText;
            accessoryTextMesh.color = originalColor;
        }
    }

    void SetColorPinActive()
    {
        selectedPin.SetPinActive(true);
    }
}
