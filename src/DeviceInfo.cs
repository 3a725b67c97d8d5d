/*
 * Reads Android's secure "android_id" setting through Unity's Java bridge. The current activity
 * supplies a content resolver, which Settings.Secure.getString queries.
 */
using UnityEngine;

public class DeviceInfo {
    public static string GetDeviceId () {
        AndroidJavaClass actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = actClass.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject cr = activity.Call<AndroidJavaObject>("getContentResolver");
        AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
        string android_id = secure.CallStatic<string>("getString", cr, "android_id");
        return android_id;
    }
}
