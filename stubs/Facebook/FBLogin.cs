// Stand-in for the Facebook sample's FBLogin helper: asks for a login with read permissions, then runs the action whatever the outcome.
using System;
using System.Collections.Generic;
using Facebook.Unity;

public static class FBLogin
{
    public static void PromptForLogin(Action onComplete)
    {
        FB.LogInWithReadPermissions(new List<string> { "public_profile", "email" }, result =>
        {
            if (onComplete != null) onComplete();
        });
    }
}
