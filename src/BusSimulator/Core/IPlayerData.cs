using System.Collections.Generic;
using PlayFab.ClientModels;

namespace BusSimulator.Core
{
    /// <summary>
    /// Player data kept as user data records on the backend. DataOperation creates an instance
    /// with Activator.CreateInstance, so implementers need a public parameterless constructor.
    /// </summary>
    public interface IPlayerData<T>
    {
        /// <summary>
        /// The record keys, in the order GetDictionary and ConvertFromDictionary use them.
        /// </summary>
        List<string> GetKeys();

        Dictionary<string, string> GetDictionary();

        /// <summary>
        /// Builds a new T from the records; implementers may give null when records are missing.
        /// </summary>
        T ConvertFromDictionary(Dictionary<string, UserDataRecord> data);
    }
}
