/*
 * Every LateUpdate, aligns the object's forward and up with the assigned camera's, and does
 * nothing without one.
 */
using UnityEngine;

public class BillboardFacing : MonoBehaviour {

	public Camera cam;

	void LateUpdate() {
		if(cam == null)
			return;
		transform.LookAt(transform.position + cam.transform.rotation * Vector3.forward,
			cam.transform.rotation * Vector3.up);
	}
}
