/*
 * Component-wise Vector3 helpers: wrapping Euler angles toward -180..180, rotating about the X
 * axis, a near-zero test, and per-axis clamping.
 */
using UnityEngine;

public static class Vector3Extensions {
	public static Vector3 ClampEulerAngles(this Vector3 angle) {
		// Only one 360 step per axis, so inputs within -540..540 land in -180..180; e.g. 270
		// becomes -90.
		if (angle.x < -180f) angle.x += 360;
		if (angle.x > 180f) angle.x -= 360;
		if (angle.y < -180f) angle.y += 360;
		if (angle.y > 180f) angle.y -= 360;
		if (angle.z < -180f) angle.z += 360;
		if (angle.z > 180f) angle.z -= 360;
		return angle;
	}

	public static Vector3 RotateX(this Vector3 v, float angle) {
		// Vector3.left makes this equal to rotating by -angle about Vector3.right.
		return Quaternion.AngleAxis(angle, Vector3.left) * v;
	}

	public static bool MayBeZero(this Vector3 v) {
		// Compares squared length, so the 0.001 threshold means a length of about 0.0316 or less.
		return v.sqrMagnitude <= 0.001f;
	}

	public static Vector3 Clamp(this Vector3 val, Vector3 min, Vector3 max) {
		val.x = Mathf.Clamp(val.x, min.x, max.x);
		val.y = Mathf.Clamp(val.y, min.y, max.y);
		val.z = Mathf.Clamp(val.z, min.z, max.z);
		return val;
	}

	public static Vector3 ClampX(this Vector3 val, float min, float max) {
		val.x = Mathf.Clamp(val.x, min, max);
		return val;
	}

	public static Vector3 ClampY(this Vector3 val, float min, float max) {
		val.y = Mathf.Clamp(val.y, min, max);
		return val;
	}

	public static Vector3 ClampZ(this Vector3 val, float min, float max) {
		val.z = Mathf.Clamp(val.z, min, max);
		return val;
	}
}
