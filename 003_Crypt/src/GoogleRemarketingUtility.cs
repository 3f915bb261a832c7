/*
 * Fetches the current activity from UnityPlayer through Android Java interop and passes it to the
 * RemarketingPing method of a Java plugin class.
 */
using UnityEngine;

public class GoogleRemarketingUtility
{
    public static void ExecRemarketingPing() {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaObject grPing = new AndroidJavaObject("com.valdera.unity.google.GoogleRemarketingPing");
        grPing.Call("RemarketingPing",unityActivity);
    }
}
