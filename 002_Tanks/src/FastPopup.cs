/*
 * Brief notification that scales up, stays for a set time, then shrinks, optionally moving toward
 * a target, and closes itself. Show does nothing if a FastPopup already exists, so only one is
 * visible at a time. Otherwise it creates one and sets image, text, color, target and lifetime.
 * The Start coroutine then runs the animation.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Быстрый попап. Следует использовать для информации, которая не требует прочитывания, только к ознакомлению.
/// </summary>

public class FastPopup: UIMenu
{
	private const float TimeToShow = 0.3f;
	private const float TimeToLive = 0.5f;
	private const float TimeToFade = 0.3f;
	
	public UILabel textLabel;
	public UISprite image;
	
	static Vector3 Small = new Vector3(0.01f, 0.01f, 0.01f);
	
	private float timeToLive;
	private Transform hideTo;
	
	public static void Show(string text, string title = "", Color? color = null, Transform hideTo = null, string imageName = null, float delay = FastPopup.TimeToLive)
	{
		var instance = FindObjectOfType(typeof(FastPopup)) as FastPopup;
		if (instance != null)
		{
			// A call made while a popup is already visible is dropped, not queued.
			return;
		}

        var handler = Create<UIRoot, FastPopup>("GUI/popups/Fast Popup");
        instance = handler.GetComponent<FastPopup>();
        instance.timeToLive = delay;
		
		if (imageName != null)
		{
			instance.image.spriteName = imageName;
			instance.image.gameObject.SetActive(true);
		}
		else
		{
			instance.image.gameObject.SetActive(false);
		}
		
		if (!string.IsNullOrEmpty(title))
		{
			// The title is placed on its own line above the text.
			text = title + "\n" + text;
		}
		
		instance.textLabel.color = (color == null) ? Color.white : color.Value;
		instance.textLabel.text = text;
		
		instance.hideTo = hideTo;
		
		instance.Init();
    }
	
	private IEnumerator Start()
	{
		// Starts at 0.01 scale so the grow tween begins from nearly invisible.
		transform.localScale = Small;
		TweenScale.Begin(gameObject, TimeToShow, Vector3.one);
		yield return new WaitForSeconds(TimeToShow);
		
		// With the default delay, the total on screen is 0.3 + 0.5 + 0.3 = 1.1 seconds.
		yield return new WaitForSeconds(timeToLive);
		
		if (hideTo != null)
		{
			// Moves toward hideTo's world position while shrinking.
			TweenPosition.Begin(gameObject, TimeToFade, hideTo.transform.position);
		}
		
		TweenScale.Begin(gameObject, TimeToFade, Small);
		yield return new WaitForSeconds(TimeToFade);
		
		Close();
	}
}
