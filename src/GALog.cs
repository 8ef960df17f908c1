/*
 * Sends upgrade events to GameAnalytics through one static instance, which the first component to
 * wake claims before initializing the SDK.
 */
using UnityEngine;
using GameAnalyticsSDK;

public class GALog : MonoBehaviour
{
    public static GALog instance;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            // Duplicates return early so the SDK isn't initialized again.
            return;
        }
        GameAnalytics.Initialize();
    }

    void Log(string eventName, float value = 1)
    {
        GameAnalytics.NewDesignEvent(eventName, value);
    }

    public void LogUpgradeItem(UIMainmenuUpgrade.Type type)
    {
        Log("Upgrade:" + type.ToString());
    }
}
