/*
 * Client-side wrapper around PlayFab's ExecuteCloudScript. Each public method names one server
 * function, may send a parameter, and turns the raw result into a typed callback, usually with a
 * fallback value when the script returns nothing. Every request goes through one of two private
 * senders that share one flow: an offline check, a request aimed at the live revision, logging of
 * the server's log lines, then ReportScriptError before the success callback runs. The two senders
 * differ only in how the parameter is packed, and the class keeps no state between calls.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using BusSimulator.BackendController;
using BusSimulator.Core;

namespace BusSimulator.Backend.Server
{
    public class CloudScript
    {
        /// <summary>
        /// The offset is sent wrapped as {data: offset}. The explicit null check matters because
        /// Convert.ToInt32(null) would give 0, while this method reports a missing result as -1. A
        /// fractional result is rounded to the nearest even integer, so 2.5 becomes 2.
        /// </summary>
        public void CheckAvailabeSideJobs(int TimeZoneOffset, Action<int> successCallback, Action<PlayFabError> errorCallback = null)
        {
            ExecuteScript("ProcessAvailableSideJobs", TimeZoneOffset, (result) =>
            {
                if (result != null)
                    successCallback(Convert.ToInt32(result));
                else
                    successCallback(-1);
            }, errorCallback, true);
        }

        /// <summary>
        /// Unlike most methods here this one has no null branch, so the script must return a value
        /// for result.ToString() to succeed. The text is parsed into PlayCareerReturnData with
        /// JsonWrapper.
        /// </summary>
        public void PlayCareer(Action<JsonDatabase.PlayCareerReturnData> successCallback, Action<PlayFabError> errorCallback = null)
        {
            ExecuteScript("PlayCareer", null, (result) =>
            {
                var data = JsonWrapper.DeserializeObject<JsonDatabase.PlayCareerReturnData>(result.ToString());
                successCallback(data);
            }, errorCallback, true);
        }

        /// <summary>
        /// The token is the string form of whatever the script returns. As in PlayCareer, a script
        /// that returns nothing leaves result null.
        /// </summary>
        public void GetCareerToken(Action<string> successCallback, Action<PlayFabError> errorCallback = null)
        {
            ExecuteScript("GetCareerToken", null, (result) =>
            {
                var data = result.ToString();
                successCallback(data);
            }, errorCallback, true);
        }

        public void StaminaExchangeToFuel(Action<bool> successCallback, Action<PlayFabError> errorCalback = null)
        {
            ExecuteScript("StaminaExchangeToFuel", null, (result) =>
            {
                // (bool) is an unboxing cast, so the script must return a JSON true or false,
                // because a number or string would throw here. A missing result maps to false.
                if (result != null)
                    successCallback((bool)result);
                else
                    successCallback(false);
            }, errorCalback, true);
        }

        /// <summary>
        /// errorCallback has no default here, but a null value is still accepted, because the
        /// private senders check it before calling.
        /// </summary>
        public void MoneyExchangeEmptyFuel(Action<bool> successCallback, Action<PlayFabError> errorCallback)
        {
            ExecuteScript("MoneyExchangeEmptyFuel", null, (result) =>
            {
                if (result != null)
                    successCallback((bool)result);
                else
                    successCallback(false);
            }, errorCallback, true);
        }

        /// <summary>
        /// This uses ExecuteScriptWithObjParam, so the four fields reach the server at the top
        /// level of the parameter object rather than under a data key. When no result comes back,
        /// the caller gets success false with zero fuel and money.
        /// </summary>
        public void BuyFuel(string fuelId, float currentAmount, float fuelAmount, bool useMoney, Action<JsonDatabase.BuyFuelReturnData> sucessCallback, Action<PlayFabError> errorCallback = null)
        {
            ExecuteScriptWithObjParam("BuyFuel", new { fuelId = fuelId, currentAmount = currentAmount, fuelAmount = fuelAmount, useMoney = useMoney }, (result) =>
            {
                if (result != null)
                {
                    var data = JsonWrapper.DeserializeObject<JsonDatabase.BuyFuelReturnData>(result.ToString());
                    sucessCallback(data);
                }
                else
                {
                    sucessCallback(new JsonDatabase.BuyFuelReturnData()
                    {
                        success = false,
                        currentFuel = 0,
                        currentMoney = 0
                    });
                }
            }, errorCallback, true);
        }

        public void RemoveDuplicateBus(Action successCallback, Action<PlayFabError> errorCallback = null)
        {
            // This resolves to the parameterless-callback overload, so anything the script returns
            // is discarded.
            ExecuteScript("RemoveDuplicateBus", null, successCallback, errorCallback);
        }

        public void GiftForNewUser(Action successCallback, Action<PlayFabError> errorCallback = null)
        {
            ExecuteScript("GiftForNewUser", null, successCallback, errorCallback);
        }

        public void LoginFailsafe(Action successCallback, Action<PlayFabError> errorCallback = null)
        {
            ExecuteScript("LoginFailsafe", null, successCallback, errorCallback);
        }

        /// <summary>
        /// Convert.ToSingle(null) returns 0, so a script that returns nothing yields 0 here, the
        /// same value GetUserFuel gives through its explicit branch.
        /// </summary>
        public void ResetUserFuel(Action<float> successCallback, Action<PlayFabError> errorCallback)
        {
            ExecuteScript("ResetUserFuel", null, (result) =>
            {
                successCallback(Convert.ToSingle(result));
            }, errorCallback, true);
        }

        public void GetUserFuel(Action<float> successCallback, Action<PlayFabError> errorCallback)
        {
            ExecuteScript("GetUserFuel", null, (result) =>
            {
                if (result != null)
                    successCallback(Convert.ToSingle(result));
                else
                    successCallback(0);
            }, errorCallback, true);
        }

        /// <summary>
        /// A missing result yields a default-constructed Reward rather than null, so the callback
        /// never receives null.
        /// </summary>
        public void RewardProcess(Action<BusSimulator.Core.Reward> successCallback, Action<PlayFabError> errorCallback)
        {
            ExecuteScript("RewardProcess", null, (result) =>
            {
                if (result != null)
                    successCallback(JsonWrapper.DeserializeObject<BusSimulator.Core.Reward>(result.ToString()));
                else
                    successCallback(new BusSimulator.Core.Reward());
            }, errorCallback, true);
        }

        /// <summary>
        /// As with RewardProcess, an empty ReturnData stands in for a missing result.
        /// </summary>
        public void StaminaBonusReward(Action<TimeTokenBackend.ReturnData> successcallback, Action<PlayFabError> errorCallback)
        {
            ExecuteScript("StaminaBonusReward", null, (result) =>
            {
                if (result != null)
                    successcallback(JsonWrapper.DeserializeObject<TimeTokenBackend.ReturnData>(result.ToString()));
                else
                    successcallback(new TimeTokenBackend.ReturnData());
            }, errorCallback, true);
        }

        public void CreateCharacter(string characterName, Action successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            // The name is sent wrapped as {data: characterName}.
            ExecuteScript("CreateCharacter", characterName, successCallback, errorCallback);
        }

        /// <summary>
        /// The dictionary is sent as {data: {key: value, ...}} to the server function
        /// UpdatePlayerData. The server function's name differs from this method's name.
        /// </summary>
        public void SetData(Dictionary<string, string> data, Action successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            ExecuteScript("UpdatePlayerData", data, successCallback, errorCallback);
        }

        /// <summary>
        /// The trip records, bonus flag and career token go as top-level fields. The earned amount
        /// is converted with Convert.ToInt32, and 0 stands in for a missing result.
        /// </summary>
        public void FarePayment(Dictionary<TripDetail, int> tripRecords, bool bonusTaken, string careerToken, Action<int> successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            ExecuteScriptWithObjParam("FarePayment", new { tripRecords = tripRecords, bonusTaken = bonusTaken, careerToken = careerToken }, (earn) =>
            {
                if (earn != null)
                    successCallback(Convert.ToInt32(earn));
                else
                    successCallback(0);
            }, errorCallback, true);
        }

        /// <summary>
        /// There is no null branch, and the result is parsed with Unity's JsonUtility rather than
        /// JsonWrapper, which the other typed methods use.
        /// </summary>
        public void TollPayment(string paymentId, int paymentMultiplier, Action<TollPaymentResult> successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            Debug.Log("toll payment");

            ExecuteScriptWithObjParam("TollPayment", new { paymentId = paymentId, paymentMultiplier = paymentMultiplier }, (result) =>
            {
                Debug.Log(result.ToString());
                successCallback(UnityEngine.JsonUtility.FromJson<TollPaymentResult>(result.ToString()));
            }, errorCallback, true);
        }

        /// <summary>
        /// All five values are sent as top-level fields. When the script returns nothing, the
        /// caller receives success false with currentMoney -1 as the fallback.
        /// </summary>
        public void PurchaseAccessories(string busID, List<string> accessoriesToPurchase, List<string> purchasePriceIDs, List<string> accessoriesToRemove, List<string> refundPriceIDs, Action<JsonDatabase.BuyAccessoriesReturnData> successCallback, Action<PlayFabError> errorCallback)
        {
            ExecuteScriptWithObjParam("PurchaseAccessories", new { busID = busID, accessoriesToPurchase = accessoriesToPurchase, purchasePriceIDs = purchasePriceIDs, accessoriesToRemove = accessoriesToRemove, refundPriceIDs = refundPriceIDs }, (result) =>
            {
                if (result != null)
                {
                    var data = JsonWrapper.DeserializeObject<JsonDatabase.BuyAccessoriesReturnData>(result.ToString());
                    successCallback(data);
                }
                else
                {
                    successCallback(new JsonDatabase.BuyAccessoriesReturnData()
                    {
                        success = false,
                        currentMoney = -1
                    });
                }
            }, errorCallback, true);
        }

        public void DeleteData(List<string> keys, Action successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            // The keys list is wrapped as {data: [...]} and sent to the server function
            // DeletePlayerData.
            ExecuteScript("DeletePlayerData", keys, successCallback, errorCallback);
        }

        public void RemoveJoinHistory(Action successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            ExecuteScript("RemoveJoinHistory", null, successCallback, errorCallback);
        }

        public void ResetAccount(Action successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            ExecuteScript("ResetAccount", null, successCallback, errorCallback);
        }

        public void DeleteUsers(Action successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            ExecuteScript("DeleteUsers", null, successCallback, errorCallback);
        }

        public void CheckCurrentPlayerNoFBThenDelete(Action<bool> successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            ExecuteScript("CheckCurrentPlayerNoFBThenDelete", null, (result) =>
            {
                // The result must be a boxed bool for the cast to succeed, and false stands in for
                // no result.
                if (result != null)
                    successCallback((bool)result);
                else
                    successCallback(false);
            }, errorCallback, true);
        }

        public void GetCash(Action<object> successCallback, Action<PlayFabError> errorCallback = null)
        {
            // The raw FunctionResult is passed through untyped, and it is null when the script
            // returns nothing.
            ExecuteScript("GetCash", null, successCallback, errorCallback, true);
        }

        public void GetGold(Action<object> successCallback, Action<PlayFabError> errorCallback = null)
        {
            ExecuteScript("GetGold", null, successCallback, errorCallback, true);
        }

        public void ResetCurrency(Action successCallback, Action<PlayFabError> errorCallback = null)
        {
            ExecuteScript("ResetCurrency", null, successCallback, errorCallback);
        }

        /// <summary>
        /// CustomLivery and the bool methods after it all follow one pattern: no parameter, a bool
        /// unboxed from the result, and false when the script returns nothing.
        /// </summary>
        public void CustomLivery(Action<bool> successCallback, Action<PlayFabError> errorCallback)
        {
            ExecuteScript("CustomLivery", null, (result) =>
            {
                if (result != null)
                    successCallback((bool)result);
                else
                    successCallback(false);
            }, errorCallback, true);
        }

        public void CustomHorn(Action<bool> successCallback, Action<PlayFabError> errorCallback)
        {
            ExecuteScript("CustomHorn", null, (result) =>
            {
                if (result != null)
                    successCallback((bool)result);
                else
                    successCallback(false);
            }, errorCallback, true);
        }

        public void CraneService(Action<bool> successCallback, Action<PlayFabError> errorCallback)
        {
            ExecuteScript("CraneService", null, (result) =>
            {
                if (result != null)
                    successCallback((bool)result);
                else
                    successCallback(false);
            }, errorCallback, true);
        }

        public void PlayMultiplayerConvoy(Action<bool> successCallback, Action<PlayFabError> errorCallback)
        {
            ExecuteScript("PlayMultiplayerConvoy", null, (result) =>
            {
                if (result != null)
                    successCallback((bool)result);
                else
                    successCallback(false);
            }, errorCallback, true);
        }

        public void PlayMultiplayerLodger(Action<bool> successCallback, Action<PlayFabError> errorCallback)
        {
            ExecuteScript("PlayMultiplayerLodger", null, (result) =>
            {
                if (result != null)
                    successCallback((bool)result);
                else
                    successCallback(false);
            }, errorCallback, true);
        }

        public void RepairBus(Action<bool> successCallback, Action<PlayFabError> errorCallback)
        {
            ExecuteScript("RepairBus", null, (result) =>
            {
                if (result != null)
                    successCallback((bool)result);
                else
                    successCallback(false);
            }, errorCallback, true);
        }

        public void ConvertJoinedOperatorToBus(Action<bool> successCallback, Action<PlayFabError> errorCallback)
        {
            ExecuteScript("ConvertJoinedOperatorToBus", null, (result) =>
            {
                if (result != null)
                    successCallback((bool)result);
                else
                    successCallback(false);
            }, errorCallback, true);
        }

        /// <summary>
        /// Adapts a parameterless success callback to the main sender. Because returnValue keeps
        /// its default of false, the script's result is always dropped. Null callbacks are wrapped
        /// in lambdas that check for null before calling.
        /// </summary>
        private void ExecuteScript(string functionName, object parameter, Action successCallback, Action<PlayFabError> errorCallback)
        {
            ExecuteScript(functionName, parameter, (result) =>
            {
                if (successCallback != null)
                    successCallback();
            }, (error) =>
            {
                if (errorCallback != null)
                    errorCallback(error);
            });
        }

        /// <summary>
        /// Main sender. The parameter, when present, is wrapped as {data: parameter}, and the
        /// callbacks run later, when PlayFab answers the asynchronous request.
        /// </summary>
        private void ExecuteScript(string functionName, object parameter, Action<object> successCallback, Action<PlayFabError> errorCallback, bool returnValue = false)
        {
            // When the offline check reports true, no request is sent and this method invokes
            // neither callback itself.
            if (AccountController.isOfflineError(errorCallback, true))
            {
                return;
            }

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
            request.FunctionName = functionName;
            // Wrapping means the server function reads its input from a data field. For example,
            // CreateCharacter("Driver1") arrives as {data: "Driver1"}.
            if (parameter != null)
                request.FunctionParameter = new { data = parameter };
            request.GeneratePlayStreamEvent = false;
            // The request always targets the live script revision and asks for no PlayStream
            // event.
            request.RevisionSelection = CloudScriptRevisionOption.Live;

            PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
            {
                Debug.Log("Execute cloud script : " + functionName + " success");
                // One line is logged per server log entry, and null parts are skipped. An entry
                // with Level null and Message "m" logs ", Message : m", because the text starts
                // out empty.
                for (int i = 0; i < result.Logs.Count; i++)
                {
                    string log = string.Empty;
                    if (result.Logs[i].Level != null) log = "log index " + i + " Level : " + result.Logs[i].Level;
                    if (result.Logs[i].Message != null) log = log + ", Message : " + result.Logs[i].Message;
                    if (result.Logs[i].Data != null) log = log + ", Data : " + result.Logs[i].Data.ToString();
                    Debug.Log(log);
                }
                // This check comes first, so a script that threw never reaches the success
                // callback, even though PlayFab delivered the response on its success path.
                if (ReportScriptError(result, functionName, errorCallback))
                    return;
                if (successCallback != null)
                {
                    // Without returnValue the success callback gets null even when the script did
                    // return something.
                    if (returnValue && result.FunctionResult != null)
                        successCallback(result.FunctionResult);
                    else
                        successCallback(null);
                }
            }, (error) =>
            {
                Debug.Log("Execute cloud script : " + functionName + " fail : " + error.ErrorMessage);
                if (errorCallback != null)
                    errorCallback(error);
            });
        }

        /// <summary>
        /// Same flow as the main sender, except that the parameter object is sent as is. BuyFuel's
        /// anonymous object therefore arrives as {fuelId, currentAmount, ...} instead of {data:
        /// {...}}.
        /// </summary>
        private void ExecuteScriptWithObjParam(string functionName, object parameter, Action<object> successCallback, Action<PlayFabError> errorCallback, bool returnValue = false)
        {
            if (AccountController.isOfflineError(errorCallback, true))
            {
                return;
            }

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
            request.FunctionName = functionName;
            if (parameter != null)
                request.FunctionParameter = parameter;
            request.GeneratePlayStreamEvent = false;
            request.RevisionSelection = CloudScriptRevisionOption.Live;

            PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
            {
                Debug.Log("Execute cloud script : " + functionName + " success");
                for (int i = 0; i < result.Logs.Count; i++)
                {
                    string log = string.Empty;
                    if (result.Logs[i].Level != null) log = "log index " + i + " Level : " + result.Logs[i].Level;
                    if (result.Logs[i].Message != null) log = log + ", Message : " + result.Logs[i].Message;
                    if (result.Logs[i].Data != null) log = log + ", Data : " + result.Logs[i].Data.ToString();
                    Debug.Log(log);
                }
                if (ReportScriptError(result, functionName, errorCallback))
                    return;
                if (successCallback != null)
                {
                    if (returnValue && result.FunctionResult != null)
                        successCallback(result.FunctionResult);
                    else
                        successCallback(null);
                }
            }, (error) =>
            {
                Debug.Log("Execute cloud script : " + functionName + " fail : " + error.ErrorMessage);
                if (errorCallback != null)
                    errorCallback(error);
            });
        }

        /// <summary>
        /// A script that throws still answers through the success path, with its error set; that
        /// error goes to the error callback. True when there was one.
        /// </summary>
        public static bool ReportScriptError(ExecuteCloudScriptResult result, string functionName, Action<PlayFabError> errorCallback)
        {
            if (result.Error == null)
                return false;
            Debug.Log("Execute cloud script : " + functionName + " fail : " + result.Error.Message);
            if (errorCallback != null)
                errorCallback(new PlayFabError { Error = PlayFabErrorCode.Unknown, ErrorMessage = result.Error.Error + " : " + result.Error.Message });
            return true;
        }
    }
}
