/*
 * Animated pointer arrow: Show and Hide toggle the offset container and the per-frame update,
 * SetData sets a direction and a distance, and SetPosition moves the whole object. While it is
 * running, each frame places the offset container back from the target along the direction,
 * rotates it to match, then bobs the arrow inside it.
 */
using UnityEngine;

public class UIArrowController : MonoBehaviour
{
	public enum ArrowDirection
	{
		Right,
		Left,
		Up,
		Down
	}

	private const float TWITCH_SPEED = 5f;

	private const float TWITCH_LENGTH = 15f;

	public ArrowDirection arrowDirection = ArrowDirection.Down;

	public Transform arrowContainer;

	public Transform offsetContainer;

	private float offset;

	private bool running;

	private void Start()
	{
		Hide();
	}

	private void Update()
	{
		if (running)
		{
			SetOffsetToBack(offset);
			TwitchArrow();
		}
	}

	private void SetOffsetToBack(float backOffset)
	{
		// Each direction offsets the container by backOffset along one axis and rotates it in
		// 90-degree steps, with Down as the unrotated case.
		switch (arrowDirection)
		{
		case ArrowDirection.Up:
			offsetContainer.localPosition = new Vector3(0f, 0f - backOffset, 0f);
			offsetContainer.rotation = Quaternion.Euler(0f, 0f, 180f);
			break;
		case ArrowDirection.Down:
			offsetContainer.localPosition = new Vector3(0f, backOffset, 0f);
			offsetContainer.rotation = Quaternion.Euler(0f, 0f, 0f);
			break;
		case ArrowDirection.Left:
			offsetContainer.localPosition = new Vector3(0f - backOffset, 0f, 0f);
			offsetContainer.rotation = Quaternion.Euler(0f, 0f, 90f);
			break;
		case ArrowDirection.Right:
			offsetContainer.localPosition = new Vector3(backOffset, 0f, 0f);
			offsetContainer.rotation = Quaternion.Euler(0f, 0f, 270f);
			break;
		}
	}

	private void TwitchArrow()
	{
		// PingPong moves the arrow between 0 and 15 units at 5 units per second of unscaled time,
		// so it keeps bobbing even when Time.timeScale is 0.
		float z = Mathf.PingPong(Time.unscaledTime * TWITCH_SPEED, TWITCH_LENGTH);
		arrowContainer.localPosition = new Vector3(0f, z, 0f);
	}

	public void Hide()
	{
		running = false;
		offsetContainer.gameObject.SetActive(false);
	}

	public void Show()
	{
		running = true;
		offsetContainer.gameObject.SetActive(true);
	}

	public void SetData(ArrowDirection arrowDirection, float offset)
	{
		this.arrowDirection = arrowDirection;
		this.offset = offset;
	}

	public void SetPosition(Vector3 position)
	{
		base.gameObject.transform.position = position;
	}
}
