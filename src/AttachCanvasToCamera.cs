/*
 * Once, on wake, switches the required Canvas to camera-space rendering through the scene's main
 * camera.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class AttachCanvasToCamera : MonoBehaviour {

	void Awake() {
		var canvas = GetComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.worldCamera = Camera.main;
	}

}
