/*
 * Renders one skill slot in the academy grid. SetData caches a crew member's skill and the crew
 * level needed for its next upgrade, and UpdateData then picks a visual state by comparing that
 * requirement with the crew level. The states are normal, skill locked, upgrade locked and
 * disabled. Each Show* method sets which child widgets are visible, their tint colours and whether
 * the collider takes clicks. TryShowUnlocked shows the unlocked look when a new crew level crosses
 * the requirement, and otherwise falls back to UpdateData. A click reports the slot index, not the
 * skill, through the stored callback.
 */
using System;
using UnityEngine;
using Tanks;

public class AcademySkillRenderer : MonoBehaviour
{
	public UILabel unlockLevelLabel;
	public UILabel levelLabel;
	public UISprite skillIcon;
	public UIWidget unlockContainer;
	public UISprite frame;
	public UISprite unlockContainerBg;
	public UISprite unlockContainerIcon;
	public UISprite levelContainerFrame;
	public UISprite levelContainerBg;

	/// <summary>
	/// Callback supplied by SetData; OnClick passes it the slot index, so the receiver must map the
	/// index back to the crew's skill.
	/// </summary>
	private Action<int> onClick;
	private int index;
	private UserCrew crew;
	private int level;
	private Skills skill;
	/// <summary>
	/// Crew level needed for the next upgrade of this skill: 0 when the skill is at its maximum, or
	/// the skill's max level when no requirement entry exists for the next level.
	/// </summary>
	private int levelReq;
	private int maxLevel;
	
	/// <summary>
	/// Caches the crew's skill at this index and works out levelReq but changes no widget;
	/// UpdateData must be called afterwards to draw the slot.
	/// </summary>
	public void SetData(UserCrew crew, int index, Action<int> onClick)
	{
		this.crew = crew;
		this.index = index;
		this.onClick = onClick;
		this.level = crew.GetSkillLevelByIndex( index );
		this.skill = crew.GetSkillByIndex( index );
		// A missing skill gets a max level of 0.
		this.maxLevel = skill == null ? 0 : Query.instance.GetMaxSkillLevel(skill.skillId);
		
		// Looks up what level + 1 needs. Example: at level 3 of 5 the entry for level 4 is
		// fetched, and if it asks for crew level 12, levelReq becomes 12.
		var reqInfo = CrewService.Instance.GetSkillRequirement( index, level + 1 );
		if(reqInfo == null)
		{
			levelReq = maxLevel;
		}
		else
		{
			// Если развит, то требование 0
			levelReq = (level == maxLevel) ? 0 : reqInfo.crewLevel;
		}
	}
	
	/// <summary>
	/// Draws a bare skill record from its own lvl field without crew data and leaves the crew-based
	/// fields untouched; a null skill gets the disabled look.
	/// </summary>
	public void SetData(Skills skill, int index, Action<int> onClick)
	{
		this.index = index;
		this.onClick = onClick;
		this.maxLevel = skill == null ? 0 : Query.instance.GetMaxSkillLevel(skill.skillId);
		
		if (skill == null)
		{
			ShowDisabled();
			return;
		}
		
		// Shown as current/max, e.g. 2/5.
		levelLabel.text = skill.lvl + "/" + maxLevel;
		skillIcon.spriteName = skill.name;
		
		ShowNormal();
	}
	
	/// <summary>
	/// A maxed skill, or a crew that already meets levelReq, shows as normal. Otherwise a skill at
	/// level 0 shows as locked and a learned one as upgrade-locked. Example: level 2 of 5, levelReq
	/// 10 and crew level 7 give upgrade-locked.
	/// </summary>
	public void UpdateData()
	{
		if (skill != null)
		{
			levelLabel.text = level + "/" + maxLevel;
			skillIcon.spriteName = skill.name;
			
			if (level == maxLevel || crew.level >= levelReq)
			{
				ShowNormal();
			}
			else if (level <= 0)
			{
				ShowSkillLocked();
			}
			else
			{
				ShowUpgradeLocked();
			}
			// The requirement text is written in every branch; only the two locked states show its
			// container.
			unlockLevelLabel.text = string.Format(Localization.Get("officerSchool.skillReqLevel"), levelReq);
		}
		else
		{
			this.levelReq = 0;
			ShowDisabled();
		}
	}

	/// <summary>
	/// Drives the UIToggle on the same GameObject, so this object needs that component.
	/// </summary>
	public void SetSelected( bool value )
	{
		GetComponent<UIToggle>().value = value;
	}
	
	/// <summary>
	/// Empty slot: hides the icon, level and unlock hint, greys the frame and disables the collider
	/// so it cannot be clicked.
	/// </summary>
	public void ShowDisabled()
	{
		unlockContainer.gameObject.SetActive(false);
		skillIcon.gameObject.SetActive(false);
		levelLabel.gameObject.SetActive(false);

		frame.color = new Color32(136, 136, 135, 255);
		levelContainerFrame.color = new Color32(123, 123, 123, 255);
		levelContainerBg.color = new Color32(57, 57, 57, 255);
		
		collider.enabled = false;
	}
	
	/// <summary>
	/// Skill not learned yet: the icon is at half alpha, the level is hidden and the grey hint
	/// shows the required crew level; the slot stays clickable.
	/// </summary>
	public void ShowSkillLocked()
	{
		unlockContainer.gameObject.SetActive(true);
		skillIcon.gameObject.SetActive(true);
		levelLabel.gameObject.SetActive(true);
		unlockLevelLabel.color = new Color32(174, 174, 174, 255);
		levelLabel.gameObject.SetActive(false);
		
		skillIcon.alpha = 0.5f;

		frame.color = new Color32(136, 136, 135, 255);
		unlockContainerBg.color = new Color32(93, 93, 92, 255);
		unlockContainerIcon.color = new Color32(174, 174, 174, 255);
		levelContainerFrame.color = new Color32(123, 123, 123, 255);
		levelContainerBg.color = new Color32(57, 57, 57, 255);
		
		collider.enabled = true;
	}

	/// <summary>
	/// Skill learned, but the next upgrade needs a higher crew level: the level label stays visible
	/// and a yellow-green palette is used.
	/// </summary>
	public void ShowUpgradeLocked()
	{
		unlockContainer.gameObject.SetActive(true);
		skillIcon.gameObject.SetActive(true);
		levelLabel.gameObject.SetActive(true);
		unlockLevelLabel.color = new Color32(65, 67, 46, 255);
		levelLabel.gameObject.SetActive(true);
		skillIcon.alpha = 0.5f;

		frame.color = new Color32(203, 210, 119, 255);
		levelContainerFrame.color = new Color32(191, 196, 125, 255);
		levelContainerBg.color = new Color32(78, 80, 55, 255);
		unlockContainerBg.color = new Color32(132, 137, 77, 255);
		unlockContainerIcon.color = new Color32(65, 67, 46, 255);
		levelLabel.color = new Color32(188, 201, 152, 255);
		
		collider.enabled = true;
	}

	/// <summary>
	/// Available skill: the unlock hint is hidden and the icon is at full alpha.
	/// </summary>
	public void ShowNormal()
	{
		unlockContainer.gameObject.SetActive(false);
		skillIcon.gameObject.SetActive(true);
		levelLabel.gameObject.SetActive(true);
		skillIcon.alpha = 1f;

		frame.color = new Color32(203, 210, 119, 255);
		levelContainerFrame.color = new Color32(191, 196, 125, 255);
		levelContainerBg.color = new Color32(78, 80, 55, 255);
		levelLabel.color = new Color32(188, 201, 152, 255);
		
		collider.enabled = true;
	}
	
	/// <summary>
	/// Changes only the hint, icon alpha, background and frame; the icon, the level label and the
	/// collider keep whatever the previous state set.
	/// </summary>
	public void ShowUnlocked()
	{
		unlockContainer.gameObject.SetActive(false);
		skillIcon.alpha = 1f;
		levelContainerBg.color = new Color32(70, 85, 23, 255);
		frame.color = new Color32(202, 238, 88, 255);
	}
	
	/// <summary>
	/// Shows the unlocked look only when the crew is below levelReq now and newLevel is above the
	/// current crew level and reaches levelReq. Example: crew level 8, levelReq 10 and newLevel 10
	/// show unlocked, while newLevel 9 redraws through UpdateData.
	/// </summary>
	public void TryShowUnlocked( int newLevel )
	{
		if(skill != null && crew.level < levelReq && newLevel > crew.level && newLevel >= levelReq)
		{
			ShowUnlocked();
		}
		else
		{
			UpdateData();
		}
	}

	/// <summary>
	/// Toggles clicking only; any later Show* call sets the collider again.
	/// </summary>
	public void SetSelectable(bool value)
	{
		collider.enabled = value;
	}
	
	/// <summary>
	/// Does nothing when no callback was given.
	/// </summary>
	public void OnClick()
	{
		if (onClick != null)
		{
			onClick.Invoke(index);
		}
	}
}
