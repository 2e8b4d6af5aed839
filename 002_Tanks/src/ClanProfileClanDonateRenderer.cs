/*
 * Shows one gold donation pack: the gold amount, that amount times its multiplier, and an arrow
 * and icon that grow with the pack index. SetSelected toggles the selected look, and clicks go to
 * onSelect.
 */
using System;
using UnityEngine;

public class ClanProfileClanDonateRenderer : MonoBehaviour
{
	public UILabel labelGold;

	public UILabel labelConverted;

	public UISprite arrow;

	public UITexture icon;

	public UISprite bottomBg;

	public UISprite selectionGlow;

	private System.Action onSelect;

	public void SetData(int index, int packValue, double packValueMult, System.Action onSelect)
	{
		this.onSelect = onSelect;
		labelGold.text = string.Empty + packValue;
		labelConverted.text = $"{packValue * packValueMult}";
		// Index 0 gives height 20 and index 2 gives 48; the icon number is capped at 6, so index 7
		// reuses gold_offer_06.
		arrow.height = 20 + index * 14;
		icon.mainTexture = DLCManager.GetData<Texture>("gold_offer_0" + Math.Min(index + 1, 6));
		SetSelected(value: false);
	}

	public void SetSelected(bool value)
	{
		bottomBg.color = ((!value) ? new Color32(124, 104, 53, byte.MaxValue) : new Color32(223, 180, 77, byte.MaxValue));
		selectionGlow.gameObject.SetActive(value);
	}

	public void OnClick()
	{
		if (onSelect != null)
		{
			onSelect();
		}
	}
}
