/*
 * Renders one hangar crew slot: name, icon, level, experience bar, five passive skill renderers,
 * the active skill and a wound countdown. SetCrew moves the onChanged subscription from the old
 * crew to the new one, then redraws through CrewChanged, which also runs on every change the crew
 * reports. Awake must have built the passive renderers before the first redraw, because
 * DrawAbilities writes into them by index. Update only refreshes the wound timer, and
 * ProcessSelection dims the slots that do not match a selected crew id.
 */
using System;
using Tanks;
using UnityEngine;

public class HangarCrew : MonoBehaviour
{
	private const float fxUpdateFrequency = 0.5f;

	public UILabel crewName;

	public UITexture icon;

	public UISprite iconBg;

	public UISprite activeContainer;

	public GameObject fullContainer;

	public GameObject emptyContainer;

	public UILabel levelLabel;

	public UISprite woundContainer;

	public UILabel woundLabel;

	public UISprite activeSkillIcon;

	public UILabel activeSkillLevel;

	public UIWidget activeSkillWoundLayer;

	public UISprite activeSkillLockIcon;

	public ProgressBar expBar;

	public UIGrid passiveSkillsGrid;

	public GameObject passiveSkillPrefab;

	public UIWidget hintSpawnPoint;

	/// <summary>
	/// Seconds gathered since the last wound-timer refresh; the period is subtracted rather than
	/// reset so the cadence does not drift.
	/// </summary>
	private float fxUpdateTime;

	private static int PASSIVE_SKILL_COUNT = 5;

	private CrewPassiveSkillRenderer[] passiveSkills = new CrewPassiveSkillRenderer[PASSIVE_SKILL_COUNT];

	private UserCrew crew;

	private bool isInCurrentTank;

	private Action<UserCrew> onSelected;

	public void Awake()
	{
		for (int i = 0; i < PASSIVE_SKILL_COUNT; i++)
		{
			GameObject go = NGUITools.AddChild(passiveSkillsGrid.gameObject, passiveSkillPrefab);
			passiveSkills[i] = go.GetComponent<CrewPassiveSkillRenderer>();
		}
		NGUIToolsExt.BringForwardInParent(passiveSkillsGrid.transform.parent.gameObject, passiveSkillsGrid.gameObject);
	}

	public void OnDestroy()
	{
		SetCrew(null);
	}

	public void SetCrew(UserCrew value, bool inCurrentTank = false, bool isSelected = false, Action<UserCrew> onSelected = null)
	{
		// Unity reports a destroyed object as null; in that case only the old subscription is
		// removed and no widgets are touched.
		if (base.gameObject == null)
		{
			if (crew != null)
			{
				crew.onChanged -= CrewChanged;
			}
			return;
		}
		this.onSelected = onSelected;
		isInCurrentTank = inCurrentTank;
		// The old crew must be unsubscribed before the field is replaced, or its changes would
		// keep redrawing this slot.
		if (crew != null)
		{
			crew.onChanged -= CrewChanged;
		}
		crew = value;
		if (crew != null)
		{
			crew.onChanged += CrewChanged;
		}
		UIToggle toggle = GetComponent<UIToggle>();
		if (toggle != null)
		{
			toggle.value = isSelected;
		}
		CrewChanged();
	}

	public void OnClick()
	{
		if (onSelected != null)
		{
			onSelected(crew);
		}
	}

	private void CrewChanged()
	{
		if (crew == null)
		{
			fullContainer.SetActive(false);
			emptyContainer.SetActive(true);
			return;
		}
		fullContainer.SetActive(true);
		emptyContainer.SetActive(false);
		crewName.text = crew.GetName();
		icon.mainTexture = DLCManager.GetData<Texture>(crew.GetIcon());
		levelLabel.text = crew.level.ToString();
		expBar.UpdateProgress(crew.levelProgress);
		activeContainer.gameObject.SetActive(isInCurrentTank);
		DrawAbilities();
		UpdateWounds();
	}

	private void DrawAbilities()
	{
		// Only the first wound counts. A level of zero or less means the skill is not learned; the
		// lookup then uses level 1 so the icon name still resolves, while the real level is passed
		// for display.
		BattleWound battleWound = ((crew.wounds.Count <= 0) ? null : crew.wounds[0]);
		Skills eliteSkill = Query.instance.GetSkill(crew.eliteSkillId, (crew.eliteSkilllvl <= 0) ? 1 : crew.eliteSkilllvl);
		// Slot 0 is the elite skill, with wound skill index 5. Slots 1 to 4 show skillId1, 3, 4
		// and 5 with wound indexes 1 to 4, because skillId2 is the active skill.
		passiveSkills[0].SetData((eliteSkill == null) ? "no_skill_01" : eliteSkill.name, crew.eliteSkilllvl, true, battleWound != null && battleWound.IsSkillDisabled(5), delegate
		{
			OnSkillClick(crew.eliteSkillId, crew.eliteSkilllvl, 1);
		});
		Skills skill1 = Query.instance.GetSkill(crew.skillId1, (crew.skilllvl1 <= 0) ? 1 : crew.skilllvl1);
		passiveSkills[1].SetData((skill1 == null) ? "no_skill_01" : skill1.name, crew.skilllvl1, false, battleWound != null && battleWound.IsSkillDisabled(1), delegate
		{
			OnSkillClick(crew.skillId1, crew.skilllvl1, 1);
		});
		Skills skill3 = Query.instance.GetSkill(crew.skillId3, (crew.skilllvl3 <= 0) ? 1 : crew.skilllvl3);
		passiveSkills[2].SetData((skill3 == null) ? "no_skill_01" : skill3.name, crew.skilllvl3, false, battleWound != null && battleWound.IsSkillDisabled(2), delegate
		{
			OnSkillClick(crew.skillId3, crew.skilllvl3, 3);
		});
		Skills skill4 = Query.instance.GetSkill(crew.skillId4, (crew.skilllvl4 <= 0) ? 1 : crew.skilllvl4);
		passiveSkills[3].SetData((skill4 == null) ? "no_skill_01" : skill4.name, crew.skilllvl4, false, battleWound != null && battleWound.IsSkillDisabled(3), delegate
		{
			OnSkillClick(crew.skillId4, crew.skilllvl4, 4);
		});
		Skills skill5 = Query.instance.GetSkill(crew.skillId5, (crew.skilllvl5 <= 0) ? 1 : crew.skilllvl5);
		passiveSkills[4].SetData((skill5 == null) ? "no_skill_01" : skill5.name, crew.skilllvl5, false, battleWound != null && battleWound.IsSkillDisabled(4), delegate
		{
			OnSkillClick(crew.skillId5, crew.skilllvl5, 5);
		});
		Skills activeSkill = Query.instance.GetSkill(crew.skillId2, 2);
		activeSkillIcon.spriteName = ((activeSkill == null) ? "no_skill_01" : activeSkill.name);
		activeSkillLevel.text = string.Empty + crew.skilllvl2;
		// Only a heavy wound covers the active skill; a locked active skill (level 0 or less) is
		// faded to 0.3 alpha and shows a lock icon instead of its level.
		activeSkillWoundLayer.gameObject.SetActive(battleWound != null && battleWound.type == WoundType.Heavy);
		activeSkillIcon.alpha = ((crew.skilllvl2 <= 0) ? 0.3f : 1f);
		activeSkillLockIcon.gameObject.SetActive(crew.skilllvl2 <= 0);
		activeSkillLevel.gameObject.SetActive(crew.skilllvl2 > 0);
		passiveSkills[0].gameObject.SetActive(crew.eliteSkillId > 0);
	}

	public void OnActiveSkillClick()
	{
		OnSkillClick(crew.skillId2, crew.skilllvl2, 2);
	}

	private void OnSkillClick(int skillId, int skillLevel, int tier)
	{
		// An id of zero or less marks an empty slot, so no tooltip opens.
		if (skillId > 0)
		{
			SkillTooltip.Show(skillId, skillLevel, hintSpawnPoint.gameObject);
		}
	}

	/// <summary>
	/// Converts milliseconds to H:MM:SS and drops the hour part when it is zero; minutes and
	/// seconds are padded to two digits, hours are not. Example: 3,725,000 ms is 3725 s, which is 1
	/// hour, 2 minutes and 5 seconds, giving "1:02:05"; 65,000 ms gives "01:05".
	/// </summary>
	public static string GetTimeLeft(double ms)
	{
		long seconds = (long)(ms / 1000.0);
		long hours = seconds / 3600;
		seconds -= hours * 3600;
		long minutes = seconds / 60;
		seconds -= minutes * 60;
		return ((hours <= 0) ? string.Empty : (hours + ":")) + ((minutes >= 10) ? string.Empty : "0") + minutes + ":" + ((seconds >= 10) ? string.Empty : "0") + seconds;
	}

	public void ProcessSelection(int selectedId, bool cancelSelection)
	{
		// The matching crew stays clickable and opaque. Every other slot is enabled and opaque
		// only when the selection is being cancelled; otherwise it is disabled and dimmed to 0.3.
		if (crew != null && selectedId == crew.id)
		{
			base.collider.enabled = true;
			GetComponent<UIWidget>().alpha = 1f;
			return;
		}
		base.collider.enabled = cancelSelection;
		GetComponent<UIWidget>().alpha = ((!cancelSelection) ? 0.3f : 1f);
	}

	public void Update()
	{
		fxUpdateTime += Time.deltaTime;
		if (fxUpdateTime >= fxUpdateFrequency)
		{
			fxUpdateTime -= fxUpdateFrequency;
			UpdateWounds();
		}
	}

	private void UpdateWounds()
	{
		BattleWound battleWound = ((crew == null || crew.wounds.Count <= 0) ? null : crew.wounds[0]);
		if (battleWound != null)
		{
			// The server end time is converted to local time before the local now is subtracted,
			// which gives the remaining milliseconds.
			double ms = Query.ServerTimeToLocal(battleWound.timeEnd) - Query.GetTimeNow();
			woundLabel.text = GetTimeLeft(ms);
		}
		woundContainer.gameObject.SetActive(battleWound != null);
	}

	public void OpenCrewInfo()
	{
		if (crew != null)
		{
			CrewInfoScreen.Show(crew);
		}
	}
}
