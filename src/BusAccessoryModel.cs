/*
 * Serializable records of per-bus accessory customisation: purchased accessory IDs, custom texts,
 * colours and three-colour strobe settings, each tied to a bus by busID and to an accessory by a
 * purchase ID. BusAccessoryData is the root that holds one list per kind. Each list is searched
 * linearly, and a lookup returns the first entry whose key matches, or null. The Add methods
 * append without checking for an existing entry, so a later entry for the same bus is never
 * returned while an earlier one remains.
 */
using System.Collections.Generic;
using UnityEngine;

public class BusAccessoryPurchase {
    public string busID;
    public List<string> accIDs = new List<string>();
    public BusAccessoryPurchase() {}

}

[System.Serializable]
public class BusAccessoryModel {
    public string busID;
    public List<string> purchaseIDs = new List<string>(); // ex: busid-accstypeid-itemname-containername
    public BusAccessoryModel() {}

    /// <summary>
    /// Splits each stored purchase ID on '-' and compares only the last piece to containerID. For
    /// example, "b1-a2-item-c3" matches containerID "c3". An ID with no dash is compared whole. A
    /// container name that itself contains '-' is compared only by its final piece. Returns the
    /// first match.
    /// </summary>
    public string GetPurchaseID(string containerID) {
        for (int i = 0; i < purchaseIDs.Count; i++)
        {
            string[] purchaseDetails = purchaseIDs[i].Split('-');
            if (purchaseDetails[purchaseDetails.Length-1] == containerID)
                return purchaseIDs[i];
        }
        // No match yields string.Empty rather than null.
        return string.Empty;
    }
}

[System.Serializable]
public class BusAccessoryText
{
    public string busID;
    public List<CustomText> customTexts = new List<CustomText>();

    [System.Serializable]
    public class CustomText
    {
        public string purchaseID;
        public string text;
        public Color color;
    }

    /// <summary>
    /// Returns the first entry with an equal purchaseID, or null when none matches. Later
    /// duplicates are shadowed.
    /// </summary>
    public CustomText GetCustomText(string purchaseID) {
        for (int i = 0; i < customTexts.Count; i++)
        {
            if (customTexts[i].purchaseID == purchaseID)
                return customTexts[i];
        }
        return null;
    }
}

[System.Serializable]
public class BusAccessoryColor
{
    public string busID;
    public List<CustomColor> customColors = new List<CustomColor>();

    [System.Serializable]
    public class CustomColor
    {
        public string purchaseID;
        public Color color;
    }

    /// <summary>
    /// The same first-match linear search as the text lookup. Callers must handle a null result.
    /// </summary>
    public CustomColor GetCustomColor(string purchaseID) {
        for (int i = 0; i < customColors.Count; i++)
        {
            if (customColors[i].purchaseID == purchaseID)
                return customColors[i];
        }
        return null;
    }
}

[System.Serializable]
public class BusStrobeColor
{
    public string busID;
    public List<CustomColor> customColors = new List<CustomColor>();

    [System.Serializable]
    public class CustomColor
    {
        public string purchaseID;
        public Color color1;
        public Color color2;
        public Color color3;
    }

    /// <summary>
    /// Returns the first strobe entry for the purchase, holding all three colours, or null.
    /// </summary>
    public CustomColor GetCustomColor(string purchaseID) {
        for (int i = 0; i < customColors.Count; i++)
        {
            if (customColors[i].purchaseID == purchaseID)
                return customColors[i];
        }
        return null;
    }
}

[System.Serializable]
public class BusAccessoryData {
    public List<BusAccessoryModel> accModels = new List<BusAccessoryModel>();
    public List<BusAccessoryText> accTexts = new List<BusAccessoryText>();
    public List<BusAccessoryColor> accColors = new List<BusAccessoryColor>();
    public List<BusStrobeColor> strobeColors = new List<BusStrobeColor>();

    /// <summary>
    /// Each Get method scans its list in order and returns the first entry whose busID equals the
    /// argument, or null. It never creates a missing entry.
    /// </summary>
    public BusAccessoryModel GetBusAccessoryModel(string busID) {
        for (int i = 0; i < accModels.Count; i++)
        {
            if (accModels[i].busID == busID)
            {
                return accModels[i];
            }
        }
        return null;
    }

    public BusAccessoryText GetBusAccessoryText(string busID) {
        for (int i = 0; i < accTexts.Count; i++)
        {
            if (accTexts[i].busID == busID)
            {
                return accTexts[i];
            }
        }
        return null;
    }

    public BusAccessoryColor GetBusAccessoryColor(string busID) {
        for (int i = 0; i < accColors.Count; i++)
        {
            if (accColors[i].busID == busID)
            {
                return accColors[i];
            }
        }
        return null;
    }

    public BusStrobeColor GetBusStrobeColor(string busID) {
        for (int i = 0; i < strobeColors.Count; i++)
        {
            if (strobeColors[i].busID == busID)
            {
                return strobeColors[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Appends as-is, even if an entry for this bus already exists.
    /// </summary>
    public void AddBusAccessoryModel(BusAccessoryModel model)
    {
        accModels.Add(model);
    }

    public void AddBusAccessoryText(BusAccessoryText busAccessoryText)
    {
        accTexts.Add(busAccessoryText);
    }

    public void AddBusAccessoryColor(BusAccessoryColor busAccessoryColor)
    {
        accColors.Add(busAccessoryColor);
    }

    public void AddBusStrobeColor(BusStrobeColor busStrobeColor)
    {
        strobeColors.Add(busStrobeColor);
    }

    /// <summary>
    /// Removes only the first model for the bus. The break is needed because Remove shifts the
    /// remaining items while the loop is indexing them.
    /// </summary>
    public void RemoveBusAccessoryModel(string busID)
    {
        for (int i = 0; i < accModels.Count; i++)
        {
            BusAccessoryModel tmpModel = accModels[i];
            if (accModels[i].busID == busID)
            {
                accModels.Remove(tmpModel);
                break;
            }     
        }
    }

    /// <summary>
    /// Returns the field itself, so any change a caller makes to the list changes this data.
    /// </summary>
    public List<BusAccessoryModel> GetBusAccessoryList()
    {
        return accModels;
    }
}
