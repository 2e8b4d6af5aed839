/*
 * Builds the level-up panel for an active skill. It reads the crew's current level for the slot,
 * looks up the current and next skill records and the requirement for the next level, and fills
 * the labels, icon, description and a grid of required items. The description shows plain values
 * at max level and current/next pairs otherwise. The button frame turns gold only when the crew
 * level is high enough and the user holds every required item, and red otherwise. OnClick reports
 * the slot index to the optional callback.
 */
using UnityEngine;
using Tanks;
using System.Collections.Generic;
using System;

public class OfficerSchoolActiveSkillLevelUpRenderer : MonoBehaviour
{
	public UILabel currentLevelLabel;
	public UILabel nextLevelLabel;
	public UILabel titleLabel;
	public UISprite icon;
	public UILabel descLabel;
	public UILabel buttonLabel;
	public UISprite lockIcon;
	public UISprite arrow;
	public UISprite nextLevelContainer;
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
		// An unlearned skill (level 0) is described by its level 1 record, so the panel previews
		// what learning it gives.
		var currentSkill = Query.instance.GetSkill( skillId, currentSkillLevel <= 0 ? 1 : currentSkillLevel );
		var isMaxUpgraded = CrewService.Instance.IsSkillMaxUpgraded(index, currentSkillLevel);
		var skillReq = CrewService.Instance.GetSkillRequirement(index, currentSkillLevel + 1);
		// Checks only the crew level; owning the items is checked further down.
		var canUpgrade = isMaxUpgraded ? false : crew.level >= skillReq.crewLevel;
		// At max level the next level equals the current one, so the requirement lookup below
		// reuses the current level.
		var nextLevel = isMaxUpgraded ? currentSkillLevel : currentSkillLevel + 1;
		Skills nextSkill = null;
		if(!isMaxUpgraded)
		{
			nextSkill = Query.instance.GetSkill( skillId, currentSkillLevel + 1 );
		}

		currentLevelLabel.text = currentSkillLevel.ToString();
		nextLevelLabel.text = nextLevel.ToString();
		currentLevelLabel.gameObject.SetActive(currentSkillLevel > 0);
		lockIcon.gameObject.SetActive(currentSkillLevel <= 0);
		arrow.gameObject.SetActive(!isMaxUpgraded);
		nextLevelContainer.gameObject.SetActive(!isMaxUpgraded);

		icon.spriteName = currentSkill.name;
		
		// The first format argument is empty, so the text's {0} slot stays blank and the values
		// fill {1} to {6}. While upgrading, each value is first put through the
		// levelUpActiveSkillFormatter text with its current and next number.
		descLabel.text = isMaxUpgraded ?
			string.Format(Localization.Get( "skillDesc_" + currentSkill.name ),
			string.Empty,
			currentSkill.value1,
			currentSkill.value2,
			currentSkill.value3,
			currentSkill.value4,
			currentSkill.value5,
			currentSkill.value6) :
			string.Format(Localization.Get( "skillDesc_" + currentSkill.name ),
			string.Empty,
			string.Format(Localization.Get("officerSchool.levelUpActiveSkillFormatter"),
			              currentSkill.value1,
			              nextSkill.value1),
			string.Format(Localization.Get("officerSchool.levelUpActiveSkillFormatter"),
			              currentSkill.value2,
			              nextSkill.value2),
			string.Format(Localization.Get("officerSchool.levelUpActiveSkillFormatter"),
			              currentSkill.value3,
			              nextSkill.value3),
			string.Format(Localization.Get("officerSchool.levelUpActiveSkillFormatter"),
			              currentSkill.value4,
			              nextSkill.value4),
			string.Format(Localization.Get("officerSchool.levelUpActiveSkillFormatter"),
			              currentSkill.value5,
			              nextSkill.value5),
			string.Format(Localization.Get("officerSchool.levelUpActiveSkillFormatter"),
			              currentSkill.value6,
			              nextSkill.value6));


		titleLabel.text = Localization.Get( "skill_" + currentSkill.name );
		// Unlearned skills get a dim icon at alpha 0.3.
		icon.alpha = currentSkillLevel > 0 ? 1f : 0.3f;

		// Skill requirements
		int minLevelRequirement = CrewService.Instance.GetSkillRequirement(index, nextLevel).crewLevel;
		// The max-level text comes first, then the crew level requirement, then the improve label.
		buttonLabel.text = isMaxUpgraded ?  Localization.Get( "officerSchool.skillMaxLevel" )
			:  crew.level < minLevelRequirement ? String.Format(Localization.Get( "officerSchool.skillReqLevel" ), minLevelRequirement) : Localization.Get( "IMPROVE" );
		
		// Starts true, so an empty requirement list counts as having all the items.
		bool hasItems = true;
		if(skillReq != null)
		{
			foreach(var req in skillReq.requirements)
			{
				var item = NGUITools.AddChild( itemsGrid.gameObject, itemPrefab );
				item.GetComponent<ItemRenderer>().SetData(req.type, req.item, req.num);
				item.GetComponent<ItemRenderer>().SetSelectable(false);
				item.GetComponent<ItemRenderer>().SetEnabled( false );

				// Each requirement is checked on its own so each item can be marked as lacking
				// separately; hasItems ends true only if every check passes.
				var hasReq = EvolveService.Instance.HasRequirements(Query.instance.CurrentUser, new List<Bonus>{req}, false);
				item.GetComponent<ItemRenderer>().ShowLackItems(!hasReq);
				hasItems &= hasReq;
				
				NGUIToolsExt.BringForwardInParent(itemsGrid.transform.parent.gameObject, item);
			}
		}
		buttonFrame.color = hasItems && canUpgrade ? new Color32(225, 181, 77, 255) : new Color32(241, 53, 47, 255);
	}
	
	public void OnClick()
	{
		if (onClick != null)
		{
			onClick.Invoke(index);
		}
	}
}
