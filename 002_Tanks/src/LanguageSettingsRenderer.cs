/*
 * Draws one language choice. SetData sets the label's localization key and builds the icon sprite
 * name from that key, UpdateData colours the frame, label and background as active or inactive,
 * and a click calls the stored action.
 */
using System;
using UnityEngine;

public class LanguageSettingsRenderer : MonoBehaviour
{
	public Color activeLabelColor;

	public Color nonActiveLabelColor;

	public Color activeBgColor;

	public Color nonActiveBgColor;

	public UILabel labelTitle;

	public UISprite bg;

	public UISprite frame;

	public UISprite icon;

	private Action onClick;

	public void SetData(string languageKey, bool isActive, Action onClick)
	{
		labelTitle.GetComponent<UILocalizeExt>().SetKey(languageKey);
		icon.spriteName = string.Format("language_{0}_01", languageKey);
		UpdateData(isActive);
		this.onClick = onClick;
	}

	public void UpdateData(bool isActive)
	{
		Color color = (!isActive) ? nonActiveLabelColor : activeLabelColor;
		frame.color = color;
		labelTitle.color = color;
		bg.color = ((!isActive) ? nonActiveBgColor : activeBgColor);
	}

	private void OnClick()
	{
		if (onClick != null)
		{
			onClick();
		}
	}
}
