/*
 * Keeps per-bus preference records in a serializable list and hands them out by bus ID. Get checks
 * a private dictionary first, then scans the list, and finally creates and appends a default
 * record, so each requested ID ends up cached.
 */
using System.Collections.Generic;
using UnityEngine;
namespace BusSimulator.Core
{
    [System.Serializable]
    public class BusPreference
    {
        public List<BusPreferenceModel> busPrefList = new List<BusPreferenceModel>();
        /// <summary>
        /// Filled lazily by Get, so records loaded into the list are found by the linear scan on
        /// first request and come from here after.
        /// </summary>
        private Dictionary<string, BusPreferenceModel> _busPrefMemo = new Dictionary<string, BusPreferenceModel>();
        public BusPreference()
        {

        }

        public BusPreferenceModel Get(string busId)
        {
            if (_busPrefMemo.TryGetValue(busId, out BusPreferenceModel outModel))
            {
                return outModel;
            }

            for (int i = 0; i < busPrefList.Count; i++)
            {
                BusPreferenceModel pref = busPrefList[i];

                if (pref.id == busId)
                {
                    _busPrefMemo.Add(busId, pref);
                    return pref;
                }
            }

            // No match, so a new record with a zero driver offset is added to the list and saved
            // along with the rest.
            outModel = new BusPreferenceModel(busId);
            busPrefList.Add(outModel);

            _busPrefMemo.Add(busId, outModel);

            return outModel;
        }
    }

    [System.Serializable]
    public class BusPreferenceModel
    {
        public string id;
        public float driverHPosAdj;

        public BusPreferenceModel(string busId)
        {
            id = busId;
            driverHPosAdj = 0;
        }
    }
}
