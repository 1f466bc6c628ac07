/*
 * Reads the device manufacturer and model once, in a static constructor, from Android's
 * android.os.Build static fields; on any other platform both properties stay null.
 */
using UnityEngine;

public class BuildAndroid
{
    static public string MODEL { get; set; }

    static public string MANUFACTURER { get; set; }

    static BuildAndroid()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass clsBuild = new AndroidJavaClass("android.os.Build");
            MANUFACTURER = clsBuild.GetStatic<string>("MANUFACTURER");
            MODEL = clsBuild.GetStatic<string>("MODEL");
        }
    }

}
