// Stand-in for the Facebook Unity SDK's FB: initialises, nobody is signed in; a login ends cancelled unless a test has a player accept it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE,
    }

    /// <summary>Replies come on the next frame, as from the SDK.</summary>
    public static class FB
    {
        class User
        {
            public string id;
            public Dictionary<string, object> profile;
        }

        static User acceptingUser;
        static User signedIn;

        static FB()
        {
            StandIn.OnReset += () =>
            {
                IsInitialized = false;
                acceptingUser = null;
                signedIn = null;
                AccessToken.CurrentAccessToken = null;
            };
        }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return signedIn != null; } }

        /// <summary>
        /// Stand-in only: the player on this device accepts the next login prompts as this Facebook user; profile is
        /// what the Graph API answers about them ("name", "email", "picture" …), and also carries "id".
        /// </summary>
        public static void StandInAcceptLogin(string userId, Dictionary<string, object> profile)
        {
            var p = new Dictionary<string, object>(profile ?? new Dictionary<string, object>());
            p["id"] = userId;
            acceptingUser = new User { id = userId, profile = p };
        }

        public static void Init(InitDelegate onInitComplete)
        {
            StandIn.Post(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null) onInitComplete();
            });
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            User user = acceptingUser;
            StandIn.Post(() =>
            {
                var result = new FBLoginResult();
                if (user == null)
                {
                    result.Cancelled = true;
                }
                else
                {
                    signedIn = user;
                    // The token string is the user's id, as the PlayFab stand-in reads Facebook tokens.
                    AccessToken.CurrentAccessToken = new AccessToken(user.id, user.id);
                    result.AccessToken = AccessToken.CurrentAccessToken;
                }
                if (callback != null) callback(result);
            });
        }

        public static void LogOut()
        {
            signedIn = null;
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>Answers about the signed-in user with their profile; without one, with an error.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            User user = signedIn;
            StandIn.Post(() =>
            {
                var result = new FBGraphResult();
                if (user == null)
                {
                    result.Error = "An active access token must be used to query information about the current user.";
                    result.ResultDictionary = new Dictionary<string, object> { { "error", result.Error } };
                }
                else result.ResultDictionary = new Dictionary<string, object>(user.profile);
                if (callback != null) callback(result);
            });
        }
    }
}
