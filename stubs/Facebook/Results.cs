// Stand-in for the Facebook Unity SDK's results and access token (IResult, ILoginResult, IGraphResult, AccessToken).
using System.Collections.Generic;

namespace Facebook.Unity
{
    /// <summary>
    /// Unlike the SDK's IResult, which also exposes Error, Cancelled and RawResult, this interface
    /// gives callers only ResultDictionary.
    /// </summary>
    public interface IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    class FBLoginResult : ILoginResult
    {
        public bool Cancelled { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    class FBGraphResult : IGraphResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
    }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
    }
}
