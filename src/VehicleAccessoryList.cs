/*
 * Accessory catalogue stored as a ScriptableObject. OnEnable indexes accessoryList by id and by
 * type. The lookups and ID generation then read from those indexes and from the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class VehicleAccessoryList : ScriptableObject
{
    public List<string> accessoryTypeList;
    public List<TypeIDEntry> typeIDList;
    public Dictionary<string, Accessory> accessoryByID = new Dictionary<string, Accessory>();//Key = AccessoryID
    public Dictionary<int, List<Accessory>> accessoriesByType = new Dictionary<int, List<Accessory>>();//Key = type;
    public AccessoryPrice accessoryPrice;

    public List<Accessory> accessoryList;

    void OnEnable()
    {
        List<Accessory> result = null;

        foreach(Accessory accessory in accessoryList)
        {
            // A duplicate id keeps the later entry, and each per-type list keeps list order.
            accessoryByID[accessory.id] = accessory;

            if (accessoriesByType.TryGetValue(accessory.type, out result))
            {
                result.Add(accessory);
            }
            else
            {
                accessoriesByType[accessory.type] = new List<Accessory>();
                accessoriesByType[accessory.type].Add(accessory);
            }
        }
    }

    public Accessory GetAccessory(string id)
    {
        Accessory result;
        if (accessoryByID.TryGetValue(id, out result))
        {
            return result;
        }

        // Unknown ids give null, which GetAccessoryType turns into -1.
        return null;
    }

    public string GenerateIDByType(int typeIndex)
    {
        int count = 0;

        for (int i = 0; i < accessoryList.Count; i++)
        {
            if (accessoryList[i].type == typeIndex)
            {
               count++;
            }
        }

        // typeIndex indexes typeIDList directly, so that list must be ordered by type number. For
        // example, prefix RM with three accessories of the type gives RM2, and with none it gives
        // RM-1.
        string result = typeIDList[typeIndex].id + (count - 1).ToString();

        return result;
    }

    public int GetAccessoryType(string id)
    {
        Accessory accessory = GetAccessory(id);
        if(accessory != null)
        {
            return accessory.type;
        }
        return -1;
    }
}
