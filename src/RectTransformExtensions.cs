/*
 * Tests overlap between RectTransforms by turning each into an axis-aligned Rect built from its
 * world-space corners.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class RectTransformExtensions {
	public static bool Overlaps(this RectTransform a, RectTransform b) {
		return a.WorldRect().Overlaps(b.WorldRect());
	}

	public static bool Overlaps(this RectTransform a, RectTransform b, bool allowInverse) {
		return a.WorldRect().Overlaps(b.WorldRect(), allowInverse);
	}

	public static Rect WorldRect(this RectTransform rectTransform) {
		Vector3[] corners = new Vector3[4];
		// Corners come clockwise from bottom-left: 0 bottom-left, 1 top-left, 3 bottom-right, so
		// width and height are measured from these three; z is dropped.
		rectTransform.GetWorldCorners(corners);

		Vector3 bottomLeft = corners[0];
		Vector3 flippedBottomRight = corners[3];
		Vector3 topLeft = corners[1];

		return new Rect(
			bottomLeft.x, 
			bottomLeft.y,
			flippedBottomRight.x - bottomLeft.x, 
			topLeft.y - bottomLeft.y
		);
	}
}
