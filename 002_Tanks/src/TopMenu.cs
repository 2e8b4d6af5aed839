/*
 * Drives the top bar: level, name, tag, experience, resource counts, the back or settings button,
 * the fuel display and a mini chat line. Awake subscribes the account, profile name, undo stack
 * and chat handlers and draws the account once; OnDestroy removes the same handlers. The back
 * button runs the next undo action, and undo stack changes decide whether back or settings shows.
 * Chat messages that arrive outside a started game show for 30 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chat.Message;
using Tanks;
using UnityEngine;
using Action = System.Action;

public class TopMenu : MonoBehaviour 
{
	public UILabel labelLevel;
	public UILabel labelLogin;
	public UILabel labelBattleTag;
	public UIProgressBar expProgressBar;
	public UILabel labelProductionPoints;
	public UILabel labelProductionPointsMax;
	public UILabel labelMoney;
	public UILabel labelMoneyMax;
	public UILabel labelGold;
	public UIButton btnNavigation;
	public UIButton btnBack;
	public UIButton btnSettings;

	public FuelMenuRenderer fuelMenu;
	public EventFuelMenuRenderer eventFuelRenderer;

	public UIWidget miniChatContainer;
	public UILabel miniChatTextLabel;

	public UISprite lockBar;

	void Awake()
	{
		lockBar.gameObject.SetActive(false);
		eventFuelRenderer.gameObject.SetActive(false);

		Query.onMoneyChanged += UpdateAccount;
		Query.onLevelChanged += UpdateAccount;
		Query.onProfileNameChanged += UpdateProfileName;
		UIUndoService.onStackChange += OnUndoStackChange;
		ChatManager.Instance.OnReceiveMessage += OnNewMessage;

		miniChatContainer.gameObject.SetActive(false);

		// Navigation stays disabled until zone 2's campaign is finished, and this is checked only
		// once, in Awake.
		btnNavigation.isEnabled = CampaignUtils.IsZoneCampaignFinished(2);
		UpdateAccount();
	}
	
	void OnDestroy()
	{
		Query.onMoneyChanged -= UpdateAccount;
		Query.onLevelChanged -= UpdateAccount;
		Query.onProfileNameChanged -= UpdateProfileName;
		UIUndoService.onStackChange -= OnUndoStackChange;
		ChatManager.Instance.OnReceiveMessage -= OnNewMessage;
	}

	public void Show(bool showBackButton, bool showShopButton=false, bool isLocked=false, bool transparentLock=false)
	{
		fuelMenu.UpdateData();
		lockBar.gameObject.SetActive (isLocked);
		// A lock shows the overlay and disables the back button's component; transparentLock keeps
		// the overlay active but at 0.01 alpha.
		btnBack.enabled = !isLocked;
		lockBar.alpha = transparentLock ? 0.01f : 1f;
	}

	public void OnBtnClickChat()
	{
	MainScreen.instance.chatPanel.Expand();
	}

	public void OnBtnClickSettings()
	{
		SettingsMenu.Show();
	}

	public void OnBtnClickBack()
	{
		UIUndoService.ExecuteAndUnregisterNextAction();
	}

	public void ShowBuyGold()
	{
		MainScreen.instance.ShowGold();
	}

	public void ShowBuyResources()
	{
		MainScreen.instance.ShowResource();
	}

	public void ShowNavigation()
	{
		MainScreen.instance.ShowNavigationMenu();
	}

	public void ShowProfile()
	{
		MainScreen.instance.ShowProfile();
	}
	
	void UpdateProfileName()
	{
		labelLogin.text = Query.instance.CurrentUser.name;
	}
	
	public void UpdateAccount()
	{
		User user = Query.instance.CurrentUser;
		// The limits are read before the null check, and with no user nothing is drawn.
		float limitDetails = Query.instance.LimitDetails;
		float limitMoney = Query.instance.LimitMoney;

		if (user == null)
		{
			return;
		}
		
		labelProductionPoints.text =  "" + Mathf.Floor ((float)user.GetDetails());
		labelMoney.text = "" + user.GetMoney();
		labelGold.text = "" + (int)user.gold;
		expProgressBar.value = Mathf.Min (1f, Query.instance.GetLevelProgress());
		labelLogin.text = user.name;
		// The tag is a hash sign followed by the user id passed through TriHex.GetCode.
		labelBattleTag.text = string.Format("#{0}", TriHex.GetCode(Query.instance.CurrentUser.id));
		labelLevel.text = "" + user.level;
		// One localized format string serves both caps, with each limit as its argument.
		string format = Localization.Get ("topMenu.labelMaxParam");
		labelProductionPointsMax.text = string.Format(format, limitDetails);
		labelMoneyMax.text = string.Format(format, limitMoney);
	}

	private void OnUndoStackChange()
	{
		// Exactly one of the two shows: back while undo actions exist, settings otherwise.
		btnBack.gameObject.SetActive(UIUndoService.HasActions());
		btnSettings.gameObject.SetActive(!UIUndoService.HasActions());
	}

	public void SetBackButtonState(bool value)
	{
		btnBack.enabled = value;
	}

	public void ShowEventFuel()
	{
		fuelMenu.gameObject.SetActive(false);
		eventFuelRenderer.gameObject.SetActive(true);
	}

	public void ShowNormalFuel()
	{
		fuelMenu.gameObject.SetActive(true);
		eventFuelRenderer.gameObject.SetActive(false);
	}

	private void OnNewMessage(ChatMessage message)
	{
		if (GameControl.gameState == _GameState.Started)
		{
			return;
		}

		// Stopping by name restarts the 30-second timer, so each new message gets its full display
		// time.
		StopCoroutine("DelayedMiniChatDisappear");

		miniChatTextLabel.text = string.Format(Localization.Get("miniChat.msg"), message.level, message.userName, message.message);
		miniChatContainer.gameObject.SetActive(true);

		StartCoroutine("DelayedMiniChatDisappear");
	}

	private IEnumerator DelayedMiniChatDisappear()
	{
		yield return new WaitForSeconds(30.0f);

		miniChatContainer.gameObject.SetActive(false);
	}
}
