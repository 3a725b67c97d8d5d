/*
 * Serializable data records for bus accessories and their prices. Accessory describes one item,
 * and its constructor fills defaults: type -1, empty strings, white colours, no custom colour or
 * text, and activated set to true. TypeIDEntry pairs a type number with an id. AccessoryPrice
 * holds a refund rate and a list of price entries, each an id with an integer value.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Accessory
{
    public string id;
    public int type;
    public string name;
    public string priceID;
    public Sprite icon;
    public GameObject prefab;
    public bool customizableColor;
    public Color defaultColor;
    public bool customizableText;
    public string defaultText;
    public Color defaultTextColor;
    public bool activated;

    public Accessory()
    {
        this.id = string.Empty;
        this.type = -1;
        this.name = string.Empty;
        this.priceID = string.Empty;
        this.icon = null;
        this.customizableColor = false;
        this.defaultColor = new Color(1, 1, 1);
        this.customizableText = false;
        this.defaultText = string.Empty;
        this.defaultTextColor = new Color(1, 1, 1);
        this.activated = true;
    }
}

[System.Serializable]
public class TypeIDEntry
{
    public int type;
    public string id;
}

[System.Serializable]
public class AccessoryPrice
{
    public float refundRate;
    public List<Price> priceList = new List<Price>();

    [System.Serializable]
    public class Price
    {
        public string id;
        public int value;
    }
}
