/*
 * Draws an active skill card in three modes. SetCurrentSkill shows a crew's skill slot with its
 * level, a wound overlay and an upgrade button; the button state and requirement text come from
 * the crew level and the next level's requirement. SetSkillForChange shows a candidate skill with
 * a change button. SetSkill shows a bare skill record with no buttons at a fixed width.
 * OnButtonClick reports the slot index stored by the first two modes to the optional callback.
 */
using UnityEngine;
using Tanks;

public class OfficerSchoolActiveSkillRenderer : MonoBehaviour {

	public const float ACTIVE_SKILL_MAX_LEVEL = 10f;

	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel descLabel;
	public UISprite icon;
	public UIWidget woundLayer;
	public UISprite lockIcon;
	
	public UISprite inactiveButton;
	public UISprite activeButton;
	
	public UILabel topLevelReqLabel;
	public UILabel buttonLevelReqLabel;
	
	public UILabel inactiveButtonLabel;
	
	private System.Action<int> onClick;
	/// <summary>
	/// Slot index reported on click; SetSkill reads it for its max-level check but does not set it,
	/// so it keeps the value from the last SetCurrentSkill or SetSkillForChange call.
	/// </summary>
	private int skillIndex;
	
	/// <summary>
	/// isSmallView also shows the requirement text at the top, not only on the button.
	/// </summary>
	public void SetCurrentSkill(UserCrew crew, int skillIndex, bool isSmallView = false, System.Action<int> onClick = null)
	{
		this.onClick = onClick;
		this.skillIndex = skillIndex;
		var level = crew.GetSkillLevelByIndex( skillIndex );
		var isMaxUpgraded = CrewService.Instance.IsSkillMaxUpgraded(skillIndex, level);
		// A skill below level 1 is not learned yet, so the lock icon replaces the level number.
		var isNotUpgradable = level < 1;
		// An upgrade is possible when the skill is not maxed and the crew level reaches the
		// requirement for level + 1. Example: at skill level 3, if level 4 needs crew level 15, a
		// crew at level 15 can upgrade.
		var canUpgrade = isMaxUpgraded ? false : crew.level >= CrewService.Instance.GetSkillRequirement(skillIndex, level + 1).crewLevel;
		
		levelLabel.text = level.ToString();
		levelLabel.gameObject.SetActive(!isNotUpgradable);
		lockIcon.gameObject.SetActive(isNotUpgradable);
		
		var skill = crew.GetSkillByIndex( skillIndex );
		icon.spriteName = skill.name;
		
		// The [B1D143] prefix is an NGUI colour tag that tints each value; {0} receives an empty
		// string.
		descLabel.text = string.Format(Localization.Get( "skillDesc_" + skill.name ),
		                               string.Empty,
		                               "[B1D143]" + skill.value1,
		                               "[B1D143]" + skill.value2,
		                               "[B1D143]" + skill.value3,
		                               "[B1D143]" + skill.value4,
		                               "[B1D143]" + skill.value5,
		                               "[B1D143]" + skill.value6 );
		nameLabel.text = Localization.Get( "skill_" + skill.name );
		
		// The wound overlay appears only when the first wound is heavy.
		woundLayer.gameObject.SetActive( crew.wounds.Count > 0 && crew.wounds[0].type == WoundType.Heavy );
		icon.alpha = level > 0 ? 1f : 0.3f;
		
		activeButton.gameObject.SetActive(canUpgrade);
		inactiveButton.gameObject.SetActive( !canUpgrade );
		
		// Both requirement labels get the same text; the top one is visible only in small view.
		topLevelReqLabel.text = buttonLevelReqLabel.text
			= isMaxUpgraded ? Localization.Get( "officerSchool.skillMaxLevel" ) :
			string.Format(Localization.Get("officerSchool.skillReqLevel"), CrewService.Instance.GetSkillRequirement(skillIndex, level + 1).crewLevel);

		topLevelReqLabel.gameObject.SetActive(isSmallView);
	}

	/// <summary>
	/// Values are shown without colour tags, and the button always reads CHANGE in the inactive
	/// style.
	/// </summary>
	public void SetSkillForChange(Skills skill, int skillIndex, System.Action<int> onClick = null)
	{
		this.onClick = onClick;
		this.skillIndex = skillIndex;
		levelLabel.text = skill.lvl.ToString();
		levelLabel.gameObject.SetActive(skill.lvl > 0);
		lockIcon.gameObject.SetActive(skill.lvl <= 0);

		icon.spriteName = skill.name;
		
		descLabel.text = string.Format(Localization.Get( "skillDesc_" + skill.name ),
		                               string.Empty,
		                               skill.value1,
		                               skill.value2,
		                               skill.value3,
		                               skill.value4,
		                               skill.value5,
		                               skill.value6 );
		nameLabel.text = Localization.Get( "skill_" + skill.name );
		
		// A candidate skill shows no wound overlay and no upgrade state.
		woundLayer.gameObject.SetActive( false );
		icon.alpha = skill.lvl > 0 ? 1f : 0.3f;
		
		activeButton.gameObject.SetActive( false );
		inactiveButton.gameObject.SetActive( true );

		topLevelReqLabel.gameObject.SetActive(false);
		buttonLevelReqLabel.text = Localization.Get("CHANGE");
	}

	public void SetSkill(Skills skill)
	{
		var level = skill.lvl;
		var isMaxUpgraded = CrewService.Instance.IsSkillMaxUpgraded(skillIndex, level);
		var isNotUpgradable = level < 1;
		
		levelLabel.text = level.ToString();
		levelLabel.gameObject.SetActive(!isNotUpgradable);
		lockIcon.gameObject.SetActive(isNotUpgradable);
		icon.spriteName = skill.name;
		
		descLabel.text = string.Format(Localization.Get( "skillDesc_" + skill.name ),
		                               string.Empty,
		                               "[B1D143]" + skill.value1,
		                               "[B1D143]" + skill.value2,
		                               "[B1D143]" + skill.value3,
		                               "[B1D143]" + skill.value4,
		                               "[B1D143]" + skill.value5,
		                               "[B1D143]" + skill.value6 );
		nameLabel.text = Localization.Get( "skill_" + skill.name );
		
		woundLayer.gameObject.SetActive( false );
		icon.alpha = level > 0 ? 1f : 0.3f;
		
		activeButton.gameObject.SetActive( false );
		inactiveButton.gameObject.SetActive(false);
		topLevelReqLabel.gameObject.SetActive(false);

		this.GetComponent<UIWidget>().width = 434;
	}
	
	/// <summary>
	/// Does nothing when no callback was given.
	/// </summary>
	public void OnButtonClick()
	{
		if (onClick != null)
		{
			onClick.Invoke(skillIndex);
		}
	}
}
