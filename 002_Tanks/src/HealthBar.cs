/*
 * Draws a camera-facing health bar from green and red sub-bars, whose X scales add up to one. It
 * stays hidden until the tank is damaged but alive, is being repaired, has the additional bar
 * active, or alwaysShowOverlay is set. UpdateHp sets the fill, and ShowRepairBar animates the fill
 * from one HP value to another. Both feed the shared visibility check.
 */
using UnityEngine;
using System.Collections;

public class HealthBar : MonoBehaviour {
	
	public Transform greenBar;
	public Transform redBar;

    [HideInInspector]
    public bool alwaysShowOverlay;

    Camera cam;

	float hp;
	float fullHP;

	bool showRepair;
    bool additionalBarIsActive;
	bool visible = true;

	void Awake()
	{
		cam = Camera.main;
        greenBar.gameObject.SetActive(false);
        redBar.gameObject.SetActive(false);
	}
    void Update()
    {
        if (cam == null)
        {
            cam = Camera.main;
        }

        if (cam == null)
            return;

        if (cam.orthographic)
        {
            transform.rotation = cam.transform.rotation;
        }
        else
        {
            transform.LookAt(cam.transform.position * -1);
        }
    }
	public void UpdateHp(float hp, float fullHP)
	{
		this.hp = hp;
		this.fullHP = fullHP;

		// Taking damage clears showRepair, which ends a running repair animation on its next
		// frame.
		if(hp < fullHP)
			showRepair = false;

        CheckVisibility();

		float greenScale = hp / fullHP;
		float redScale = 1 - greenScale;
		
		// The bar spans -0.5 to 0.5. With hp 30 and fullHP 100, green gets scale 0.3 at x -0.35
		// and red gets 0.7 at x 0.15, so they meet at -0.2.
		greenBar.localPosition = new Vector3((greenScale - 1)/2, 0f, 0f);
		greenBar.localScale = new Vector3(greenScale, 1f, 1f);
		
		redBar.localPosition = new Vector3((1-redScale)/2, 0f, 0f);
		redBar.localScale = new Vector3(redScale, 1f, 1f);
	}

	public void SetVisible(bool value)
	{
		visible = value;

		CheckVisibility();
	}

	void CheckVisibility()
	{
        // The bar shows when it is visible and damaged but not dead, repairing, or with its extra
        // bar on; alwaysShowOverlay overrides even visible being false.
        bool visibility = (visible && (hp < fullHP && hp > 0 || showRepair || additionalBarIsActive)) || alwaysShowOverlay;

		greenBar.gameObject.SetActive(visibility);
		redBar.gameObject.SetActive(visibility);
	}

    public void ShowRepairBar(float beforeHP, float afterHP, float duration)
    {
        StartCoroutine(showRepairBar(beforeHP, afterHP, duration));
    }

    IEnumerator showRepairBar(float beforeHP, float afterHP, float duration)
	{
		float endTime = Time.time + duration;
		showRepair = true;
		CheckVisibility();

		while(Time.time < endTime && showRepair)
		{
			// scale runs from 1 down to 0, so the fill eases from beforeHP to afterHP. For 40 to
			// 80 of 100, the halfway point fills 0.6, and the green bar is twice as tall.
			float scale = Mathf.Max(endTime - Time.time, 0) / duration;
			float greenScale = Mathf.Lerp(beforeHP, afterHP, 1-scale) / fullHP;
			float redScale = 1 - greenScale;
			
			greenBar.localPosition = new Vector3((greenScale - 1)/2, 0f, 0f);
			greenBar.localScale = new Vector3(greenScale, 1 + scale*2, 1f);
			
			redBar.localPosition = new Vector3((1-redScale)/2, 0f, 0f);
			redBar.localScale = new Vector3(redScale, 1f, 1f);

			yield return null;
		}

		// Once the timer ends or damage stops it, the bar is hidden again unless another condition
		// keeps it shown.
		showRepair = false;
		CheckVisibility();
	}

    public void SetAdditionalBarActive(bool active)
    {
        additionalBarIsActive = active;
        CheckVisibility();
    }
}
