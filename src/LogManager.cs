/*
 * Writes each logged event name and count to the Unity console as a warning.
 */
using UnityEngine;

public class LogManager
{
    private static bool inited = false;

    public static void TotalSessionsInDay(int sessions)
    {
        Log("TotalSessionInDay", sessions);
    }

    public static void InitLog()
    {
        if (inited)
        {
            return;
        }
        inited = true;
    }

    public static void Log(string eventName, int num = 1)
    {
        // Sets the flag on the first call; later calls return at once.
        InitLog();
        Debug.LogWarning("Mock logging: " + eventName + " - " + num);
    }
}
