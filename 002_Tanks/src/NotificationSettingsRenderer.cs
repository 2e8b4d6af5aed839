/*
 * One toggle row for the notification popup. SetData fills the title and stores the click action.
 * UpdateData recolours the check frame, frame, label and background, and shows the check icon only
 * when active. A click only forwards to the stored action, so the caller decides the new state and
 * calls UpdateData.
 */
using System;
using UnityEngine;

public class NotificationSettingsRenderer : MonoBehaviour
{
	public Color activeLabelColor;

	public Color nonActiveLabelColor;

	public Color activeBgColor;

	public Color nonActiveBgColor;

	public UILabel labelTitle;

	public UISprite iconActive;

	public UISprite iconActiveFrame;

	public UISprite bg;

	public UISprite frame;

	private Action onClick;

	public void SetData(string title, bool isActive, Action onClick)
	{
		this.labelTitle.text = title;
		UpdateData(isActive);
		this.onClick = onClick;
	}

	public void UpdateData(bool isActive)
	{
		Color color = (!isActive) ? this.nonActiveLabelColor : this.activeLabelColor;
		this.iconActiveFrame.color = color;
		this.frame.color = color;
		this.labelTitle.color = color;
		this.bg.color = ((!isActive) ? this.nonActiveBgColor : this.activeBgColor);
		this.iconActive.gameObject.SetActive(isActive);
	}

	private void OnClick()
	{
		if (this.onClick != null)
		{
			this.onClick();
		}
	}
}
