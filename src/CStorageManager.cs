/*
 * Lazily creates one shared instance on first access; Ping has an empty body.
 */
using UnityEngine;

public class CStorageManager {
	private static CStorageManager _instance = null;
	
	public static CStorageManager instance {
		get {
			if(_instance == null) {
				_instance = new CStorageManager();
			}
			return _instance;
		}
	}
	
	public void Ping() {
		
	}
}
