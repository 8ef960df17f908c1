// Stand-in for the phone's local notifications (LocalNotification): there is no phone here, so
// the schedule is kept in a list and printed on each change.
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    public static readonly List<string> scheduled = new List<string>();

    public static void AddNotification(string message, int seconds, string title)
    {
        scheduled.Add("in " + seconds + " s: " + title + " - " + message);
        Debug.Log("Notification scheduled " + scheduled[scheduled.Count - 1]);
    }

    public static void ClearAllNotifications()
    {
        scheduled.Clear();
        Debug.Log("Notifications cleared");
    }
}
