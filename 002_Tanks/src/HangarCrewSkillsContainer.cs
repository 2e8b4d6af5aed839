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
		Skills skill = Query.instance.GetSkill(crew.skillId2, (crew.skilllvl2 <= 0) ? 1 : crew.skilllvl2);
		Skills skill2 = Query.instance.GetSkill(crew.skillId1, (crew.skilllvl1 <= 0) ? 1 : crew.skilllvl1);
		Skills skill3 = Query.instance.GetSkill(crew.skillId3, (crew.skilllvl3 <= 0) ? 1 : crew.skilllvl3);
		Skills skill4 = Query.instance.GetSkill(crew.skillId4, (crew.skilllvl4 <= 0) ? 1 : crew.skilllvl4);
		Skills skill5 = Query.instance.GetSkill(crew.skillId5, (crew.skilllvl5 <= 0) ? 1 : crew.skilllvl5);
		Skills skill6 = Query.instance.GetSkill(crew.eliteSkillId, 1);
		skillList = new List<Skills>();
		skillList.Add(skill);
		skillList.Add(skill2);
		skillList.Add(skill3);
		skillList.Add(skill4);
		skillList.Add(skill5);
		skillList.Add(skill6);
		passiveSkillName1Label.text = Localization.Get("skill_" + skill2.name);
		passiveSkillName2Label.text = Localization.Get("skill_" + skill3.name);
		passiveSkillName3Label.text = Localization.Get("skill_" + skill4.name);
		passiveSkillName4Label.text = Localization.Get("skill_" + skill5.name);
		activeSkillNameLabel.text = Localization.Get("skill_" + skill.name);
		fractionSkillNameLabel.text = ((skill6 == null) ? string.Empty : Localization.Get("skill_" + skill6.name));
		fractionSkillIcon.spriteName = ((skill6 == null) ? string.Empty : skill6.name);
		fractionActivationIndicator.color = ((!isSameFraction) ? Color.red : Color.white);
		activeSkillIcon.spriteName = skill.name;
		activeSkillLevelLabel.text = string.Empty + crew.skilllvl2;
		BattleWound battleWound = ((crew.wounds.Count <= 0) ? null : crew.wounds[0]);
		passiveSkillRenderer1.SetData(skill2.name, crew.skilllvl1, false, battleWound != null && battleWound.IsSkillDisabled(1));
		passiveSkillRenderer2.SetData(skill3.name, crew.skilllvl3, false, battleWound != null && battleWound.IsSkillDisabled(2));
		passiveSkillRenderer3.SetData(skill4.name, crew.skilllvl4, false, battleWound != null && battleWound.IsSkillDisabled(3));
		passiveSkillRenderer4.SetData(skill5.name, crew.skilllvl5, false, battleWound != null && battleWound.IsSkillDisabled(4));
		activeSkillDescLabel.text = string.Format(Localization.Get("skillDesc_" + skill.name), string.Empty, skill.value1, skill.value2, skill.value3, skill.value4, skill.value5, skill.value6);
		activeSkillContainer.height = activeSkillDescLabel.height + 70;
		activeSkillWoundLayer.gameObject.SetActive(crew.wounds.Count > 0 && crew.wounds[0].type == WoundType.Heavy);
		activeSkillLockIcon.gameObject.SetActive(crew.skilllvl2 <= 0);
		activeSkillLevelLabel.gameObject.SetActive(crew.skilllvl2 > 0);
		activeSkillIcon.alpha = ((crew.skilllvl2 <= 0) ? 0.3f : 1f);
	}

	public void ShowActiveHint(GameObject point)
	{
		SkillTooltip.Show(crew.skillId2, crew.skilllvl2, point);
	}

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
		SkillTooltip.Show(crew.eliteSkillId, 1, point);
	}
}
