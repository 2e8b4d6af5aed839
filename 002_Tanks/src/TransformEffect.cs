/*
 * Spins the object about Y at 20 degrees per second and, when scale is set, eases its X and Z
 * scale back and forth between scaleFrom and scaleTo.
 */
using UnityEngine;

public class TransformEffect : MonoBehaviour
{
	public bool rotate = true;

	public bool scale;

	public float scaleFrom;

	public float scaleTo;

	private bool forward;

	private void Start()
	{
	}

	private void Update()
	{
		if (scale)
		{
			float currentScale = base.transform.localScale.x;
			if (!forward)
			{
				currentScale = Mathf.Lerp(currentScale, scaleTo, Time.deltaTime);
				// The direction flips within 0.5 of the target because Lerp only approaches it.
				if (currentScale >= scaleTo - 0.5f)
				{
					forward = !forward;
				}
			}
			else
			{
				currentScale = Mathf.Lerp(currentScale, scaleFrom, Time.deltaTime);
				if (currentScale <= scaleFrom + 0.5f)
				{
					forward = !forward;
				}
			}
			base.transform.localScale = new Vector3(currentScale, 1f, currentScale);
		}
		if (rotate)
		{
			base.transform.Rotate(new Vector3(0f, 20f * Time.deltaTime, 0f));
		}
	}
}
