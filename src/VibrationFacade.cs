/*
 * Keeps the vibration switch in PlayerPrefs as 1 or 0, and reads any positive value, or no value,
 * as on; VibrateLand vibrates only while it is on.
 */
using UnityEngine;

public static class VibrationFacade
{
    const string VIBRATION_PLAYERPREF = "VIBRATION";
    public static bool Enabled
    {
        get
        {
            return PlayerPrefs.GetInt(VIBRATION_PLAYERPREF, 1) > 0;
        }
        set
        {
            PlayerPrefs.SetInt(VIBRATION_PLAYERPREF, value ? 1 : 0);
        }
    }

    public static void VibrateLand()
    {
        if (!Enabled)
            return;
        Handheld.Vibrate();
    }
}
