// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK.GameAnalytics): there is no analytics
// service here, so Initialize and NewDesignEvent print what would be sent.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void Initialize()
        {
            Debug.Log("GameAnalytics: initialized");
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Debug.Log("GameAnalytics: design event " + eventName + " " + eventValue);
        }
    }
}
