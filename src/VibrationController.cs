using UnityEngine;

/// <summary>
/// Calls the Android vibrator service directly to get vibrations of a set length.
/// </summary>
public class VibrationController
{
    /// <summary>
    /// Resolved once when the type is first used; this needs an Android Java runtime, so on any
    /// other platform there is no vibrator and vibrations do nothing.
    /// </summary>
    private static readonly AndroidJavaObject vibrator = Application.platform == RuntimePlatform.Android ? new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call<AndroidJavaObject>("getSystemService", "vibrator") : null;

    static VibrationController()
    {
        //gotta trigger the handheld vibration once, otherwise
        //custom vibration patterns won't work
        if (!Application.isEditor)
        {
            Handheld.Vibrate();
        }
    }
    public VibrationController()
    {

    }

    public void TriggerVibration(long duration)
    {
        // Vibrates for duration milliseconds.
        vibrator?.Call("vibrate", duration);
    }
}
