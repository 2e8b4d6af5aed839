/*
 * Fills a clan summary panel from a Clan: logo, name, country, level, tax, join price, power and
 * experience progress toward the next level. SetData stores the clan, and UpdateData can be called
 * again to refresh the panel.
 */
using UnityEngine;

public class ClanStatusContainer : MonoBehaviour
{
	public UILabel labelClanName;

	public UILabel labelClanCountry;

	public UILabel labelClanLevel;

	public UILabel labelClanExperience;

	public UILabel labelClanTaxRate;

	public UILabel labelClanJoinPrice;

	public UILabel labelClanPower;

	public UIProgressBar expProgress;

	public UISprite icon;

	public UISprite moneyIcon;

	private Clan clan;

	public void SetData(Clan clan)
	{
		this.clan = clan;
		UpdateData();
	}

	public void UpdateData()
	{
		icon.spriteName = Clan.GetClanIconByLogoKey(clan.logo);
		labelClanName.text = clan.name;
		labelClanCountry.text = Localization.Get("country." + clan.flag);
		labelClanLevel.text = clan.level.ToString();
		labelClanTaxRate.text = ((clan.tax != 0.0) ? string.Format(Localization.Get("clanProfileMenu.labelTaxValue"), clan.tax) : string.Format(Localization.Get("clanProfileMenu.none")));
		// A join price of 0 reads as free, -1 as invite only, and any other value as the number;
		// the money icon shows only for positive prices.
		labelClanJoinPrice.text = ((clan.join_price != 0) ? ((clan.join_price != -1) ? clan.join_price.ToString() : Localization.Get("clanProfileMenu.invite")) : Localization.Get("clanProfileMenu.free"));
		if (moneyIcon != null)
		{
			moneyIcon.gameObject.SetActive(clan.join_price > 0);
		}
		labelClanExperience.text = ((int)clan.experience).ToString();
		labelClanPower.text = clan.power.ToString();
		// At max level there is no next threshold, so the bar is full and the text is replaced
		// before returning.
		if (ClanService.Instance.IsMaxLevel(clan.level))
		{
			expProgress.value = 1f;
			labelClanExperience.text = Localization.Get("clanProfileMenu.maxLevel");
			return;
		}
		ClanLevel clanLevel = null;
		ClanService.Instance.GetClanLevelSettings(clan.level + 1, out clanLevel);
		int experience = clanLevel.experience;
		labelClanExperience.text = string.Format(Localization.Get("clanProfileMenu.expValue"), (int)clan.experience, experience);
		// Experience is measured against the next level's threshold, e.g. 150 of 600 gives 0.25.
		expProgress.value = (float)clan.experience / (float)experience;
	}
}
