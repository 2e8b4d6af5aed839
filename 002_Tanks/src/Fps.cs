/*
 * Shows a frames-per-second counter on the attached UILabel in dev builds only, and disables
 * itself otherwise or when no label exists. Update counts frames and writes the count once a
 * second of deltaTime has accumulated.
 */
using UnityEngine;
using Tanks;

public class Fps : MonoBehaviour {

	private const float FpsFreq = 1f;

	private int frameCount = 0;
	private float timeCount = 0f;

	private UILabel label;

	void Awake()
	{
		if (!Heap.isDev)
		{
			this.gameObject.SetActive(false);
			return;
		}
		
		this.label = this.GetComponent<UILabel>();
		if (this.label == null)
		{
			this.gameObject.SetActive(false);
			return;
		}
		this.label.text = string.Empty;
	}
		
	void Update()
	{
		if (!Heap.isDev)
		{
			return;
		}

		this.timeCount += Time.deltaTime;
		if (this.timeCount >= FpsFreq)
		{
			this.label.text = string.Empty + this.frameCount;
			// Subtracting one second instead of zeroing keeps the overshoot, so a window that ends
			// at 1.02 s carries 0.02 s into the next one.
			this.timeCount -= 1f;
			this.frameCount = 0;
		}
		else
		{
			this.frameCount++;
		}
	}
	
}
