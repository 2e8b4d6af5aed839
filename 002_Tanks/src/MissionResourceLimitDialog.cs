/*
 * Two-button popup created from the FullStoragePopup prefab under the UIRoot. Show fills the
 * title, message, warning and button labels, keeps both callbacks and initialises the menu. Each
 * button hands its stored callback to ProcessAction and then closes the dialog.
 */
using System;
using Tanks;
using UnityEngine;

public class MissionResourceLimitDialog : UIMenu
{
	public UILabel labelTitle;
	public UILabel labelMessage;
	public UILabel labelWarning;
	public UILabel labelBtn1;
	public UILabel labelBtn2;

	private Action btn1Action;
	private Action btn2Action;

	public static MissionResourceLimitDialog Show(string title, string message, string warningMessage, string btn1Title, string btn2Title, Action btn1Action = null, Action btn2Action = null)
	{
		var dialog = UIMenu.Create<UIRoot, MissionResourceLimitDialog>("GUI/popups/map/FullStoragePopup", Vector4.zero, true);
		var instance = dialog.GetComponent<MissionResourceLimitDialog>();
		instance.labelTitle.text = title;
		instance.labelMessage.text = message;
		instance.labelWarning.text = warningMessage;
		instance.labelBtn1.text = btn1Title;
		instance.labelBtn2.text = btn2Title;
		instance.btn1Action = btn1Action;
		instance.btn2Action = btn2Action;
		instance.Init(null);
		return instance;
	}

	/// <summary>
	/// The callback is processed before Close, while the dialog still exists.
	/// </summary>
	public void OnBtn1Click()
	{
		ProcessAction(this.btn1Action);
		this.Close();
	}

	public void OnBtn2Click()
	{
		ProcessAction(this.btn2Action);
		this.Close();
	}
}
