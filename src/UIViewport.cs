/*
 * Each frame after other updates, projects two corner objects through a source camera into screen
 * space, fits this camera's viewport to the rectangle between them, and scales its orthographic
 * size by that rectangle's height so content keeps its full-screen scale.
 */
using UnityEngine;

/// <summary>
/// Simple script that matches the camera's viewport rectangle to the specified 2D rectangle.
/// </summary>

[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
[ExecuteInEditMode]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;			// Source 3D camera
	public Transform topLeft;			// 2D game object specifying the top-left corner
	public Transform bottomRight;		// 2D game object specifying the bottom-right corner
	public float fullSize = 1f;			// Orthographic size of the camera when the viewport covers the full screen height.

	Camera mCam;

	void Start () {
		mCam = camera;
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null)
		{
			Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);

			// Viewport values are screen fractions with the origin at the bottom-left, so the
			// bottom-right corner supplies y. For example, tl (100,500) and br (300,200) on a
			// 1000x800 screen give x 0.1, y 0.25, width 0.2 and height 0.375.
			Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height,
				(br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);

			float size = fullSize * rect.height;

			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != size) mCam.orthographicSize = size;
		}
	}
}
