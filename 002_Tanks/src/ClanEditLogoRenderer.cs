/*
 * Shows the clan icon sprite for one logo key and passes that key to the callback given to SetData
 * when clicked.
 */
using UnityEngine;

public class ClanEditLogoRenderer : MonoBehaviour
{
	public UISprite icon;

	private string logoKey;

	private System.Action<string> onClick;

	public void SetData(string logoKey, System.Action<string> onClick = null)
	{
		this.logoKey = logoKey;
		this.onClick = onClick;
		icon.spriteName = Clan.GetClanIconByLogoKey(logoKey);
	}

	public void OnBtnClickSelectLogo()
	{
		if (onClick != null)
		{
			onClick(logoKey);
		}
	}
}
