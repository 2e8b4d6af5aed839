/*
 * Fills a detailed skills panel for one crew: the active skill with its formatted description,
 * four passive skills, and the faction elite skill. A red indicator marks an elite skill whose
 * crew does not share the faction. SetData must run before any hint method, because those read the
 * stored crew. Each Show*Hint method opens a tooltip for the skill behind one slot.
 */
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class HangarCrewSkillsContainer : MonoBehaviour
{
	public UISprite activeSkillIcon;

	public UISprite fractionSkillIcon;

	public UISprite fractionActivationIndicator;

	public UILabel activeSkillNameLabel;

	public UILabel activeSkillLevelLabel;

	public UILabel fractionSkillNameLabel;

	public UILabel activeSkillDescLabel;

	public UIWidget activeSkillContainer;

	public UIWidget activeSkillWoundLayer;

	public UISprite activeSkillLockIcon;

	public CrewPassiveSkillRenderer passiveSkillRenderer1;

	public CrewPassiveSkillRenderer passiveSkillRenderer2;

	public CrewPassiveSkillRenderer passiveSkillRenderer3;

	public CrewPassiveSkillRenderer passiveSkillRenderer4;

	public UILabel passiveSkillName1Label;

	public UILabel passiveSkillName2Label;

	public UILabel passiveSkillName3Label;

	public UILabel passiveSkillName4Label;

	private List<Skills> skillList;

	private static HintMenu currentHint;

	private UserCrew crew;

	public void SetData(UserCrew crew, bool isSameFraction = false)
	{
		this.crew = crew;
		// Unlearned skills (level 0 or less) are looked up at level 1 so their names exist, and
		// the elite skill is always fetched at level 1. Only the elite result may be null, since
		// the other five are dereferenced directly below.
		Skills activeSkill = Query.instance.GetSkill(crew.skillId2, (crew.skilllvl2 <= 0) ? 1 : crew.skilllvl2);
		Skills passiveSkill1 = Query.instance.GetSkill(crew.skillId1, (crew.skilllvl1 <= 0) ? 1 : crew.skilllvl1);
		Skills passiveSkill2 = Query.instance.GetSkill(crew.skillId3, (crew.skilllvl3 <= 0) ? 1 : crew.skilllvl3);
		Skills passiveSkill3 = Query.instance.GetSkill(crew.skillId4, (crew.skilllvl4 <= 0) ? 1 : crew.skilllvl4);
		Skills passiveSkill4 = Query.instance.GetSkill(crew.skillId5, (crew.skilllvl5 <= 0) ? 1 : crew.skilllvl5);
		Skills eliteSkill = Query.instance.GetSkill(crew.eliteSkillId, 1);
		// Kept in slot order: the active skill, the four passives, then the elite skill.
		skillList = new List<Skills>();
		skillList.Add(activeSkill);
		skillList.Add(passiveSkill1);
		skillList.Add(passiveSkill2);
		skillList.Add(passiveSkill3);
		skillList.Add(passiveSkill4);
		skillList.Add(eliteSkill);
		passiveSkillName1Label.text = Localization.Get("skill_" + passiveSkill1.name);
		passiveSkillName2Label.text = Localization.Get("skill_" + passiveSkill2.name);
		passiveSkillName3Label.text = Localization.Get("skill_" + passiveSkill3.name);
		passiveSkillName4Label.text = Localization.Get("skill_" + passiveSkill4.name);
		activeSkillNameLabel.text = Localization.Get("skill_" + activeSkill.name);
		fractionSkillNameLabel.text = ((eliteSkill == null) ? string.Empty : Localization.Get("skill_" + eliteSkill.name));
		fractionSkillIcon.spriteName = ((eliteSkill == null) ? string.Empty : eliteSkill.name);
		fractionActivationIndicator.color = ((!isSameFraction) ? Color.red : Color.white);
		activeSkillIcon.spriteName = activeSkill.name;
		activeSkillLevelLabel.text = string.Empty + crew.skilllvl2;
		BattleWound battleWound = ((crew.wounds.Count <= 0) ? null : crew.wounds[0]);
		// Only the first wound counts; the passive slots use wound skill indexes 1 to 4, in order.
		passiveSkillRenderer1.SetData(passiveSkill1.name, crew.skilllvl1, false, battleWound != null && battleWound.IsSkillDisabled(1));
		passiveSkillRenderer2.SetData(passiveSkill2.name, crew.skilllvl3, false, battleWound != null && battleWound.IsSkillDisabled(2));
		passiveSkillRenderer3.SetData(passiveSkill3.name, crew.skilllvl4, false, battleWound != null && battleWound.IsSkillDisabled(3));
		passiveSkillRenderer4.SetData(passiveSkill4.name, crew.skilllvl5, false, battleWound != null && battleWound.IsSkillDisabled(4));
		// The description template receives an empty string as {0} and the skill's six values as
		// {1} to {6}.
		activeSkillDescLabel.text = string.Format(Localization.Get("skillDesc_" + activeSkill.name), string.Empty, activeSkill.value1, activeSkill.value2, activeSkill.value3, activeSkill.value4, activeSkill.value5, activeSkill.value6);
		// The container grows with the wrapped description height, plus a fixed margin.
		activeSkillContainer.height = activeSkillDescLabel.height + 70;
		// Only a heavy wound covers the active skill; a locked one is faded and shows a lock icon
		// instead of its level.
		activeSkillWoundLayer.gameObject.SetActive(crew.wounds.Count > 0 && crew.wounds[0].type == WoundType.Heavy);
		activeSkillLockIcon.gameObject.SetActive(crew.skilllvl2 <= 0);
		activeSkillLevelLabel.gameObject.SetActive(crew.skilllvl2 > 0);
		activeSkillIcon.alpha = ((crew.skilllvl2 <= 0) ? 0.3f : 1f);
	}

	public void ShowActiveHint(GameObject point)
	{
		SkillTooltip.Show(crew.skillId2, crew.skilllvl2, point);
	}

	/// <summary>
	/// Hint slots 1 to 4 skip skillId2, the active skill, so they map to skillId1, 3, 4 and 5.
	/// </summary>
	public void Show1Hint(GameObject point)
	{
		SkillTooltip.Show(crew.skillId1, crew.skilllvl1, point);
	}

	public void Show2Hint(GameObject point)
	{
		SkillTooltip.Show(crew.skillId3, crew.skilllvl3, point);
	}

	public void Show3Hint(GameObject point)
	{
		SkillTooltip.Show(crew.skillId4, crew.skilllvl4, point);
	}

	public void Show4Hint(GameObject point)
	{
		SkillTooltip.Show(crew.skillId5, crew.skilllvl5, point);
	}

	public void Show5Hint(GameObject point)
	{
		// The elite tooltip always uses level 1, matching the lookup in SetData.
		SkillTooltip.Show(crew.eliteSkillId, 1, point);
	}
}
