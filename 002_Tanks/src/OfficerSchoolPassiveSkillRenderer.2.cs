/*
 * Draws one passive crew skill card: icon, level, up to two stat lines, and an action button with
 * a requirement label. It has three fill modes. SetData shows a crew's own skill with its upgrade
 * state. SetSkillForChange shows a candidate replacement skill with a "CHANGE" label. SetSkill
 * shows a read-only card for tooltips and popups. The first two store skillIndex and a click
 * callback, which OnButtonClick passes back to the caller.
 */
using System;
using Tanks;
using TouchScript;
using UnityEngine;

public class OfficerSchoolPassiveSkillRenderer : MonoBehaviour
{
	public UILabel nameLabel;

	public UILabel levelLabel;

	public UISprite icon;

	public UIWidget lockIcon;

	public UIWidget woundLock;

	public UILabel[] statNames;

	public UILabel[] statValues;

	public UISprite inactiveButton;

	public UISprite activeButton;

	public UILabel topLevelReqLabel;

	public UILabel buttonLevelReqLabel;

	public const float PASSIVE_SKILL_MAX_LEVEL = 10f;

	private int skillIndex;

	private Action<int> onClick;

	/// <summary>
	/// isSmallView controls only the top requirement label. The bottom button label is always
	/// filled.
	/// </summary>
	public void SetData(UserCrew crew, int skillIndex, bool isSmallView = false, Action<int> onClick = null)
	{
		this.onClick = onClick;
		this.skillIndex = skillIndex;
		int skillLevelByIndex = crew.GetSkillLevelByIndex(skillIndex);
		bool isMaxLevel = CrewService.Instance.IsSkillMaxUpgraded(skillIndex, skillLevelByIndex);
		// Level 0 or below counts as locked: the lock icon replaces the level number and the icon
		// is drawn at 30% alpha.
		bool isLocked = skillLevelByIndex < 1;
		// Upgrading needs the skill below its maximum and the crew level at or above the
		// requirement for the next skill level. Example: skill level 3, crew level 10, and level 4
		// requiring crew level 12 gives canImprove false. The label then shows the level-12
		// requirement.
		bool canImprove = !isMaxLevel && crew.level >= CrewService.Instance.GetSkillRequirement(skillIndex, skillLevelByIndex + 1).crewLevel;
		levelLabel.text = skillLevelByIndex.ToString();
		levelLabel.gameObject.SetActive(!isLocked);
		lockIcon.gameObject.SetActive(isLocked);
		Skills skillByIndex = crew.GetSkillByIndex(skillIndex);
		icon.spriteName = skillByIndex.name;
		nameLabel.text = Localization.Get("skill_" + skillByIndex.name);
		// Only the crew's first wound is checked for disabling this skill.
		woundLock.gameObject.SetActive(crew.wounds.Count > 0 && crew.wounds[0].IsSkillDisabled(skillIndex));
		// Skill index 6 gets a gold tint (212, 180, 97). Every other index is drawn untinted
		// white.
		icon.color = (skillIndex != 6) ? new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue) : new Color32(212, 180, 97, byte.MaxValue);
		icon.alpha = ((skillLevelByIndex <= 0) ? 0.3f : 1f);
		// A stat row is visible only when its parameter type is not None.
		statNames[0].gameObject.SetActive(skillByIndex.param1 != Skills.ParamType.None);
		statNames[1].gameObject.SetActive(skillByIndex.param2 != Skills.ParamType.None);
		statValues[0].gameObject.SetActive(skillByIndex.param1 != Skills.ParamType.None);
		statValues[1].gameObject.SetActive(skillByIndex.param2 != Skills.ParamType.None);
		if (skillByIndex.param1 != 0)
		{
			statNames[0].text = Localization.Get("skillParam_" + skillByIndex.param1);
			// Non-negative values get a plus sign, so 5 shows "+5" while -3 shows "-3".
			statValues[0].text = ((!(skillByIndex.value1 >= 0.0)) ? skillByIndex.value1.ToString() : ("+" + skillByIndex.value1));
		}
		if (skillByIndex.param2 != 0)
		{
			statNames[1].text = Localization.Get("skillParam_" + skillByIndex.param2);
			statValues[1].text = ((!(skillByIndex.value2 >= 0.0)) ? skillByIndex.value2.ToString() : ("+" + skillByIndex.value2));
		}
		activeButton.gameObject.SetActive(canImprove);
		inactiveButton.gameObject.SetActive(!canImprove);
		// Both labels share the same text. At max level it is the max-level string; when an
		// upgrade is possible it is "IMPROVE"; otherwise it is the crew level needed for the next
		// skill level.
		topLevelReqLabel.text = buttonLevelReqLabel.text = ((!isMaxLevel) ? ((!canImprove) ? string.Format(Localization.Get("officerSchool.skillReqLevel"), CrewService.Instance.GetSkillRequirement(skillIndex, skillLevelByIndex + 1).crewLevel) : Localization.Get("IMPROVE")) : Localization.Get("officerSchool.skillMaxLevel"));
		topLevelReqLabel.gameObject.SetActive(isSmallView);
	}

	/// <summary>
	/// The icon colour is left as it is. Only the inactive button is shown, labelled "CHANGE", and
	/// no requirement is shown.
	/// </summary>
	public void SetSkillForChange(Skills skill, int skillIndex, Action<int> onClick = null)
	{
		this.onClick = onClick;
		this.skillIndex = skillIndex;
		woundLock.gameObject.SetActive(false);
		levelLabel.text = skill.lvl.ToString();
		levelLabel.gameObject.SetActive(skill.lvl > 0);
		lockIcon.gameObject.SetActive(skill.lvl <= 0);
		icon.spriteName = skill.name;
		statNames[0].gameObject.SetActive(skill.param1 != Skills.ParamType.None);
		statNames[1].gameObject.SetActive(skill.param2 != Skills.ParamType.None);
		statValues[0].gameObject.SetActive(skill.param1 != Skills.ParamType.None);
		statValues[1].gameObject.SetActive(skill.param2 != Skills.ParamType.None);
		if (skill.param1 != 0)
		{
			statNames[0].text = Localization.Get("skillParam_" + skill.param1);
			statValues[0].text = ((!(skill.value1 >= 0.0)) ? skill.value1.ToString() : ("+" + skill.value1));
		}
		if (skill.param2 != 0)
		{
			statNames[1].text = Localization.Get("skillParam_" + skill.param2);
			statValues[1].text = ((!(skill.value2 >= 0.0)) ? skill.value2.ToString() : ("+" + skill.value2));
		}
		nameLabel.text = Localization.Get("skill_" + skill.name);
		icon.alpha = ((skill.lvl <= 0) ? 0.3f : 1f);
		activeButton.gameObject.SetActive(false);
		inactiveButton.gameObject.SetActive(true);
		topLevelReqLabel.gameObject.SetActive(false);
		buttonLevelReqLabel.text = Localization.Get("CHANGE");
	}

	/// <summary>
	/// skillIndex and onClick are not changed here. The gold tint below uses whatever skillIndex an
	/// earlier SetData or SetSkillForChange stored, which is 0 on a fresh renderer.
	/// </summary>
	public void SetSkill(Skills skill)
	{
		int lvl = skill.lvl;
		levelLabel.text = lvl.ToString();
		levelLabel.gameObject.SetActive(lvl > 0);
		lockIcon.gameObject.SetActive(lvl <= 0);
		icon.spriteName = skill.name;
		nameLabel.text = Localization.Get("skill_" + skill.name);
		woundLock.gameObject.SetActive(false);
		icon.color = ((skillIndex != 6) ? new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue) : new Color32(212, 180, 97, byte.MaxValue));
		icon.alpha = ((lvl <= 0) ? 0.3f : 1f);
		statNames[0].gameObject.SetActive(skill.param1 != Skills.ParamType.None);
		statNames[1].gameObject.SetActive(skill.param2 != Skills.ParamType.None);
		statValues[0].gameObject.SetActive(skill.param1 != Skills.ParamType.None);
		statValues[1].gameObject.SetActive(skill.param2 != Skills.ParamType.None);
		if (skill.param1 != 0)
		{
			statNames[0].text = Localization.Get("skillParam_" + skill.param1);
			statValues[0].text = ((!(skill.value1 >= 0.0)) ? skill.value1.ToString() : ("+" + skill.value1));
		}
		if (skill.param2 != 0)
		{
			statNames[1].text = Localization.Get("skillParam_" + skill.param2);
			statValues[1].text = ((!(skill.value2 >= 0.0)) ? skill.value2.ToString() : ("+" + skill.value2));
		}
		activeButton.gameObject.SetActive(false);
		inactiveButton.gameObject.SetActive(false);
		topLevelReqLabel.gameObject.SetActive(false);
		// Both buttons are hidden and the card is forced to a fixed width of 434.
		GetComponent<UIWidget>().width = 434;
	}

	public void OnButtonClick()
	{
		// If no callback was given, a click does nothing.
		if (onClick != null)
		{
			onClick(skillIndex);
		}
	}
}
