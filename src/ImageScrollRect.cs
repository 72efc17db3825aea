using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ScrollRect over one image that a two-finger pinch zooms, from the image's original size up to
/// maxScale times it; dragging pans the zoomed image. RefreshOriginalSize takes the content's
/// current size as the unzoomed one (call it after the image is sized).
/// </summary>
public class ImageScrollRect : ScrollRect
{
	/// <summary>Largest zoom, as a multiple of the original size.</summary>
	public float maxScale = 3f;

	private Vector2 originalSize;

	private float scale = 1f;

	private float lastDistance;

	public void RefreshOriginalSize()
	{
		if (content == null)
		{
			return;
		}
		originalSize = content.sizeDelta;
		scale = 1f;
		StopMovement();
	}

	private void Update()
	{
		if (Input.touchCount != 2 || content == null)
		{
			lastDistance = 0f;
			return;
		}
		float distance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
		if (lastDistance > 0f && originalSize != Vector2.zero)
		{
			scale = Mathf.Clamp(scale * distance / lastDistance, 1f, maxScale);
			content.sizeDelta = originalSize * scale;
		}
		lastDistance = distance;
	}
}
