/*
 * Shows one shared blocking screen, either as a titled message or as a download progress view. A
 * static instance tracks it, so repeat calls reuse the screen that is already up. Show creates the
 * screen and starts a 120-second timer that hides it. ShowDownload switches the same screen to the
 * progress widget, creating it first if needed, and UpdateState then feeds it progress. Hide
 * closes the screen and clears the instance, which lets the next Show build a fresh one.
 */
using System;
using System.Collections;
using Tanks;
using UnityEngine;

public class ActionScreen : UIMenu
{
	private const float UPDATE_HINT_RATE = 15f;
	public UIAtlas atlas;
	public UIWidget defaultWIdget;
	public UILabel titleLabel;
	public UILabel textLabel;
	public UIWidget downloadWIdget;
	public UISprite progressBar;
	public UILabel labelDownloadPercentage;
	public UILabel labelDownloadStatus;
	public UILabel hint;
	public UISprite tankIcon;
	public UILabel versionLabel;
	public UILabel updateDateLabel;
	private string[] tanks = new string[] {"JeepWillys", "BA64", "PZ5", "M5Stuart", "M4Sherman"};
	/// <summary>
	/// Static, so the hint rotation interval carries over from one screen to the next; while it is
	/// still zero, the first UpdateState call picks a hint.
	/// </summary>
	private static float nextUpdateTime;
	private static ActionScreen instance;
	public string text
	{
		set
		{
			this.textLabel.text = value;
		}
	}
	
	public string title
	{
		set
		{
			this.titleLabel.text = value;
		}
	}

	public static bool isShown()
	{
		return instance != null;
	}
	
	public static void Show(string text, string title = "", string error = "")
	{
		// A screen already up keeps its current title and text, and the new arguments are ignored.
		if (ActionScreen.isShown())
		{
			return;
		}
		GameObject menuObject = UIMenu.Create<UIRoot, ActionScreen>("GUI/popups/Action screen", Vector4.zero);
		ActionScreen.instance = menuObject.GetComponent<ActionScreen>();
		ActionScreen.instance.versionLabel.text = Localization.Get("downloadingMenu.labelVersion") + " " + Heap.version;
		ActionScreen.instance.updateDateLabel.text = Localization.Get("downloadingMenu.labelUpdated") + " " + Heap.newsDate;
		ActionScreen.instance.title = title;
		ActionScreen.instance.text = text;
		ActionScreen.instance.defaultWIdget.gameObject.SetActive(true);
		ActionScreen.instance.downloadWIdget.gameObject.SetActive(false);
		ActionScreen.instance.Init(null);
		ActionScreen.instance.WaitFor(120);
	}
	
	public static ActionScreen ShowDownload()
	{
		if (!ActionScreen.isShown())
		{
			ActionScreen.Show(string.Empty, string.Empty, string.Empty);
		}
		ActionScreen.instance.defaultWIdget.gameObject.SetActive(false);
		ActionScreen.instance.downloadWIdget.gameObject.SetActive(true);
		return ActionScreen.instance;
	}
	
	public static void  Hide()
	{
		if (!ActionScreen.isShown())
		{
			return;
		}
		ActionScreen.instance.Close();
		ActionScreen.instance = null;
	}
	
	public void WaitFor(int timeout)
	{
		// The timer coroutine is hosted by Query.instance rather than by this screen.
		Query.instance.RunCoroutine(this.WaitEnumerator(timeout, ActionScreen.Hide));
	}
	
	private IEnumerator WaitEnumerator(int timeout, Action callBack)
	{
		float tillTime = Time.time + (float)timeout;
		while (Time.time < tillTime)
		{
			yield return new WaitForSeconds(0.1f);
		}
		// Hides only if this screen is still the current one, so a timer left over from a closed
		// screen cannot close a newer one.
		if (ActionScreen.instance == this)
		{
			callBack.Invoke();
		}
		yield break;
	}
	
	public void UpdateState(float progress, int currentBundle, int count, int size)
	{
		this.labelDownloadStatus.text = string.Format(Localization.Get("downloadingMenu.labelStatus"), currentBundle, count);
		// Progress is a 0–1 fraction truncated to an integer percent: 0.427 gives "42%" and a bar
		// scaled to 0.427 on x.
		this.labelDownloadPercentage.text = string.Format("{0}%", (int)(progress * 100f));
		this.progressBar.transform.localScale = new Vector3(progress, 1f, 1f);
		if (Time.time > ActionScreen.nextUpdateTime)
		{
			ActionScreen.nextUpdateTime = Time.time + UPDATE_HINT_RATE;
			// Random.Range on ints excludes the upper bound, so hint keys run from
			// "general_hint_01" to "general_hint_18", and the icon index runs from 0 to 4,
			// covering all five names in tanks.
			this.hint.text = string.Format(Localization.Get("HINT_PARAM"), Localization.Get("general_hint_" + string.Format("{0:D2}", UnityEngine.Random.Range(1, 19))));
			this.tankIcon.spriteName = this.tanks[UnityEngine.Random.Range(0, 5)];
		}
	}
}
