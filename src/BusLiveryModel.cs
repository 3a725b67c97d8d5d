/*
 * Keeps one livery record per bus in a serialized list, with a private memo dictionary that caches
 * successful lookups by bus ID. RemoveLivery clears the memo entry along with the list entry.
 * AddLivery only appends.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BusLiveryData {
    public List<BusLiveryModel> liveryList = new List<BusLiveryModel>();    

    private Dictionary<string,BusLiveryModel> _liveryMemo = new Dictionary<string, BusLiveryModel>();

    public BusLiveryModel GetLivery(string busId) {
        BusLiveryModel value;
        // A cached hit returns without scanning. Misses are not cached, so an absent bus ID
        // rescans the list each time.
        if (_liveryMemo.TryGetValue(busId, out value))
        {
            return value;
        }

        for (int i = 0; i < liveryList.Count; i++)
        {
            var livery = liveryList[i];
            if(livery.busID == busId)
            {
                _liveryMemo.Add(busId, livery);
                return livery;
            }
        }

        return null;
    }

    /// <summary>
    /// Removes the first livery for the bus from both the memo and the list. The break stops the
    /// loop after the list has shifted.
    /// </summary>
    public void RemoveLivery(string busId) {
        var list = liveryList;

        for (int i = 0; i < list.Count; i++)
        {
            BusLiveryModel model = list[i];
            if(model.busID == busId) {
                _liveryMemo.Remove(model.busID);
                list.Remove(model);
                break;
            }
        }
    }

    /// <summary>
    /// The memo is not touched, so a bus already cached keeps returning its cached livery.
    /// </summary>
    public void AddLivery(BusLiveryModel model) {
        liveryList.Add(model);
    }
}


[System.Serializable]
public class BusLiveryModel {
    public string busID;
    public string liveryName;
    public string liveryFile;
}
