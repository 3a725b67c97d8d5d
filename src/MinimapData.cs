/*
 * Asset holding the sign definitions used during capture and a list of minimaps looked up by ID.
 */
using System.Collections.Generic;
using UnityEngine;

public class MinimapData : ScriptableObject
{
    [Header("Map Icons")] public List<SignModel> signs = new List<SignModel>();

    [Header("Minimaps")] public List<MinimapModel> minimaps = new List<MinimapModel>();

    /// <summary>
    /// Returns null for a null or empty id. Otherwise it sorts the list in place by ID on every
    /// call, because BinarySearch needs sorted order, then searches with a probe holding only the
    /// ID; a negative result means no match.
    /// </summary>
    public MinimapModel getMinimap(string id)
    {
        if (id == null || id == string.Empty) {
            return null;
        }
        minimaps.Sort(new MinimapComparer());
        int num = minimaps.BinarySearch(new MinimapModel {
            ID = id
        }, new MinimapComparer());
        if (num > -1) {
            return minimaps[num];
        }
        return null;
    }
    
    /// <summary>
    /// Linear scan that returns the first sign whose Tag equals the given tag, or null.
    /// </summary>
    public SignModel getSignModel(string tag)
    {
        for (var i = 0; i < signs.Count; i++)
        {
            var sign = signs[i];
            if (sign.Tag == tag)
            {
                return sign;
            }
        }

        return null;
    }

    /// <summary>
    /// Orders minimaps with string.CompareTo on ID, which compares culture-sensitively.
    /// </summary>
    public class MinimapComparer : IComparer<MinimapModel>
    {
        public int Compare(MinimapModel x, MinimapModel y)
        {
            return x.ID.CompareTo(y.ID);    
        }
    }
}

[System.Serializable]
public class MinimapModel
{
    public string ID;
    public Sprite MapImage;
    public TextAsset CornerData;
}
