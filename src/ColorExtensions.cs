/*
 * Moves a color toward a target by smoothing each RGBA channel separately with Mathf.SmoothDamp;
 * the caller must keep v between calls, since it holds each channel's velocity.
 */
using UnityEngine;

public static class ColorExtensions {
	public static Color SmoothDamp(this Color current_color, Color target_color, ref Color v, float smoothtime) {
		current_color.r = Mathf.SmoothDamp(current_color.r, target_color.r, ref v.r, smoothtime);
		current_color.g = Mathf.SmoothDamp(current_color.g, target_color.g, ref v.g, smoothtime);
		current_color.b = Mathf.SmoothDamp(current_color.b, target_color.b, ref v.b, smoothtime);
		current_color.a = Mathf.SmoothDamp(current_color.a, target_color.a, ref v.a, smoothtime);
		return current_color;
	}
}
