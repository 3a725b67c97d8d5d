/*
 * Stores horn choices as a flat list of models, each keyed by busID and hornIndex. The list is the
 * public, serialized form. A private two-level dictionary, busID then hornIndex, indexes the list
 * for lookups. Unity's serializer does not write that dictionary, so after loading only the list
 * is filled. The index is rebuilt from the list the first time GetBusHornModelAt runs while the
 * index is empty. Add and Remove update both structures so they stay in step.
 */
using System.Collections.Generic; 
using UnityEngine;

[System.Serializable]
public class BusHornModel {
    public string busID;
    public int hornIndex;
    public string fileName;
    public string originalPath;

    public BusHornModel() {}
}


[System.Serializable]
public class BusHornData {
    public List<BusHornModel> busHornModelList = new List<BusHornModel>();
    private Dictionary<string, Dictionary<int, BusHornModel> > _busHornModelListByBusID = new Dictionary<string, Dictionary<int, BusHornModel> >();
    
    public void AddBusHornModel(string busID, BusHornModel model){
        // With an empty index, the rebuild is forced first. Otherwise the new model would become
        // the index's only entry, and the rebuild, which only runs on an empty index, would never
        // pick up the models already in the list.
        if(_busHornModelListByBusID.Count <= 0) GetBusHornModelAt(busID, model.hornIndex);
        busHornModelList.Add(model);

        Dictionary<int, BusHornModel> tmpModelNextHornDictionaryByBusID;
        if(_busHornModelListByBusID.TryGetValue(busID, out tmpModelNextHornDictionaryByBusID))
        {
            // Dictionary.Add throws ArgumentException if this bus already has a horn at that
            // index.
            tmpModelNextHornDictionaryByBusID.Add(model.hornIndex, model);
        }
        else
        {
            _busHornModelListByBusID[busID] = new Dictionary<int, BusHornModel>(){{model.hornIndex, model}};
        }
    }

    /// <summary>
    /// Walks backwards so that RemoveAt does not skip the element that slides into index i. It
    /// removes every list entry matching both bus and index, then drops that index from the bus's
    /// dictionary.
    /// </summary>
    public void RemoveBusHornModel(string busID, int index){
        for (int i = busHornModelList.Count-1; i >= 0; i--)
        {
            if(busHornModelList[i].busID == busID && busHornModelList[i].hornIndex == index){
                busHornModelList.RemoveAt(i);
            }
        }
        Dictionary<int, BusHornModel> tmpModelNextHornDictionaryByBusID;
        if(_busHornModelListByBusID.TryGetValue(busID, out tmpModelNextHornDictionaryByBusID))
        {
            tmpModelNextHornDictionaryByBusID.Remove(index);
        }
    }

    /// <summary>
    /// An indexed bus gets a direct dictionary lookup. Otherwise the whole list is scanned into the
    /// index, but only while the index is still empty. Once the index holds any bus, an unindexed
    /// bus returns null without scanning the list.
    /// </summary>
    public BusHornModel GetBusHornModelAt(string busID, int index){
        BusHornModel tmpModel = null;
        Dictionary<int, BusHornModel> tmpModelNextHornDictionaryByBusID;
        if(_busHornModelListByBusID.TryGetValue(busID, out tmpModelNextHornDictionaryByBusID))
        {
            if(tmpModelNextHornDictionaryByBusID.TryGetValue(index, out tmpModel))
            {
                return tmpModel;
            }
        }
        else if(busHornModelList.Count > 0 && _busHornModelListByBusID.Count <= 0){
            for (int i = 0; i < busHornModelList.Count; i++)
            {
                if(_busHornModelListByBusID.TryGetValue(busHornModelList[i].busID, out tmpModelNextHornDictionaryByBusID))
                {
                    tmpModelNextHornDictionaryByBusID.Add(busHornModelList[i].hornIndex, busHornModelList[i]);
                }
                else
                {
                    _busHornModelListByBusID[busHornModelList[i].busID] = new Dictionary<int, BusHornModel>
                    {
                        { busHornModelList[i].hornIndex, busHornModelList[i] }
                    };
                }

                // The match is recorded while the rebuild continues, so the entire list is indexed
                // in one pass. A repeated bus and index pair in the list would make the Add above
                // throw.
                if(busHornModelList[i].busID == busID && busHornModelList[i].hornIndex == index){
                    tmpModel = busHornModelList[i];
                }
            }
            if(tmpModel != null)
            {
                return tmpModel;
            }
        }

        return null;
    }
}
