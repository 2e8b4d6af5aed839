/*
 * Shows a tutorial hand pointer with a ripple effect. ShowHand makes the pointer follow a world
 * point, reprojected each frame from screen pixels into the container's size. ShowUIHand instead
 * anchors the pointer to a UI transform and can start the ripple. The ripple runs on real time, so
 * it keeps going while game time is paused.
 */
using UnityEngine;

public class TutorElements : MonoBehaviour
{
	private const float rippleTime = 0.5f;

	public Transform pointer;

	public static TutorElements instance;

	public UISprite ripple;

	public UIWidget container;

	private bool _show;

	private Vector3 _point;

	private bool _ripplePlay;

	private float startTimeRipple;

	private float rippleScale;

	private void Awake()
	{
		instance = this;
		if (pointer != null)
		{
			pointer.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		if (_show)
		{
			Vector3 position = Camera.main.WorldToScreenPoint(_point);
			float height = container.height;
			float width = container.width;
			float screenWidth = Screen.width;
			float screenHeight = Screen.height;
			float screenHeightPercent = screenHeight / 100f;
			float heightPercent = height / 100f;
			float screenWidthPercent = screenWidth / 100f;
			float widthPercent = width / 100f;
			// Converts screen pixels into container units measured from the top-left, with y
			// negative downward. On a 1000x1000 screen with an 800x500 container, a point at (250,
			// 800) maps to (200, -100).
			position.y = -(screenHeight - position.y) / screenHeightPercent * heightPercent;
			position.x = position.x / screenWidthPercent * widthPercent;
			position.z = 0f;
			pointer.localPosition = position;
		}
		if (_ripplePlay)
		{
			// Each cycle lasts rippleTime. Once it passes, the start time resets and this frame is
			// skipped, so the first frame after PlayRipple usually just starts a new cycle.
			if (Time.realtimeSinceStartup > startTimeRipple + rippleTime)
			{
				startTimeRipple = Time.realtimeSinceStartup;
				return;
			}
			// Over one cycle the scale grows from 0 to 1 and the alpha falls from 1 to 0.5.
			rippleScale = Mathf.Lerp(0f, 1f, (Time.realtimeSinceStartup - startTimeRipple) / rippleTime);
			ripple.transform.localScale = new Vector3(rippleScale, rippleScale, rippleScale);
			ripple.alpha = 1f - rippleScale / 2f;
		}
	}

	public void ShowHand(Vector3 point)
	{
		if (!(pointer == null))
		{
			_point = point;
			_show = true;
			// Positions the pointer before activating it, so it never appears at a stale spot.
			Update();
			pointer.gameObject.SetActive(true);
		}
	}

	public void HideHand()
	{
		if (!(pointer == null))
		{
			_show = false;
			_ripplePlay = false;
			pointer.gameObject.SetActive(false);
			ripple.gameObject.SetActive(false);
		}
	}

	public void PlayRipple()
	{
		if (ripple != null)
		{
			ripple.gameObject.SetActive(true);
			_ripplePlay = true;
		}
	}

	public void ShowUIHand(Transform anchor, bool state)
	{
		if (!(pointer == null) && !(anchor == null))
		{
			pointer.GetComponent<UIWidget>().SetAnchor(anchor);
			if (state)
			{
				PlayRipple();
			}
			pointer.gameObject.SetActive(true);
		}
	}
}
