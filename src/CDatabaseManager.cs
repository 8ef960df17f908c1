/*
 * Lazily creates one shared instance on first access; Ping has an empty body.
 */
using UnityEngine;

public class CDatabaseManager {
	private static CDatabaseManager _instance = null;
	
	public static CDatabaseManager instance {
		get {
			if(_instance == null) {
				_instance = new CDatabaseManager();
			}
			return _instance;
		}
	}
	
	public void Ping() {
		
	}
}
