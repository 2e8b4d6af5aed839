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
			float num = base.transform.localScale.x;
			if (!forward)
			{
				num = Mathf.Lerp(num, scaleTo, Time.deltaTime);
				if (num >= scaleTo - 0.5f)
				{
					forward = !forward;
				}
			}
			else
			{
				num = Mathf.Lerp(num, scaleFrom, Time.deltaTime);
				if (num <= scaleFrom + 0.5f)
				{
					forward = !forward;
				}
			}
			base.transform.localScale = new Vector3(num, 1f, num);
		}
		if (rotate)
		{
			base.transform.Rotate(new Vector3(0f, 20f * Time.deltaTime, 0f));
		}
	}
}
