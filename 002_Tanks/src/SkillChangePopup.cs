/*
 * Shows a skill together with the items needed to switch to it, and marks the items the player is
 * missing. Show builds the popup, fills it through Init and stores an optional callback. That
 * callback runs after OnClick has closed the popup.
 */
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
		GameObject go = Create<UIRoot, SkillChangePopup>("GUI/popups/officerSchool/SkillChangePopup", Vector4.zero, false);
		SkillChangePopup instance = go.GetComponent<SkillChangePopup>();
		instance.Init(delegate
		{
			instance.SetData(skill, reqs);
		});
		// onClick is assigned after Init is called. This is fine because SetData does not use it.
		instance.onClick = onClick;
		return instance;
	}

	private void SetData(Skills skill, SkillRequirement reqs)
	{
		GameObject child;
		// Active and Auto skills use the active renderer prefab; every other type uses the passive
		// one.
		if (skill.type == Skills.SkillType.Active || skill.type == Skills.SkillType.Auto)
		{
			child = NGUITools.AddChild(skillContainer.gameObject, activeSkillPrefab);
			child.GetComponent<OfficerSchoolActiveSkillRenderer>().SetSkill(skill);
		}
		else
		{
			child = NGUITools.AddChild(skillContainer.gameObject, passiveSkillPrefab);
			child.GetComponent<OfficerSchoolPassiveSkillRenderer>().SetSkill(skill);
		}
		skillContainer.gameObject.BringForwardInParent(child);
		// Each requirement is shown as a non-selectable, disabled item.
		foreach (Bonus requirement in reqs.requirements)
		{
			child = NGUITools.AddChild(itemsGrid.gameObject, itemPrefab);
			child.GetComponent<ItemRenderer>().SetData(requirement.type, requirement.item, requirement.num);
			child.GetComponent<ItemRenderer>().SetSelectable(false);
			child.GetComponent<ItemRenderer>().SetEnabled(false);
			// Each requirement is checked on its own against the current user. An item is flagged
			// as lacking when the player does not have that single requirement.
			bool shouldBeHidden = !EvolveService.Instance.HasRequirements(Query.instance.CurrentUser, new List<Bonus>
			{
				requirement
			});
			child.GetComponent<ItemRenderer>().ShowLackItems(shouldBeHidden);
			// Brings the new item forward within the grid's parent so it draws above its siblings.
			itemsGrid.transform.parent.gameObject.BringForwardInParent(child);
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
