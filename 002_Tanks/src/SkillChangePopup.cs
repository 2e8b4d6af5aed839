using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class SkillChangePopup : UIMenu
{
	public UIGrid itemsGrid;

	public UIWidget skillContainer;

	public GameObject itemPrefab;

	public GameObject activeSkillPrefab;

	public GameObject passiveSkillPrefab;

	private Action onClick;

	public static SkillChangePopup Show(Skills skill, SkillRequirement reqs, Action onClick = null)
	{
		GameObject gameObject = Create<UIRoot, SkillChangePopup>("GUI/popups/officerSchool/SkillChangePopup", Vector4.zero, false);
		SkillChangePopup instance = gameObject.GetComponent<SkillChangePopup>();
		instance.Init(delegate
		{
			instance.SetData(skill, reqs);
		});
		instance.onClick = onClick;
		return instance;
	}

	private void SetData(Skills skill, SkillRequirement reqs)
	{
		GameObject gameObject;
		if (skill.type == Skills.SkillType.Active || skill.type == Skills.SkillType.Auto)
		{
			gameObject = NGUITools.AddChild(skillContainer.gameObject, activeSkillPrefab);
			gameObject.GetComponent<OfficerSchoolActiveSkillRenderer>().SetSkill(skill);
		}
		else
		{
			gameObject = NGUITools.AddChild(skillContainer.gameObject, passiveSkillPrefab);
			gameObject.GetComponent<OfficerSchoolPassiveSkillRenderer>().SetSkill(skill);
		}
		skillContainer.gameObject.BringForwardInParent(gameObject);
		foreach (Bonus requirement in reqs.requirements)
		{
			gameObject = NGUITools.AddChild(itemsGrid.gameObject, itemPrefab);
			gameObject.GetComponent<ItemRenderer>().SetData(requirement.type, requirement.item, requirement.num);
			gameObject.GetComponent<ItemRenderer>().SetSelectable(false);
			gameObject.GetComponent<ItemRenderer>().SetEnabled(false);
			bool shouldBeHidden = !EvolveService.Instance.HasRequirements(Query.instance.CurrentUser, new List<Bonus>
			{
				requirement
			});
			gameObject.GetComponent<ItemRenderer>().ShowLackItems(shouldBeHidden);
			itemsGrid.transform.parent.gameObject.BringForwardInParent(gameObject);
		}
	}

	public void OnClick()
	{
		Close();
		if (onClick != null)
		{
			onClick();
		}
	}
}
