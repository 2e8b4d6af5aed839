/*
 * Settings screen whose buttons toggle sound and music, change language, open other popups or open
 * web pages. Show creates the menu and passes SetData to Init. SetData subscribes to SoundManager
 * and Localization change events and runs both handlers once, so the icons and labels match the
 * current state; OnDestroy removes those subscriptions. The sound and music handlers only flip the
 * SoundManager flags and redraw nothing themselves.
 */
using System;
using UnityEngine;

public class SettingsMenu : UIMenu
{
	public Color colorBtnEnabled;

	public Color colorBtnDisabled;

	public UISprite languageIcon;

	public UILabel languageLabel;

	public UISprite soundIcon;

	public UILabel soundLabel;

	public UISprite musicIcon;

	public UILabel musicLabel;

	public static SettingsMenu Show()
	{
		GameObject go = UIMenu.Create<UIRoot, SettingsMenu>("GUI/popups/Settings/SettingsMenu", new Vector4?(Vector4.zero), true);
		SettingsMenu menu = go.GetComponent<SettingsMenu>();
		menu.Init(menu.SetData);
		return menu;
	}

	/// <summary>
	/// Unsubscribing keeps the static events from calling into a destroyed menu.
	/// </summary>
	private void OnDestroy()
	{
		SoundManager.onChanged -= SoundChanged;
		Localization.onLocalize -= OnChangeLanguage;
	}

	private void SetData()
	{
		SoundManager.onChanged += SoundChanged;
		Localization.onLocalize += OnChangeLanguage;
		SoundChanged();
		OnChangeLanguage();
	}

	public void OnBtnClickLanguage()
	{
		Debug.Log("OnBtnClickLanguage!");
		LanguageSettingsPopup.Show();
	}

	public void OnBtnClickSound()
	{
		Debug.Log("OnBtnClickSound!");
		SoundManager.SoundsEnabled = !SoundManager.SoundsEnabled;
	}

	public void OnBtnClickMusic()
	{
		Debug.Log("OnBtnClickMusic!");
		SoundManager.MusicEnabled = !SoundManager.MusicEnabled;
	}

	public void OnBtnClickNotification()
	{
		Debug.Log("OnBtnClickNotification!");
		NotificationSettingsPopup.Show();
	}

	public void OnBtnClickSupport()
	{
		Debug.Log("OnBtnClickSupport!");
		Application.OpenURL(Localization.Get("HELP_URL"));
	}

	public void OnBtnClickReport()
	{
		Debug.Log("OnBtnClickReport!");
		ApplicationManager.instance.SendReport();
	}

	public void OnBtnClickRate()
	{
		Debug.Log("OnBtnClickRate!");
		RateGamePopup.Show();
	}

	public void OnBtnClickOpenFb()
	{
		Debug.Log("OnBtnClickOpenFb!");
		Application.OpenURL(Tanks.Heap.FB_LINK);
	}

	public void OnBtnClickOpenTw()
	{
		Debug.Log("OnBtnClickOpenTw!");
		Application.OpenURL(Tanks.Heap.TW_LINK);
	}

	public void OnBtnClickOpenVk()
	{
		Debug.Log("OnBtnClickOpenVk");
		Application.OpenURL(Tanks.Heap.VK_LINK);
	}

	public void OnBtnClickAboutClick()
	{
		Debug.Log("OnBtnClickAboutClick!");
		AboutMenu.Show();
	}

	public void OnBtnClickPrivacyPolicy()
	{
		Debug.Log("OnBtnClickPrivacyPolicy!");
		// The privacy policy and user agreement links are format strings filled with the current
		// language code.
		Application.OpenURL(string.Format(Tanks.Heap.LINK_PRIVACY_POLICY, Localization.language));
	}

	public void OnBtnClickUserAgreement()
	{
		Debug.Log("OnBtnClickUserAgreement!");
		Application.OpenURL(string.Format(Tanks.Heap.LINK_USER_AGREEMENTS, Localization.language));
	}

	public void OnBtnClickClose()
	{
		Debug.Log("OnBtnClickClose!");
		Close();
	}

	public void OnChangeLanguage()
	{
		// Uses the language code itself as the label's localization key and builds the icon name
		// with the same pattern as the language rows.
		languageLabel.GetComponent<UILocalizeExt>().SetKey(Localization.language);
		languageIcon.spriteName = "language_" + Localization.language + "_01";
	}

	private void SoundChanged()
	{
		// Picks the On or Off label key from each flag and tints each icon with the enabled or
		// disabled colour.
		bool soundsEnabled = SoundManager.SoundsEnabled;
		soundIcon.color = ((!soundsEnabled) ? colorBtnDisabled : colorBtnEnabled);
		soundLabel.GetComponent<UILocalizeExt>().SetKey((!soundsEnabled) ? "settingsMenu.btnSoundOff" : "settingsMenu.btnSoundOn");
		bool musicEnabled = SoundManager.MusicEnabled;
		musicIcon.color = ((!musicEnabled) ? colorBtnDisabled : colorBtnEnabled);
		musicLabel.GetComponent<UILocalizeExt>().SetKey((!musicEnabled) ? "settingsMenu.btnMusicOff" : "settingsMenu.btnMusicOn");
	}

	private void Update()
	{
		// In Unity the Android back button also reports as Escape, so either one closes the menu.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			Close();
		}
	}
}
