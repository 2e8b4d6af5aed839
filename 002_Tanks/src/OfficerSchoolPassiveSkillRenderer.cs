/*
 * Draws a compact passive skill card for a crew slot. It shows the level labels with a lock icon
 * for unlearned skills, an arrow and the next level unless the skill is maxed, and the localized
 * description with coloured values in the name label. Unlearned skills use their level 1 record
 * and a dimmed icon.
 */
using UnityEngine;
using Tanks;

public class OfficerSchoolPassiveSkillRenderer : MonoBehaviour {

	public const float PASSIVE_SKILL_MAX_LEVEL = 10f;
	
	public UILabel nameLabel;
	public UILabel currentLevelLabel;
	public UILabel nextLevelLabel;
	public UISprite icon;
	public UIWidget lockIcon;
	public UISprite arrow;
	public UISprite nextLevelContainer;
	public UILabel[] statNames;
	public UILabel[] statValues;
	
	public void SetData(UserCrew crew, int skillIndex, bool isSmallView = false, System.Action<int> onClick = null)
	{
		var skillId = crew.GetSkillIdByIndex( skillIndex );
		var currentLevel = crew.GetSkillLevelByIndex( skillIndex );
		// Level 0 maps to the level 1 record, so the text previews the first level.
		var skill = Query.instance.GetSkill( skillId, currentLevel <= 0 ? 1 : currentLevel );
		var reqInfo = CrewService.Instance.GetSkillRequirement( skillIndex, currentLevel + 1);
		var isMaxUpgraded = CrewService.Instance.IsSkillMaxUpgraded( skillIndex, currentLevel);
		var isNotUpgradable = currentLevel < 1;

		currentLevelLabel.text = currentLevel.ToString();
		// At max level the next-level label repeats the current level, e.g. 5 and 5; otherwise it
		// shows current + 1.
		nextLevelLabel.text = isMaxUpgraded ? currentLevel.ToString() : (currentLevel + 1).ToString();
		currentLevelLabel.gameObject.SetActive(currentLevel > 0);
		lockIcon.gameObject.SetActive(currentLevel <= 0);
		arrow.gameObject.SetActive(!isMaxUpgraded);
		nextLevelContainer.gameObject.SetActive(!isMaxUpgraded);
		
		icon.spriteName = skill.name;
		// The name label holds the description text; {0} gets an empty string and each value
		// carries an NGUI colour tag.
		nameLabel.text = string.Format(Localization.Get( "skillDesc_" + skill.name ),
		                                      string.Empty,
		                                      "[B1D143]" + skill.value1,
		                                      "[B1D143]" + skill.value2,
		                                      "[B1D143]" + skill.value3,
		                                      "[B1D143]" + skill.value4,
		                                      "[B1D143]" + skill.value5,
		                                      "[B1D143]" + skill.value6);

		icon.alpha = currentLevel > 0 ? 1f : 0.3f;
	}
	
	public void OnButtonClick()
	{
		
	}
}
