/*
 * Reports an AccountError to the UI log and, for one PlayFab error code, replaces the normal error
 * flow with a blocking popup. ProcessError logs either the PlayFab error fields or a code and
 * message parsed from a separator-joined string. ProcessErrorCode then picks the branch, and for
 * every code other than 1002 it just runs the caller's continuation.
 */
using PlayFab;
using BusSimulator.BackendController;
using BusSimulator.Core;
using System;

namespace BusSimulator.BackendController
{
    public class ErrorCode
    {
        /// <summary>
        /// Adapter for callers that want the PlayFabError: it forwards to the Action overload. When
        /// playfabError is null and the string path runs the continuation, errorAction receives
        /// null.
        /// </summary>
        public static void ProcessError(AccountError accountError, Action<PlayFabError> errorAction)
        {
            ProcessError(accountError, () =>
            {
                errorAction(accountError.playfabError);
            });
        }

        public static void ProcessError(AccountError accountError, Action errorAction = null)
        {
            if (accountError.playfabError != null)
            {
                EventManager.TriggerEvent<UIEvent.LogText>(new UIEvent.LogText("HttpCode:"+ accountError.playfabError.HttpCode + " error code : " + (int)accountError.playfabError.Error + " , " + accountError.playfabError.ErrorMessage));
                ProcessErrorCode(accountError, errorAction);
            }
            else
            {
                // Strings containing the separator are read as code, separator, message, the
                // format built by LoadTitleDataWithoutCheckOffline. The first part must parse as
                // an integer or int.Parse throws. The parsed code is only logged, because
                // ProcessErrorCode sees no playfabError and simply continues.
                if (accountError.errorString.Contains("œ"))
                {
                    string[] process = accountError.errorString.Split('œ');
                    int errorCode = int.Parse(process[0]);
                    string errorMessage = process[1];

                    UnityEngine.Debug.Log("error code : " + errorCode + " , " + errorMessage);
                    EventManager.TriggerEvent<UIEvent.LogText>(new UIEvent.LogText("error code : " + errorCode + " , " + errorMessage));
                    ProcessErrorCode(accountError, errorAction);
                }
                else
                {
                    UnityEngine.Debug.Log("error code : " + accountError.errorString);
                    EventManager.TriggerEvent<UIEvent.LogText>(new UIEvent.LogText("error code : " + accountError.errorString));
                    if (errorAction != null)
                        errorAction();
                }
            }
        }

        static void ProcessErrorCode(AccountError accountError, Action continueAction = null)
        {
            if (accountError.playfabError != null)
            {
                switch ((int)accountError.playfabError.Error)
                {
                    // Code 1002 shows an error popup built from the banned title and message
                    // language keys, with the device id appended. It does not run continueAction,
                    // and the popup's only action quits the application.
                    case 1002:
                        PopupParam p = new PopupParam();

                        string deviceId = DeviceInfo.GetDeviceId();
                        // Falls back to AccountController's CustomDeviceID when DeviceInfo returns
                        // a null or empty device id.
                        if (deviceId == null || deviceId == string.Empty)
                            deviceId = AccountController.Instance.CustomDeviceID;

                        p.mode = PopupMode.Error;
                        p.translateLanguage = false;
                        p.title = GameController.Instance.GetLanguage("popuptitle_banned");
                        p.message = GameController.Instance.GetLanguage("popupcontent_banned") + "\ndevice id:" + deviceId;
                        p.actions = new System.Collections.Generic.List<PopupAction> {
                            new PopupAction("popup_exit", () =>
                            {
                                UnityEngine.Application.Quit();
                            },false,false,null,null,true) };

                        EventManager.TriggerEvent<UIEvent.ShowPopup>(new UIEvent.ShowPopup(p));
                        break;
                    default:
                        if (continueAction != null)
                            continueAction();
                        break;
                }
            }
            else
            {
                if (continueAction != null)
                    continueAction();
            }
        }
    }
}
