/*
 * Shows one shop row for an accessory placed in a given container: its name, icon and price. Its
 * ID joins the accessory id and the container ID, and the broadcast toggle and checked-icon events
 * act on a row only when their purchaseID equals that ID. Listeners are added only when a caller
 * runs AddListeners and are removed on destroy.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AccessoryItemView : MonoBehaviour
{
    [SerializeField]
    private Text idText;

    [SerializeField]
    private Image iconImage;

    [SerializeField]
    private Text costText;

    [SerializeField]
    private Toggle purchaseToggle;

    [SerializeField]
    private GameObject checkedObject;

    public Toggle PurchaseToggle
    {
        get
        {
            return purchaseToggle;
        }
    }

    private string _id;

    public string ID
    {
        get
        {
            return _id;
        }
    }

    [HideInInspector]
    public Accessory associatedAccessory;

    public void AddListeners()
    {
        EventManager.AddListener<UIEvent.OnItemViewToggled>(ToggleItemView);
        EventManager.AddListener<UIEvent.CheckedIconEnabler>(EnableCheckedIcon);
    }

    public void RemoveListeners()
    {
        EventManager.RemoveListener<UIEvent.OnItemViewToggled>(ToggleItemView);
        EventManager.RemoveListener<UIEvent.CheckedIconEnabler>(EnableCheckedIcon);
    }

    private void OnDestroy()
    {
        RemoveListeners();
    }

    private void ToggleItemView(UIEvent.OnItemViewToggled e)
    {
        if(e.purchaseID == ID)
        {
            purchaseToggle.isOn = e.isOn;
        }
    }

    private void EnableCheckedIcon(UIEvent.CheckedIconEnabler e)
    {
        // Inactive rows ignore checked-icon events and keep their previous state.
        if(!gameObject.activeSelf) return;

        if (e.purchaseID == ID)
        {
            checkedObject.SetActive(e.enabled);
        }
    }

    public void Set(Accessory accessory, string containerID, Sprite icon, int cost)
    {
        associatedAccessory = accessory;
        // The char '-' is appended as text, so accessory "hat" in container "RT2I0" gives
        // "hat-RT2I0", the same purchase ID format the custom colour, strobe and text windows
        // build.
        _id = accessory.id + '-' + containerID;

        idText.text = accessory.name;
        // Renames the GameObject to the accessory name.
        name = idText.text;

        iconImage.sprite = icon;

        // The id-ID culture groups thousands with periods, so a cost of 150000 shows as "Rp.
        // 150.000".
        costText.text = "Rp. " + string.Format(new CultureInfo("id-ID"), "{0:N0}", cost);
    }

    public void Set(bool isSelected, bool isPurchased)
    {
        purchaseToggle.isOn = isSelected;
        checkedObject.SetActive(isPurchased);
    }

    public void TogglePurchaseButton(bool value)
    {
        purchaseToggle.isOn = value;
    }
}
