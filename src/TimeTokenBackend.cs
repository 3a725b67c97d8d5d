/*
 * Fetches the state of a time token by running a server-side CloudScript function through the
 * PlayFab client API. GetTimeTokenInfo wraps the token id in an anonymous object, hands it to the
 * private executor and turns the returned function result into a ReturnData. The executor stops
 * early when offline, prints the script's log entries, and sends script errors or request failures
 * to the error callback.
 */
using BusSimulator.BackendController;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using System;
using UnityEngine;
using BusSimulator;

public class TimeTokenBackend
{
    /// <summary>
    /// Filled by JSON deserialization, so a field the script leaves out keeps its default of 0 or
    /// null.
    /// </summary>
    public class ReturnData
    {
        public int CurrentValue;
        public int RechargeTime;
        public int RechargeMax;
        public int SecondsToRecharge;
        public string Error;
    }

    public static void GetTimeTokenInfo(string tokenId, Action<ReturnData> onComplete, Action<PlayFabError> onError)
    {
        var parameter = new
        {
            tokenId = tokenId
        };

        // Passing true for returnValue makes the executor forward FunctionResult; with false the
        // callback would always get null.
        ExecuteScriptWithObjParam("GetTimeTokenInfo", parameter,
            (result) =>
            {
                // A null result still completes, with an all-default ReturnData, so callers must
                // not read an empty Error as proof of data.
                if (result != null)
                    onComplete(JsonWrapper.DeserializeObject<ReturnData>(result.ToString()));
                else
                    onComplete(new ReturnData());
            },
            onError, true);
    }

    #region Private
    private static void ExecuteScriptWithObjParam(string functionName, object parameter, Action<object> successCallback, Action<PlayFabError> errorCallback, bool returnValue = false)
    {
        // When the offline check reports true, nothing is sent and neither callback is invoked
        // from here.
        if (AccountController.isOfflineError(errorCallback))
            return;

        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
        request.FunctionName = functionName;
        if (parameter != null)
        {
            request.FunctionParameter = parameter;
        }
        request.GeneratePlayStreamEvent = false;
        // Runs the live revision of the script and raises no PlayStream event.
        request.RevisionSelection = CloudScriptRevisionOption.Live;
        PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
        {
            Debug.Log("Execute cloud script : " + functionName + " success");
            for (int i = 0; i < result.Logs.Count; i++)
            {
                // If Level is null the entry starts empty, so a message-only entry prints as ",
                // Message : text".
                var log = string.Empty;
                if (result.Logs[i].Level != null)
                    log = "log index " + i + " Level : " + result.Logs[i].Level;
                if (result.Logs[i].Message != null)
                    log += ", Message : " + result.Logs[i].Message;
                if (result.Logs[i].Data != null)
                    log += ", Data : " + result.Logs[i].Data;
                Debug.Log(log);
            }
            // Checked after the logs are printed, so script logs appear even when the script
            // failed; a true result skips the success callback.
            if (BusSimulator.Backend.Server.CloudScript.ReportScriptError(result, functionName, errorCallback))
                return;
            if (successCallback != null)
            {
                // Without returnValue, or with no FunctionResult, the callback receives null.
                if (returnValue)
                {
                    if (result.FunctionResult != null)
                        successCallback(result.FunctionResult);
                    else
                        successCallback(null);
                }
                else
                    successCallback(null);
            }
        }, (error) =>
        {
            Debug.Log("Execute cloud script : " + functionName + " fail : " + error.ErrorMessage);
            // The error callback is optional; a failure without one is only logged.
            if (errorCallback != null)
            {
                errorCallback(error);
            }
        });
    }

    #endregion
}
