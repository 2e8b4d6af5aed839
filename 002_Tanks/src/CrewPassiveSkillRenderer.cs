/*
 * Draws one crew passive skill icon: locked and half transparent at level 0 or below, tinted for
 * elite skills, framed at the top level and covered when the crew is wounded, with clicks
 * forwarded to the optional action given to SetData.
 */
using System;
using Tanks;
using UnityEngine;

public class CrewPassiveSkillRenderer : MonoBehaviour 
{
	/// <summary>
	/// Пассивные скиллы всегда имеют 10 уровней
	/// </summary>
	private const float PASSIVE_SKILL_MAX_LEVEL = 10;

	public UISprite skillIcon;
	public UISprite lockIcon;
	public UISprite maxLevelFrame;

	public UIWidget woundLock;

	private Action onClick;

	public void SetData(string skillId, int level, bool isElite = false, bool wound = false, Action onClick = null)
	{
		this.onClick = onClick;
		skillIcon.color = isElite ? new Color32(211, 171, 76, 255) : new Color32(255, 255, 255, 255);
		skillIcon.alpha = level <= 0 ? .5f : 1.0f;
		lockIcon.gameObject.SetActive(level <= 0);
		maxLevelFrame.gameObject.SetActive(level == PASSIVE_SKILL_MAX_LEVEL);
		skillIcon.spriteName = skillId;

		woundLock.gameObject.SetActive(wound);
	}

	public void OnClick()
	{
		if (onClick != null)
		{
			onClick();
		}
	}
}
