/*
 * Destroys every child of a transform, either deferred or immediately.
 */
using UnityEngine;
using System.Collections.Generic;

public static class TransformExtensions {
	public static void ClearAllChildren(this Transform t) {
		// Children are gathered first; Destroy is deferred, so they remain until the end of the
		// frame.
		var children = new List<Transform>();
		foreach (Transform child in t.transform) children.Add(child);
		foreach (var child in children) Object.Destroy(child.gameObject);
	}

	public static void ClearAllChildrenImmediate(this Transform t) {
		var children = new List<Transform>();
		// Gathering first matters here because DestroyImmediate removes each child at once, which
		// would disturb iteration over the live transform.
		foreach (Transform child in t.transform) children.Add(child);
		foreach (var child in children) Object.DestroyImmediate(child.gameObject);
	}
}
