/*
 * Tutorial dialog that prints localized messages typewriter-style at 50 characters per second
 * while game time is paused. The Show overloads fill a queue of localization keys; ShowNextMessage
 * takes the first, and Update reveals it by wall-clock progress. It then waits 2 seconds, or for a
 * TextClicked call when waitForTap is set, before the next message. When the queue is empty the
 * screen hides, timeScale returns to 1, and a callbackExt of 0 or 1 notifies TriggerTutor or
 * TriggerScenario. It also bobs an optional arrow and can redirect taps to a target collider.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorScreen : MonoBehaviour
{
	private enum TutorMessageState
	{
		None,
		Printing,
		Waiting
	}

	private const double SymbolsPerSecond = 50.0;

	private const double TimeBetweenMessages = 2.0;

	private const double RecommendedSpeechHeight = 80.0;

	public GameObject avatar;

	public UIWidget background;

	public UILabel message;

	public UIWidget imageParent;

	public UISprite image;

	public UISprite imageRegion;

	public bool textClicked;

	public GameObject textWindow;

	public UIWidget avatarIcon;

	public BoxCollider clickArea;

	public BoxCollider targetArea;

	public GameObject ScreenBlocker;

	public Collider clickTo;

	private Animator avatarAnimator;

	private TutorMessageState state;

	private string messageToShow;

	private double timeStart;

	private double timeEnd;

	private double timeToShowNext;

	private bool waitForTap;

	/// <summary>
	/// Chooses who is notified when the queue runs out: 0 for TriggerTutor, 1 for TriggerScenario,
	/// and nobody for any other value.
	/// </summary>
	private int callbackExt;

	private List<string> messagesToShow = new List<string>();

	private ArrowPointer _image;

	private DateTime t1970 = new DateTime(1970, 1, 1, 0, 0, 0);

	private float dir = 0.5f;

	private float dirSpeed = 6f;

	private float dirFloat = 20f;

	public static TutorScreen instance
	{
		get;
		private set;
	}

	/// <summary>
	/// Wall-clock seconds, so printing and waiting advance even with Time.timeScale at 0.
	/// </summary>
	private double getTime()
	{
		return (DateTime.UtcNow - t1970).TotalSeconds;
	}

	private void Awake()
	{
		avatarAnimator = avatar.GetComponent<Animator>();
		// The screen starts hidden; Show activates it.
		base.gameObject.SetActive(false);
		instance = this;
	}

	private void SetDefaultForClickArea()
	{
		clickArea.enabled = true;
		clickTo.gameObject.SetActive(false);
		ScreenBlocker.SetActive(false);
	}

	private void OnDestroy()
	{
		instance = null;
	}

	private void Update()
	{
		ChangeClickArea();
		if (state == TutorMessageState.Printing)
		{
			if (string.IsNullOrEmpty(messageToShow))
			{
				ShowNextMessage();
			}
			double now = getTime();
			double duration = timeEnd - timeStart;
			// A 100-character message lasts 2 s: after 1 s progress is 0.5 and 50 characters show,
			// never fewer than 1.
			double progress = (now - timeStart) / ((!(duration <= 0.0)) ? duration : 1.0);
			if (messageToShow.Length > 0)
			{
				int shownLength = Mathf.Clamp((int)((double)messageToShow.Length * progress), 1, messageToShow.Length);
				message.text = messageToShow.Substring(0, shownLength);
			}
			else
			{
				Debug.Log("Trouble with text");
			}
			if (!(progress < 1.0))
			{
				// Printing ends once progress reaches 1; the next message is due 2 s later unless
				// waitForTap holds it for a click.
				state = TutorMessageState.Waiting;
				timeToShowNext = now + TimeBetweenMessages;
				avatarAnimator.SetBool("talking", false);
				avatarAnimator.SetBool("waving", false);
				return;
			}
		}
		else if (state == TutorMessageState.Waiting && getTime() >= timeToShowNext && !waitForTap)
		{
			ShowNextMessage();
		}
		if (_image != null && _image.showArrow && !(image == null))
		{
			Transform transform = image.transform;
			switch (_image.direction)
			{
			case ArrowPointer.ArrowDirect.Left:
				// PingPong moves the arrow between 0 and 20 units at 120 units per second, one
				// round trip every 1/3 s. Left bobs along +x, Right along -x, and Up and Down both
				// along +y.
				dir = Mathf.PingPong(Time.unscaledTime * dirFloat * dirSpeed, dirFloat);
				transform.localPosition = new Vector3(dir, 0f, 0f);
				break;
			case ArrowPointer.ArrowDirect.Right:
				dir = 0f - Mathf.PingPong(Time.unscaledTime * dirFloat * dirSpeed, dirFloat);
				transform.localPosition = new Vector3(dir, 0f, 0f);
				break;
			case ArrowPointer.ArrowDirect.Up:
			case ArrowPointer.ArrowDirect.Down:
				dir = Mathf.PingPong(Time.unscaledTime * dirFloat * dirSpeed, dirFloat);
				transform.localPosition = new Vector3(0f, dir, 0f);
				break;
			}
		}
	}

	private void ChangeClickArea()
	{
		if (targetArea == null)
		{
			SetDefaultForClickArea();
			return;
		}
		// With a target set, the general click area is turned off and the clickTo collider is
		// moved over the target at its size. The screen blocker is then raised, so taps reach only
		// that spot.
		clickArea.enabled = false;
		clickTo.gameObject.SetActive(true);
		clickTo.transform.position = targetArea.gameObject.transform.position;
		BoxCollider component = clickTo.GetComponent<BoxCollider>();
		component.center = Vector3.zero;
		component.size = targetArea.size;
		ScreenBlocker.SetActive(true);
	}

	public void Show(string message, bool tap, ArrowPointer arrow, int type)
	{
		// Shows one message directly without clearing the queue, so any queued messages follow
		// when it ends.
		callbackExt = type;
		ShowImage(arrow);
		waitForTap = tap;
		Show(message);
	}

	public void reanchorText(string messagetocheck, string endtext = "")
	{
		// Sets the full text briefly to measure its height: below 80 the background ends at the
		// avatar icon, otherwise 30 below the text. The label is then set to endtext, empty by
		// default, so printing starts blank.
		message.text = messagetocheck;
		if (message.height < RecommendedSpeechHeight)
		{
			background.bottomAnchor.Set(avatarIcon.transform, 0f, 0f);
		}
		else
		{
			background.bottomAnchor.Set(message.transform, 0f, -30f);
		}
		background.ResetAnchors();
		message.text = endtext;
	}

	private void Show(string messageOut)
	{
		if (messageOut != null)
		{
			RTMModel.DisableActivationPowerUpWhenShowDialog();
			// Game time stops for the dialog; ShowNextMessage restores timeScale 1 when the queue
			// is empty.
			Time.timeScale = 0f;
			base.gameObject.SetActive(true);
			textWindow.SetActive(true);
			avatar.collider.enabled = true;
			timeStart = getTime();
			messageToShow = Localization.Get(messageOut);
			// Duration is length / 50 seconds, so 150 characters take 3 s.
			timeEnd = timeStart + messageToShow.Length / SymbolsPerSecond;
			reanchorText(messageToShow);
			state = TutorMessageState.Printing;
			avatarAnimator.SetBool("talking", true);
			avatarAnimator.SetBool("waving", true);
		}
	}

	public void Show(string[] messages, bool tap = true)
	{
		waitForTap = tap;
		// Replaces any queued messages with a copy of the array.
		messagesToShow = new List<string>(messages);
		ShowNextMessage();
	}

	public void Show(string[] messages, bool tap, ArrowPointer img, int type)
	{
		callbackExt = type;
		// A null arrow keeps the previous one, whereas the single-message overload clears it.
		if (img != null)
		{
			ShowImage(img);
		}
		Show(messages, tap);
	}

	private void ShowImage(ArrowPointer arrow)
	{
		_image = arrow;
		// A hidden arrow also hides imageRegion. A shown one is anchored to arrowPointer and
		// offset per direction, with the dirFloat offsets matching the bob range.
		if (!(image == null) && arrow != null)
		{
			if (!arrow.showArrow)
			{
				image.gameObject.SetActive(false);
				if (imageRegion != null)
				{
					imageRegion.gameObject.SetActive(false);
				}
				return;
			}
			if (arrow.arrowPointer != null)
			{
				imageParent.ResetAnchors();
				imageParent.SetAnchor(arrow.arrowPointer);
			}
			switch (arrow.direction)
			{
			case ArrowPointer.ArrowDirect.Up:
				image.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
				imageParent.leftAnchor.Set(0f, 0f);
				imageParent.topAnchor.Set(0f, 0f - dirFloat);
				break;
			case ArrowPointer.ArrowDirect.Down:
				image.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
				imageParent.leftAnchor.Set(0f, 0f);
				imageParent.topAnchor.Set(0f, image.height);
				break;
			case ArrowPointer.ArrowDirect.Left:
				image.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
				imageParent.leftAnchor.Set(0f, image.width / 2 - dirFloat);
				imageParent.topAnchor.Set(0f, image.height / 2);
				break;
			case ArrowPointer.ArrowDirect.Right:
				image.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
				imageParent.leftAnchor.Set(0f, -(image.width / 2 - dirFloat));
				imageParent.topAnchor.Set(0f, image.height / 2);
				break;
			}
			image.transform.localPosition = new Vector3(0f, 0f, 0f);
			image.gameObject.SetActive(true);
		}
	}

	public void ShowUIArrow(ArrowPointer arrow)
	{
		// State None stops message printing and advancing. Only the arrow shows, with the text
		// window hidden and avatar taps disabled, and game time is not paused.
		state = TutorMessageState.None;
		ShowImage(arrow);
		base.gameObject.SetActive(true);
		avatar.collider.enabled = false;
		textWindow.SetActive(false);
	}

	public void HideUIArrow()
	{
		base.gameObject.SetActive(false);
		avatar.collider.enabled = true;
	}

	public void TextClicked()
	{
		textClicked = true;
		Debug.Log("clicked text");
		// A tap while printing pulls timeEnd to now, so the next Update shows the full text.
		// Otherwise the tap advances at once, even when waitForTap is set.
		if (state == TutorMessageState.Printing)
		{
			timeEnd = getTime();
		}
		else
		{
			ShowNextMessage();
		}
	}

	private void ShowNextMessage()
	{
		// When the queue is empty, closes the dialog and resumes game time before notifying the
		// callback target.
		if (messagesToShow == null || messagesToShow.Count < 1)
		{
			state = TutorMessageState.None;
			base.gameObject.SetActive(false);
			if (image != null)
			{
				image.gameObject.SetActive(false);
			}
			Time.timeScale = 1f;
			if (callbackExt == 0 && TriggerTutor.instance != null)
			{
				TriggerTutor.instance.NextTask(0);
			}
			if (callbackExt == 1)
			{
				TriggerScenario.instance.NextTask(0);
			}
		}
		else
		{
			string messageOut = messagesToShow[0];
			messagesToShow.RemoveAt(0);
			Show(messageOut);
		}
	}
}
