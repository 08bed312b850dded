/*
 * Extension helpers for RectTransform: read its rect size, set just the x of its anchored
 * position, and find its root canvas's RectTransform.
 */
using UnityEngine;

public static class RectTransformExtensions
{
	public static Vector2 GetSize(this RectTransform rectTransform)
	{
		return rectTransform.rect.size;
	}

	public static void SetPositionX(this RectTransform rectTransform, float x)
	{
		// Vector2 is a struct, so the copy is edited and then written back.
		Vector2 position = rectTransform.anchoredPosition;
		position.x = x;
		rectTransform.anchoredPosition = position;
	}

	// The RectTransform of the root canvas this one is drawn on.
	public static RectTransform GetCanvas(this RectTransform rectTransform)
	{
		Canvas canvas = rectTransform.GetComponentInParent<Canvas>();
		if (canvas == null)
		{
			return null;
		}
		return (RectTransform)canvas.rootCanvas.transform;
	}
}
