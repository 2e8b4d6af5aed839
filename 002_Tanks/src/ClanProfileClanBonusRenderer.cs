/*
 * Draws one clan skill upgrade card with the current and next bonus, price, required level,
 * progress and an upgrade button. SetData stores the skill, its level and a click callback, then
 * calls UpdateData. UpdateData fills every widget from the current user and the settings for the
 * next level, and can be called again later to refresh the card. The button passes the skill type
 * back to the callback.
 */
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class ClanProfileClanBonusRenderer : MonoBehaviour
{
	private const int MAX_RANKS = 15;

	public UILabel titleLabel;

	public UILabel labelBonusType;

	public UILabel labelPrice;

	public UILabel labelBonusValue;

	public UILabel levelLabel;

	public UILabel maxLevelLabel;

	public UILabel upgradeLevelLabel;

	public UIWidget disabledButton;

	public UIButton normalButton;

	public UISprite buttonFrame;

	public ProgressBar progressBar;

	public UISprite icon;

	public UISprite moneyIcon;

	public Color normalPriceColor;

	public Color notEnoughPriceColor;

	private Clan.Skills skillType;

	private int level;

	private System.Action<Clan.Skills> onClickSkillUp;

	/// <summary>
	/// Sprite name for each skill; any skill passed to SetData needs an entry here or the icon
	/// lookup in UpdateData throws.
	/// </summary>
	private static Dictionary<Clan.Skills, string> images = new Dictionary<Clan.Skills, string>
	{
		{
			Clan.Skills.CurrentMaterialsCars,
			"maxHP"
		},
		{
			Clan.Skills.CurrentMaterialsHeavy,
			"maxHP"
		},
		{
			Clan.Skills.CurrentMaterialsMiddle,
			"maxHP"
		},
		{
			Clan.Skills.CurrentSuspension,
			"speed"
		},
		{
			Clan.Skills.RechargeCarsLight,
			"reloadDuration"
		},
		{
			Clan.Skills.RechargeOthers,
			"reloadDuration"
		},
		{
			Clan.Skills.SensorSystems,
			"visibilityRadius"
		}
	};

	public void SetData(Clan.Skills skillType, int level, System.Action<Clan.Skills> onClickSkillUp)
	{
		this.skillType = skillType;
		this.level = level;
		this.onClickSkillUp = onClickSkillUp;
		UpdateData();
	}

	public void UpdateData()
	{
		User user = Query.instance.CurrentUser;
		int currentBonus = user.GetCurrentSkillBonus(skillType);
		int nextBonus = user.GetNextSkillBonus(skillType);
		ClanSkillLevel clanSkillLevel = null;
		// No settings for level + 1 means the skill is at its top level, so the card shows the max
		// state with a full bar and no price.
		if (!ClanService.Instance.GetSkillLevelSettings((int)skillType, level + 1, out clanSkillLevel))
		{
			labelPrice.gameObject.SetActive(false);
			moneyIcon.gameObject.SetActive(false);
			labelBonusValue.text = string.Format(Localization.Get("clanProfileMenu.skillBonusValueMax"), currentBonus);
			normalButton.gameObject.SetActive(false);
			disabledButton.gameObject.SetActive(true);
			maxLevelLabel.gameObject.SetActive(true);
			maxLevelLabel.text = Localization.Get("clanProfileMenu.maxLevel");
			levelLabel.gameObject.SetActive(false);
			progressBar.UpdateProgress(1f);
		}
		else
		{
			moneyIcon.gameObject.SetActive(true);
			labelPrice.gameObject.SetActive(true);
			// Prices above 10000 are shown in thousands with integer division, so 25000 becomes
			// "25K" and 10500 becomes "10K".
			labelPrice.text = ((clanSkillLevel.money <= 10000) ? clanSkillLevel.money.ToString() : (clanSkillLevel.money / 1000 + "K"));
			Color color = (labelPrice.color = ((clanSkillLevel.money <= user.GetMoney()) ? normalPriceColor : notEnoughPriceColor));
			buttonFrame.color = color;
			// The live button shows only once the user's level reaches the required level, and it
			// is enabled only when the user can pay; otherwise the disabled widget takes its
			// place.
			normalButton.gameObject.SetActive(user.level >= clanSkillLevel.clanLevel);
			normalButton.isEnabled = clanSkillLevel.money <= user.GetMoney();
			disabledButton.gameObject.SetActive(user.level < clanSkillLevel.clanLevel);
			maxLevelLabel.gameObject.SetActive(false);
			levelLabel.gameObject.SetActive(true);
			levelLabel.text = string.Format(Localization.Get("clanProfileMenu.labelLevelValue"), clanSkillLevel.clanLevel);
			upgradeLevelLabel.text = Localization.Get("clanProfileMenu.upgrade");
			labelBonusValue.text = string.Format(Localization.Get("clanProfileMenu.skillBonusValueNormal"), currentBonus, nextBonus);
			// 0.0666666627 is about 1/15, so level 3 gives a bar at 0.2 and level 15 fills it.
			progressBar.UpdateProgress(0.0666666627f * (float)level);
		}
		icon.spriteName = images[skillType];
		// The enum name is appended to the key, so SensorSystems reads
		// "clanSkill.titleSensorSystems".
		titleLabel.text = Localization.Get("clanSkill.title" + skillType);
		labelBonusType.text = Localization.Get("clanSkill.desc" + skillType);
	}

	public void OnBtnClickSkillUp()
	{
		if (onClickSkillUp != null)
		{
			onClickSkillUp(skillType);
		}
	}

	public Clan.Skills GetSkillType()
	{
		return skillType;
	}
}
