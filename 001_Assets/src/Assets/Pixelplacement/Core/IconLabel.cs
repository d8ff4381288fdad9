/*
 * Pins this UI element over a world-space target each frame by setting both anchors to the
 * target's viewport point from Camera.main. It moves the element off-screen when there is no
 * target or the target is behind the camera.
 */
using UnityEngine;

public class IconLabel : MonoBehaviour
{
	RectTransform canvas;
	public Transform target;
	Vector3 pos = new Vector3(0, 0, 0);

	void Awake()
	{
		canvas = GetComponent<RectTransform>();
	}

	public void SetTarget(Transform obj)
	{
		target = obj;
		canvas.localPosition = Vector3.zero;
	}

	void LateUpdate()
	{
		if (target == null)
		{
			// Anchors at -10 lie far outside the 0..1 viewport range, which keeps the label
			// off-screen.
			canvas.anchorMax = new Vector2(-10.0f, -10.0f);
			canvas.anchorMin = new Vector2(-10.0f, -10.0f);
			Debug.Log("No target for label" + gameObject.name);
			return;
		}

		//Check if they are in front or behind
		pos = Camera.main.WorldToViewportPoint(target.position);
		if (pos.z > 0)
		{
			canvas.anchorMax = pos;
			canvas.anchorMin = pos;
		}
		else
		{
			canvas.anchorMax = new Vector2(-10.0f, -10.0f);
			canvas.anchorMin = new Vector2(-10.0f, -10.0f);
		}
	}

}
