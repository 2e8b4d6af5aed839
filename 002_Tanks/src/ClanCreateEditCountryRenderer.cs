/*
 * Shows the localized country name for one key and passes that key to the callback given to
 * SetData when clicked.
 */
using UnityEngine;

public class ClanCreateEditCountryRenderer : MonoBehaviour
{
	public UILabel labelCountry;

	private string countryKey;

	private System.Action<string> onClick;

	public void SetData(string countryKey, System.Action<string> onClick = null)
	{
		this.countryKey = countryKey;
		this.onClick = onClick;
		labelCountry.text = Localization.Get("country." + countryKey);
	}

	public void OnBtnClickCountrySelect()
	{
		if (onClick != null)
		{
			onClick(countryKey);
		}
	}
}
