/*
 * Base Unity component for the backend client. It holds the PlayFab login result and the
 * CloudScript wrapper that subclasses such as DataOperation use for their requests, so Init must
 * run before any of those request methods.
 */
using PlayFab.ClientModels;
using System.Reflection;
using BusSimulator.Backend.Server;

namespace BusSimulator.Backend.Client
{
    public class DataField : UnityEngine.MonoBehaviour
    {
        public enum DataOperationStatusCode : int
        {
            GetPlayerDataSuccess,
            GetPlayerDataError,
            GetAccountInfoSuccess,
            GetAccountInfoError,
            SetPlayerDataSuccess,
            SetPlayerDataError,
            SetDisplayNameSuccess,
            SetDisplayNameError,
            UpdateCashError,
            UpdateGoldError,
            UpdateCurrencyError,
            GetCashError,
            GetGoldError,
            GetCurrencyError,
            ResetCurrencyError,
            LoadJoinHistoryError,
            GetAvailableSideJobsError,
        }

        protected LoginResult LoginResult;
        protected CloudScript CloudScript;
        protected BindingFlags BindingFlags = BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// Stores both references for later requests, and calling it again replaces them. If either
        /// is null, later calls that read PlayFabId or use CloudScript throw
        /// NullReferenceException.
        /// </summary>
        public void Init(LoginResult loginResult, CloudScript cloudScript)
        {
            LoginResult = loginResult;
            CloudScript = cloudScript;
        }
    }
}
