// Stand-in for the PlayFab SDK's PlayFabError and PlayFabErrorCode: the error a request's callback receives.
using System.Collections.Generic;

namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        Unknown = 1,
        InvalidParams = 1000,
        AccountNotFound = 1001,
        AccountBanned = 1002,
        AccountAlreadyLinked = 1011,
        LinkedAccountAlreadyClaimed = 1012,
        InvalidFacebookToken = 1013,
        AccountNotLinked = 1014,
        ItemNotFound = 1047,
        NameNotAvailable = 1058,
        InsufficientFunds = 1059,
        WrongVirtualCurrency = 1061,
        WrongPrice = 1062,
        NotAuthenticated = 1074,
        StoreNotFound = 1126,
        CatalogNotFound = 1131,
        CloudScriptNotFound = 1133,
        MaxActionExecutionTimeExceeded = 1224,
    }

    /// <summary>
    /// The SDK's PlayFabError also has HttpStatus and ErrorDetails, which this stub lacks.
    /// </summary>
    public class PlayFabError
    {
        public int HttpCode;
        public PlayFabErrorCode Error;
        public string ErrorMessage;

        public string GenerateErrorReport()
        {
            return "/" + Error + " (" + (int)Error + "): " + ErrorMessage;
        }
    }
}
