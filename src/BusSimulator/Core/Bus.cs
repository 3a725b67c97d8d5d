/*
 * Bus value type that identifies a bus by id, model and default livery and answers accessory
 * queries from two JSON string arrays. IsDefault, IsCompatible and GetPurchaseID parse their array
 * on first use and cache it in a private field.
 */
using System;
using System.Linq;
using UnityEngine;
using PlayFab.Json;

namespace BusSimulator.Core
{
    [System.Serializable]
    public struct Bus : System.IEquatable<Bus>
    {
        public string id;
        public string model;
        public string defaultLivery;

        public string defaultPurchaseIDJSON;
        public string compatibleAccessoryJSON;

        /// <summary>
        /// Parse caches. Because Bus is a struct, a cache is stored only in the copy the method was
        /// called on, so a call made on a temporary copy parses the JSON again next time.
        /// </summary>
        private string[] defaultPurchaseID;
        private string[] compatibleAccessoryID;

        public bool IsDefault(string purchaseID)
        {
            if (string.IsNullOrEmpty(defaultPurchaseIDJSON) == false)
            {
                // A cached array that is empty is parsed again on every call, so a JSON of "[]" is
                // re-read each time.
                if ((defaultPurchaseID == null) || (defaultPurchaseID.Length == 0))
                {
                    defaultPurchaseID = JsonWrapper.DeserializeObject<string[]>(defaultPurchaseIDJSON);
                }
            }

            if (defaultPurchaseID != null)
            {
                if (defaultPurchaseID.Contains(purchaseID))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsCompatible(string accessoryID)
        {
            if (string.IsNullOrEmpty(compatibleAccessoryJSON) == false)
            {
                if ((compatibleAccessoryID == null) || (compatibleAccessoryID.Length == 0))
                {
                    compatibleAccessoryID = JsonWrapper.DeserializeObject<string[]>(compatibleAccessoryJSON);
                }
            }

            if (compatibleAccessoryID != null)
            {
                if (compatibleAccessoryID.Contains(accessoryID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first default purchase id whose last dash-separated segment equals
        /// containerID. For example, with entries ["p-7-A", "q-B"] and containerID "B", the result
        /// is "q-B". When nothing matches, the result is an empty string.
        /// </summary>
        public string GetPurchaseID(string containerID)
        {
            if (string.IsNullOrEmpty(defaultPurchaseIDJSON) == false)
            {
                if ((defaultPurchaseID == null) || (defaultPurchaseID.Length == 0))
                {
                    defaultPurchaseID = JsonWrapper.DeserializeObject<string[]>(defaultPurchaseIDJSON);
                }
            }

            if (defaultPurchaseID != null)
            {
                for (int i = 0; i < defaultPurchaseID.Length; i++)
                {
                    // An entry without a dash splits into itself, so it must equal containerID as
                    // a whole.
                    string[] split = defaultPurchaseID[i].Split('-');
                    if (split[split.Length - 1] == containerID)
                    {
                        return defaultPurchaseID[i];
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Equality ignores both JSON strings and their caches, so two buses with the same id,
        /// model and livery compare equal even when their accessory lists differ.
        /// </summary>
        public bool Equals(Bus other)
        {
            // Check Bus ID, model and livery
            return (this.id == other.id) && (this.model == other.model) && (this.defaultLivery == other.defaultLivery);
        }

        public static bool operator ==(Bus bus1, Bus bus2)
        {
            return bus1.Equals(bus2);
        }

        public static bool operator !=(Bus bus1, Bus bus2)
        {
            return !bus1.Equals(bus2);
        }
    }
}
