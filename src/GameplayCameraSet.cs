/*
 * Keeps one active camera chosen from a default and a fallback, exposes it as cam, and points
 * every Canvas's world camera at it when it is switched. Shake jitters that camera's local
 * position on a coroutine and restarts any shake already in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameplayCameraSet : MonoBehaviour
{
	public Camera default_camera;
	public Camera fallback_camera;
	Camera current_camera;
	Coroutine co_shake;
	const float shake_duration = 0.2f;

	public Camera cam
	{
		get {
			if (current_camera != null) {
				return current_camera;
			}
			return null;
		}
	}

	void Awake()
	{
		current_camera = default_camera;

		default_camera.gameObject.SetActive(true);
		fallback_camera.gameObject.SetActive(false);

		SetCamera(default_camera);
	}

	/// <summary>
	/// Deactivates the previous camera, activates new_cam, and reassigns worldCamera on the
	/// canvases found at call time.
	/// </summary>
	public void SetCamera(Camera new_cam)
	{
		if (current_camera != null) {
			current_camera.gameObject.SetActive(false);
		}
		new_cam.gameObject.SetActive(true);
		current_camera = new_cam;
		foreach (var canvas in FindObjectsOfType<Canvas>())
		{
			canvas.worldCamera = new_cam;
		}
	}

	public void Shake(float magnitude, float duration, float falloff_ratio = 1)
	{
		if (co_shake != null) {
			StopCoroutine(co_shake);
		}
		co_shake = StartCoroutine(CoShake(magnitude, duration, falloff_ratio));
	}

	IEnumerator CoShake(float magnitude, float duration, float falloff_ratio)
	{
		// Uses unscaled time, so the shake keeps its length when timeScale changes. The offset
		// fades from magnitude to zero, shaped by falloff_ratio; for example, halfway through with
		// a ratio of 2 gives 0.25.
		for (float f = 0; f < duration; f += Time.unscaledDeltaTime) {
			float t = (1 - Mathf.InverseLerp(0, duration, f));
			t = Mathf.Pow(t, falloff_ratio);

			current_camera.transform.localPosition = UnityEngine.Random.onUnitSphere * magnitude * t;
			yield return true;
		}
		// Returns the camera to zero local position once the loop ends.
		current_camera.transform.localPosition = Vector3.zero;
		co_shake = null;
	}
}
