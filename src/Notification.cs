/*
 * Schedules two local notifications, one hour and one day ahead, when the app pauses or quits, and
 * clears all notifications when it regains focus.
 */
using UnityEngine;

public class Notification : MonoBehaviour {

	public string header_1h;
	[TextArea]
	public string comeback_1hr;

	public string header_1day;
	[TextArea]
	public string comeback_1day;

	void OnApplicationFocus( bool focus ) {
		if(focus) {
			LocalNotification.ClearAllNotifications();
		}
	}

	void OnApplicationPause(bool pause) {
		if(pause) {
			// Delays are in seconds: 3600 is one hour, 86400 one day.
			LocalNotification.AddNotification(comeback_1hr, 3600, header_1h );
			LocalNotification.AddNotification(comeback_1day, 86400, header_1day );
		}
	}

	void OnApplicationQuit() {
		OnApplicationPause(true);
	}
}
