/*
 * Builds the level-up panel for a passive skill. It resolves the current and next skill records
 * and the requirement for the next level. The required-item grid and the button colour are filled
 * only while an upgrade remains; then it sets the level labels, the name position and up to two
 * stat rows. The first stat shows current and next values while upgrading, and the second always
 * shows only the current value. The button is disabled at max level, and a click reports the slot
 * index to the optional callback.
 */
using UnityEngine;
using Tanks;
using System.Collections.Generic;
using System;
public class OfficerSchoolPassiveSkillLevelUpRenderer : MonoBehaviour
{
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
	
	// Requirements
	public UILabel buttonLabel;
	public UIGrid itemsGrid;
	public UISprite buttonFrame;
	public UIButton button;
	
	public GameObject itemPrefab;
	
	private int index;
	private Action<int> onClick;
	
	public void SetData(UserCrew crew, int index, Action<int> onClick = null)
	{
		this.index = index;
		this.onClick = onClick;
		var skillId = crew.GetSkillIdByIndex( index );
		var currentSkillLevel = crew.GetSkillLevelByIndex( index );
		// An unlearned skill (level 0) is described by its level 1 record.
		var currentSkill = Query.instance.GetSkill( skillId, currentSkillLevel <= 0 ? 1 : currentSkillLevel );
		var isMaxUpgraded = CrewService.Instance.IsSkillMaxUpgraded(index, currentSkillLevel);
		var skillReq = CrewService.Instance.GetSkillRequirement(index, currentSkillLevel + 1);
		// Only the crew level counts here; owning the items is tracked separately in hasItems.
		var canUpgrade = isMaxUpgraded ? false : crew.level >= skillReq.crewLevel;
		var nextLevel = isMaxUpgraded ? currentSkillLevel : currentSkillLevel + 1;
		
		Skills nextSkill = null;
		// Items and the button colour are set only while an upgrade remains; at max level the grid
		// and frame keep what they already had.
		if(!isMaxUpgraded)
		{
			nextSkill = Query.instance.GetSkill( skillId, currentSkillLevel + 1 );

			// Starts true, so a requirement with no items leaves the frame gold if the crew level
			// is high enough.
			bool hasItems = true;
			foreach(var req in skillReq.requirements)
			{
				var item = NGUITools.AddChild( itemsGrid.gameObject, itemPrefab );
				item.GetComponent<ItemRenderer>().SetData(req.type, req.item, req.num);
				item.GetComponent<ItemRenderer>().SetSelectable(false);
				item.GetComponent<ItemRenderer>().SetEnabled( false );
				// Checked one requirement at a time so each item can show its own lack marker.
				var hasReq = EvolveService.Instance.HasRequirements(Query.instance.CurrentUser, new List<Bonus>{req}, false);
				item.GetComponent<ItemRenderer>().ShowLackItems(!hasReq);
				hasItems &= hasReq;

				NGUIToolsExt.BringForwardInParent(itemsGrid.transform.parent.gameObject, item);
			}
			buttonFrame.color = hasItems && canUpgrade ? new Color32(225, 181, 77, 255) : new Color32(241, 53, 47, 255);
		}
		
		nextLevelLabel.text = nextLevel.ToString();
		currentLevelLabel.text = currentSkillLevel.ToString();
		currentLevelLabel.gameObject.SetActive(currentSkillLevel > 0);
		lockIcon.gameObject.SetActive(currentSkillLevel <= 0);
		arrow.gameObject.SetActive(!isMaxUpgraded);
		nextLevelContainer.gameObject.SetActive(!isMaxUpgraded);
		
		icon.spriteName = currentSkill.name;
		nameLabel.text = Localization.Get( "skill_" + currentSkill.name );
		// The name sits at x 36 when the arrow and next-level box are hidden at max level, and at
		// x 89 otherwise.
		nameLabel.transform.localPosition = new Vector3(isMaxUpgraded ? 36 : 89, nameLabel.transform.localPosition.y, 0);

		icon.alpha = currentSkillLevel > 0 ? 1f : 0.3f;
		
		// Skill requirements
		int minLevelRequirement = CrewService.Instance.GetSkillRequirement(index, nextLevel).crewLevel;
		buttonLabel.text = isMaxUpgraded ?  Localization.Get( "officerSchool.skillMaxLevel" )
			:  crew.level < minLevelRequirement ? String.Format(Localization.Get( "officerSchool.skillReqLevel" ), minLevelRequirement) : Localization.Get( "IMPROVE" );
		// Stat rows appear only for params other than None; statNames and statValues need at least
		// two entries each.
		statNames[0].gameObject.SetActive( currentSkill.param1 != Skills.ParamType.None );
		statNames[1].gameObject.SetActive( currentSkill.param2 != Skills.ParamType.None );
		
		statValues[0].gameObject.SetActive( currentSkill.param1 != Skills.ParamType.None );
		statValues[1].gameObject.SetActive( currentSkill.param2 != Skills.ParamType.None );
		
		if(currentSkill.param1 != Skills.ParamType.None)
		{
			statNames[0].text = Localization.Get( "skillParam_" + currentSkill.param1 );
			// Non-negative values get a + sign, so 5 shows as +5 and -3 as -3. While upgrading,
			// both numbers go through the levelUpPassiveSkillFormatter text, e.g. +5 and +7.
			statValues[0].text = isMaxUpgraded ? currentSkill.value1 < 0 ? currentSkill.value1.ToString() : "+" + currentSkill.value1
				: string.Format(Localization.Get("officerSchool.levelUpPassiveSkillFormatter"), currentSkill.value1 < 0 ? currentSkill.value1.ToString() : "+" + currentSkill.value1,
				                nextSkill.value1 < 0 ? nextSkill.value1.ToString() : "+" + nextSkill.value1);
		}
		if(currentSkill.param2 != Skills.ParamType.None)
		{
			statNames[1].text = Localization.Get( "skillParam_" + currentSkill.param2 );
			// The second stat shows only the current value, even when an upgrade is available.
			statValues[1].text = currentSkill.value2 < 0 ? currentSkill.value2.ToString() : "+" + currentSkill.value2;
		}


		// Requirements
		button.isEnabled = !isMaxUpgraded;
		buttonLabel.text = isMaxUpgraded ?  Localization.Get( "officerSchool.skillMaxLevel" ) :  crew.level < minLevelRequirement ? String.Format(Localization.Get( "officerSchool.skillReqLevel" ), minLevelRequirement) : Localization.Get( "IMPROVE" );
	}
	
	/// <summary>
	/// Does nothing when no callback was given.
	/// </summary>
	public void OnButtonClick()
	{
		if (onClick != null)
		{
			onClick.Invoke(index);
		}
	}
}
