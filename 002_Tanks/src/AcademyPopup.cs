/*
 * A crew management popup: the player picks one of their crews, upgrades or swaps that crew's
 * skills, spends training items for experience, and renames or sells the crew. Awake builds the
 * fixed skill and item renderers once. Show passes SetData to Init; SetData clears the selection,
 * rebuilds the sorted crew list and opens the skills tab. Choosing a crew goes through SelectCrew,
 * which refreshes skills, item counts and the training preview. The preview is computed on a
 * separate virtualCrew, and each server call shows a wait screen, then refreshes the crew on
 * success.
 */
using Tanks;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;

public class AcademyPopup : UIMenu
{
	public GameObject crewPrefab;
	public GameObject eliteCrewPrefab;
	public GameObject skillPrefab;
	public GameObject itemPrefab;
	public UIGrid crewsGrid;
	public UIScrollView crewsScrollView;
	public UIGrid pagerGrid;
	public UISprite pagerElement;
	public UISprite arrowUp;
	public UISprite arrowDown;
	public UIWidget crewScrollLayer;
	public UIGrid skillsGrid;
	public UIButton improveButton;
	public UILabel improveButtonLabel;
	public UILabel skillDescLabel;
	public UITable skillStatTable;
	public UILabel currentLevelLabel;
	public UILabel nextLevelLabel;
	public UISprite nextLevelArrow;
	public UIScrollView skillDescScrollView;
	public AcademySkillStatRenderer[] skillStatRenderers;
	public UIGrid skillsChangeGrid;
	public UIButton changeButton;
	public UIWidget changeArrowContainer;
	public UILabel skillChangeDescLabel;
	public UITable skillChangeStatTable;
	public UILabel changeLevelLabel;
	public UIScrollView skillChangeDescScrollView;
	public AcademySkillStatRenderer[] skillChangeStatRenderers;
	public UIToggle[] trainingItemToggle;
	public UIWidget[] trainingItemContainers;
	public UIButton trainButton;
	public UILabel trainCountLabel;
	public UIButton plusBtn;
	public UIButton minusBtn;
	public UIWidget trainingPage;
	public UIWidget skillsPage;
	public UIWidget skillsUpgradePage;
	public UIWidget skillsChangePage;
	public UIGrid itemsGrid;
	public UIGrid changeItemsGrid;
	public UILabel crewCountLabel;
	/// <summary>
	/// Null after Reset and while the crew list is empty; RefreshGainedExp checks for this, but
	/// most other handlers read it directly.
	/// </summary>
	private UserCrew selectedCrew;
	/// <summary>
	/// The crew card whose level label and progress bar show the training preview. SelectCrew
	/// restores this card to the real values before moving to another crew.
	/// </summary>
	private AcademyCrew selectedCrewRenderer = null;
	/// <summary>
	/// Position in the sorted crew list, which is also the index of the matching pager dot. The
	/// value -1 means no dot is enlarged yet.
	/// </summary>
	private int selectedCrewIndex;
	/// <summary>
	/// A skill slot index passed to CrewService and UserCrew, not an index into skillRenderers.
	/// UpdateSelectedCrewSkills holds the mapping between them.
	/// </summary>
	private int selectedSkillIndex;
	/// <summary>
	/// Index into trainingItemIds, trainingItemToggle and itemRenderers, from 0 to 2.
	/// </summary>
	private int selectedItemIndex;
	/// <summary>
	/// Number of items queued for training, kept between 0 and maxItemAmount by ChangeItemsAmount.
	/// </summary>
	private int itemAmount;
	/// <summary>
	/// How many of the selected training item the user owns, with 0 when they own none.
	/// </summary>
	private int maxItemAmount;
	/// <summary>
	/// The change button is enabled only when the candidate (skillForChangeId) differs from the
	/// skill now in the slot (currentSkillId).
	/// </summary>
	private int skillForChangeId;
	private int currentSkillId;
	private List<AcademySkillRenderer> skillRenderers = new List<AcademySkillRenderer>();
	private List<AcademySkillRenderer> skillChangeRenderers = new List<AcademySkillRenderer>();
	private List<ItemRenderer> itemRenderers = new List<ItemRenderer>();
	/// <summary>
	/// Holds a copy of the selected crew's level with the extra experience from queued items, so
	/// the preview can be computed without touching the real crew.
	/// </summary>
	private UserCrew virtualCrew = new UserCrew ();
	/// <summary>
	/// Size of both skill renderer lists built in Awake.
	/// </summary>
	private const int TOTAL_SKILLS_NUM = 6;
	/// <summary>
	/// Item ids indexed in parallel with trainingItemContainers, so Awake needs no more containers
	/// than ids.
	/// </summary>
	private static int[] trainingItemIds = {90, 91, 92};
	/// <summary>
	/// A stat row is shown only when its parameter appears in this list. The row's data is still
	/// set when it is hidden.
	/// </summary>
	private static readonly Skills.ParamType[] shownParams =
	{
		Skills.ParamType.frontArmor, Skills.ParamType.backArmor, Skills.ParamType.sideArmor, Skills.ParamType.maxHP,
		Skills.ParamType.speed, Skills.ParamType.turnSpeed, Skills.ParamType.minAccuracy, Skills.ParamType.maxAccuracy,
		Skills.ParamType.visibilityRadius, Skills.ParamType.range, Skills.ParamType.aimingTime, Skills.ParamType.reloadDuration,
		Skills.ParamType.piercing, Skills.ParamType.damage, Skills.ParamType.allArmor, Skills.ParamType.Evasion,
		Skills.ParamType.HPRestore, Skills.ParamType.frontArmorPr, Skills.ParamType.backArmorPr, Skills.ParamType.sideArmorPr,
		Skills.ParamType.maxHPPr, Skills.ParamType.speedPr, Skills.ParamType.turnSpeedPr, Skills.ParamType.minAccuracyPr,
		Skills.ParamType.maxAccuracyPr, Skills.ParamType.visibilityRadiusPr, Skills.ParamType.rangePr, Skills.ParamType.aimingTimePr,
		Skills.ParamType.reloadDurationPr, Skills.ParamType.piercingPr, Skills.ParamType.damagePr, Skills.ParamType.allArmorPr,
		Skills.ParamType.AOEDamagePr, Skills.ParamType.damageIgnoreArmorPr, Skills.ParamType.cooldown, Skills.ParamType.HPCondition,
		Skills.ParamType.time, Skills.ParamType.AdditionalArmor, Skills.ParamType.DamageMultiplier, Skills.ParamType.minMaxAccuracyPr,
		Skills.ParamType.HPRestorePr
	};
	/// <summary>
	/// Recomputed by SetSkillForChange each time the change page opens, and read by
	/// SelectSkillForChange.
	/// </summary>
	private bool hasAllReqsForChange = true;
	/// <summary>
	/// Passed as the second argument to ItemService.AddItem when the items returned by a sale are
	/// credited.
	/// </summary>
	private const int EXP_COMMON = 90;

	/// <summary>
	/// Builds the renderers once per popup instance. Later calls only fill them with data.
	/// </summary>
	public void Awake()
	{
		GameObject instance;

		for (int i = 0; i < TOTAL_SKILLS_NUM; i++)
		{
			instance = NGUITools.AddChild(skillsGrid.gameObject, skillPrefab);
			skillRenderers.Add(instance.GetComponent<AcademySkillRenderer>());
			skillsGrid.gameObject.BringForwardInParent(instance);
		}
			
		skillsGrid.Reposition();

		// Puts all change renderers in toggle group 10, so NGUI keeps only one candidate selected
		// at a time.
		for (int i = 0; i < TOTAL_SKILLS_NUM; i++)
		{
			instance = NGUITools.AddChild(skillsChangeGrid.gameObject, skillPrefab);
			skillChangeRenderers.Add(instance.GetComponent<AcademySkillRenderer>());
			skillsChangeGrid.gameObject.BringForwardInParent(instance);
			skillChangeRenderers[i].GetComponent<UIToggle>().group = 10;
		}

		skillsGrid.Reposition();

		// Creates one item renderer per training container, doubles its scale and disables
		// selection. The amounts stay 0 until RefreshItemCount fills in owned counts.
		for (int i = 0; i < trainingItemContainers.Length; i++)
		{
			instance = NGUITools.AddChild(trainingItemContainers[i].gameObject, itemPrefab);
			trainingItemContainers[i].gameObject.BringForwardInParent(instance);
			instance.transform.localScale = new Vector3 (2, 2, 2);
			itemRenderers.Add(instance.GetComponent<ItemRenderer>());
			itemRenderers[i].SetData(BonusType.Item, trainingItemIds[i], 0);
			itemRenderers[i].SetSelectable(false);
			itemRenderers[i].SetEnabled(false);
		}

		skillsGrid.Reposition();
	}

	public static UIMenu Show()
	{
		// Instantiates the popup prefab from the given resource path under the UI root.
		GameObject popupObject = Create<UIRoot, AcademyPopup>("GUI/popups/academy/AcademyPopup", Vector4.zero, false);
		AcademyPopup popup = popupObject.GetComponent<AcademyPopup>();
		popup.Init(popup.SetData);
		return popup;
	}

	/// <summary>
	/// Clears the selection before anything else. This makes RefreshGainedExp, reached through
	/// ResetItemSelection, return early. Otherwise it would write to a crew card from the previous
	/// list.
	/// </summary>
	private void Reset()
	{
		selectedCrewRenderer = null;
		selectedCrewIndex = -1;
		selectedCrew = null;
		ResetItemSelection();
	}

	/// <summary>
	/// The order matters here. Reset clears the stale state, LoadCrewList selects the first crew,
	/// and OnSkillsTabClick shows the upgrade page with the item selection reset.
	/// </summary>
	public void SetData()
	{
		Reset();
		LoadCrewList();
		OnSkillsTabClick();
	}

	/// <summary>
	/// Sorts a copy, so the shared Query list keeps its order. Crews go by level, highest first,
	/// and within a level elite crews (eliteSkillId &gt;= 0) come before the rest. For example,
	/// levels 5, 7 and 5-elite sort as 7, 5-elite, 5. Crews that tie keep no guaranteed order,
	/// since List.Sort is unstable.
	/// </summary>
	private static List<UserCrew> SortCrews(List<UserCrew> userCrews)
	{
		List<UserCrew> newList = new List<UserCrew> ();

		foreach (UserCrew crew in userCrews)
		{
			newList.Add(crew);
		}

		Comparison<UserCrew> comparer = (uc1, uc2) =>
		{
			if (uc1.level > uc2.level)
			{
				return -1;
			}
			if (uc1.level < uc2.level)
			{
				return 1;
			}
			if (uc1.eliteSkillId < 0 && uc2.eliteSkillId >= 0)
			{
				return 1;
			}
			if (uc1.eliteSkillId >= 0 && uc2.eliteSkillId < 0)
			{
				return -1;
			}
			return 0;
		};

		newList.Sort(comparer);
		return newList;
	}

	/// <summary>
	/// Rebuilds the crew cards and pager dots in the same loop, so pager child i always belongs to
	/// crew i.
	/// </summary>
	private void LoadCrewList()
	{
		UIUtility.ClearUIGridOrTable(crewsGrid.transform);
		UIUtility.ClearUIGridOrTable(pagerGrid.transform);

		List<UserCrew> userCrews = Query.instance.userCrews;
		List<UserCrew> crews = SortCrews(userCrews);

		for (int i = 0; i < crews.Count; i++)
		{
			// Copies the loop counter, so each click callback keeps its own index rather than the
			// final value of i.
			int localIndex = i;
			UserCrew crew = crews [i];
			UISprite pager = NGUITools.AddChild(pagerGrid.gameObject, pagerElement.gameObject).GetComponent<UISprite>();

			GameObject go;
			if (crew.IsElite())
			{
				pager.color = new Color32 (214, 169, 62, 255);
				go = NGUITools.AddChild(crewsGrid.gameObject, eliteCrewPrefab);
			}
			else
			{
				pager.color = new Color32 (113, 116, 77, 255);
				go = NGUITools.AddChild(crewsGrid.gameObject, crewPrefab);
			}
			pager.gameObject.SetActive(true);

			AcademyCrew crewRenderer = go.GetComponent<AcademyCrew>();
			crewRenderer.SetData(crew, (crewObj) => OnCrewClick(crewObj, localIndex, crewRenderer));
			go.AddComponent<UIDragScrollView>();

			// The first crew is selected during the loop, once its pager dot already exists, so
			// SelectPager can find child 0. With no crews, nothing is selected and selectedCrew
			// stays null.
			if (i == 0)
			{
				crewRenderer.SetSelected(true);
				SelectCrew(crew, 0, crewRenderer);
			}
		}

		// The count uses the unsorted source list over the user's crew limit.
		crewCountLabel.text = Query.instance.userCrews.Count + "/" + Query.instance.LimitCrew();
		crewsGrid.Reposition();
		crewsScrollView.ResetPosition();
		pagerGrid.Reposition();
	}
	
	/// <summary>
	/// Shrinks the previously selected dot back to 20 pixels and enlarges the new one to 30. This
	/// relies on pager children staying in crew order.
	/// </summary>
	private void SelectPager(int index)
	{
		if (selectedCrewIndex != -1)
		{
			UISprite element = pagerGrid.transform.GetChild(selectedCrewIndex).GetComponent<UISprite>();
			element.height = element.width = 20;	
		}

		selectedCrewIndex = index;
		UISprite selectedElement = pagerGrid.transform.GetChild(selectedCrewIndex).GetComponent<UISprite>();
		selectedElement.height = selectedElement.width = 30;
	}

	private void OnCrewClick(UserCrew crew, int index, AcademyCrew renderer)
	{
		SelectCrew(crew, index, renderer);
	}

	/// <summary>
	/// Updates each training item renderer with the owned amount, using 0 when the user has none.
	/// </summary>
	private void RefreshItemCount()
	{
		UserItem item;
		for (int i = 0; i < itemRenderers.Count; i++)
		{
			item = ItemService.Instance.GetUserItemByItemId(trainingItemIds[i]);
			itemRenderers[i].SetAmount(item == null ? 0 : item.amount);
		}
	}

	/// <summary>
	/// The steps run in this order: restore the old card, enlarge the pager dot, load skills, load
	/// item counts, reset the queued amount (which recomputes the preview for the new crew), then
	/// select skill slot 2, the slot shown by renderer 0.
	/// </summary>
	private void SelectCrew(UserCrew crew, int index, AcademyCrew renderer)
	{
		if (selectedCrewRenderer != null)
		{
			selectedCrewRenderer.crewLevelLabel.text = selectedCrew.level.ToString();
			selectedCrewRenderer.crewLevelLabel.color = new Color32(238, 189, 72, 255);
			selectedCrewRenderer.levelContainer.color = new Color32(156, 91, 26, 255);
			selectedCrewRenderer.crewExpProgress.UpdateProgress(selectedCrew.levelProgress);
		}

		selectedCrew = crew;
		selectedCrewRenderer = renderer;
		SelectPager(index);
		UpdateSelectedCrewSkills();
		RefreshItemCount();
		ResetTrainingInfo();
		skillRenderers[0].SetSelected(true);
		SelectSkill(2);
	}

	/// <summary>
	/// Maps renderer position to skill slot: 0→2, 1→6, 2→1, 3→3, 4→4, 5→5. The first
	/// RefreshGainedSkills call may still see the previous crew's virtual level. ResetTrainingInfo,
	/// called next from SelectCrew, calls it again with the correct level.
	/// </summary>
	private void UpdateSelectedCrewSkills()
	{
		skillRenderers[0].SetData(selectedCrew, 2, OnSkillClick);
		skillRenderers[1].SetData(selectedCrew, 6, OnSkillClick);
		skillRenderers[2].SetData(selectedCrew, 1, OnSkillClick);
		skillRenderers[3].SetData(selectedCrew, 3, OnSkillClick);
		skillRenderers[4].SetData(selectedCrew, 4, OnSkillClick);
		skillRenderers[5].SetData(selectedCrew, 5, OnSkillClick);

		RefreshGainedSkills();
	}

	/// <summary>
	/// A skill level of 0 means the skill is not learned yet; its level-1 data is shown instead.
	/// Requirements are fetched for level + 1. If the skill is at max level, the crew-level check
	/// is false, so improve is disabled.
	/// </summary>
	private void SelectSkill(int index)
	{
		selectedSkillIndex = index;
		UIUtility.ClearUIGridOrTable(itemsGrid.transform);

		int skillId = selectedCrew.GetSkillIdByIndex(index);
		int skillLevel = selectedCrew.GetSkillLevelByIndex(index);
		Skills skill = Query.instance.GetSkill(skillId, skillLevel <= 0 ? 1 : skillLevel);
		bool maxUpgraded = CrewService.Instance.IsSkillMaxUpgraded(index, skillLevel);
		SkillRequirement requirements = CrewService.Instance.GetSkillRequirement(index, skillLevel + 1);
		bool crewLevelReqIsMet = (!maxUpgraded) ? selectedCrew.level >= requirements.crewLevel : false;
		GameObject go;

		// For a skill at level 3 of 5, the labels read 3 and 4. At max level, both use the current
		// level.
		int requirementsLabelLvl = maxUpgraded ? skillLevel : skillLevel + 1;
		
		Skills nextSkill = null;
		if (!maxUpgraded)
		{
			nextSkill = Query.instance.GetSkill(skillId, skillLevel + 1);
		}

		// The arrow and next-level label appear only for a learned skill that can still be
		// upgraded. An unlearned skill shows its level-1 values with nothing to compare against.
		nextLevelArrow.gameObject.SetActive(nextSkill != null && skillLevel > 0);
		nextLevelLabel.gameObject.SetActive(nextSkill != null && skillLevel > 0);

		currentLevelLabel.text = string.Format(Localization.Get("officerSchool.skillReqLevel"), skillLevel <= 0 ? 1 : skillLevel);
		nextLevelLabel.text = string.Format(Localization.Get("officerSchool.skillReqLevel"), requirementsLabelLvl);
		// Placeholder {0} of the localized description is filled with an empty string, and {1} to
		// {6} with the skill's six values.
		skillDescLabel.text = Localization.Get("skill_" + skill.name) + ". " + string.Format(Localization.Get("skillDesc_" + skill.name), "", skill.value1, skill.value2, skill.value3, skill.value4, skill.value5, skill.value6);

		skillStatRenderers[0].gameObject.SetActive(shownParams.Contains(skill.param1));
		skillStatRenderers[1].gameObject.SetActive(shownParams.Contains(skill.param2));
		skillStatRenderers[2].gameObject.SetActive(shownParams.Contains(skill.param3));
		skillStatRenderers[3].gameObject.SetActive(shownParams.Contains(skill.param4));
		skillStatRenderers[4].gameObject.SetActive(shownParams.Contains(skill.param5));
		skillStatRenderers[5].gameObject.SetActive(shownParams.Contains(skill.param6));
		
		// Each row pairs the current value with the next level's value. It passes null when there
		// is no comparison to show.
		skillStatRenderers[0].SetData(Localization.Get("skillParam_" + skill.param1), skill.value1, (nextSkill != null && skillLevel > 0) ? nextSkill.value1 : (double?)null);
		skillStatRenderers[1].SetData(Localization.Get("skillParam_" + skill.param2), skill.value2, (nextSkill != null && skillLevel > 0) ? nextSkill.value2 : (double?)null);
		skillStatRenderers[2].SetData(Localization.Get("skillParam_" + skill.param3), skill.value3, (nextSkill != null && skillLevel > 0) ? nextSkill.value3 : (double?)null);
		skillStatRenderers[3].SetData(Localization.Get("skillParam_" + skill.param4), skill.value4, (nextSkill != null && skillLevel > 0) ? nextSkill.value4 : (double?)null);
		skillStatRenderers[4].SetData(Localization.Get("skillParam_" + skill.param5), skill.value5, (nextSkill != null && skillLevel > 0) ? nextSkill.value5 : (double?)null);
		skillStatRenderers[5].SetData(Localization.Get("skillParam_" + skill.param6), skill.value6, (nextSkill != null && skillLevel > 0) ? nextSkill.value6 : (double?)null);
		skillStatTable.Reposition();

		skillDescScrollView.ResetPosition();

		bool reqsPassed = true;
		if (requirements != null)
		{
			// Each requirement is checked on its own, so every icon marks its own shortage.
			// reqsPassed becomes the AND of all of them.
			foreach (Bonus req in requirements.requirements)
			{
				go = NGUITools.AddChild(itemsGrid.gameObject, itemPrefab);
				go.GetComponent<ItemRenderer>().SetData(req.type, req.item, req.num);
				go.GetComponent<ItemRenderer>().SetSelectable(false);
				go.GetComponent<ItemRenderer>().SetEnabled(false);
				go.transform.localScale = new Vector3(2f,2f,2f);

				bool reqMet = EvolveService.Instance.HasRequirements(Query.instance.CurrentUser, new List<Bonus> {req}, withMessage: false);

				go.GetComponent<ItemRenderer>().ShowLackItems(!reqMet);

				reqsPassed &= reqMet;

				itemsGrid.transform.parent.gameObject.BringForwardInParent(go);
			}
		}


		// NGUI does not lay out an inactive grid, for example while the training tab is open.
		// Setting repositionNow defers the layout until the grid is active again.
		if (itemsGrid.gameObject.activeInHierarchy)
		{
			itemsGrid.Reposition();
		}
		else
		{
			itemsGrid.repositionNow = true;
		}
		

		improveButtonLabel.text = maxUpgraded ? Localization.Get("officerSchool.skillMaxLevel") : Localization.Get("IMPROVE");
		improveButton.isEnabled =  crewLevelReqIsMet && reqsPassed;
	}

	/// <summary>
	/// Builds the training preview. With an item param of 100 and 3 items queued, 300 experience is
	/// added, and the virtual level is recomputed starting from the crew's real level.
	/// </summary>
	private void RefreshGainedExp()
	{
		if (selectedCrew == null)
		{
			return;
		}

		ItemParameters itemParams;
		if (!ItemService.Instance.GetItemParametersByItemId(trainingItemIds[selectedItemIndex], out itemParams))
		{
			return;
		}
		ItemConfig itemConfig = itemParams.itemConfig;

		int gainedExp = itemConfig.param * itemAmount;
		int newExp = selectedCrew.experience + gainedExp;
		virtualCrew.level = selectedCrew.level;
		virtualCrew.experience = newExp;
		virtualCrew.RecalculateLevelBasedOnExp();

		selectedCrewRenderer.crewLevelLabel.text = virtualCrew.level.ToString();
		// The highlight colours appear only when the queued experience raises the level.
		selectedCrewRenderer.crewLevelLabel.color = virtualCrew.level == selectedCrew.level ?
			new Color32 (238, 189, 72, 255) : new Color32 (252, 220, 143, 255);
		selectedCrewRenderer.levelContainer.color = virtualCrew.level == selectedCrew.level ?
			new Color32 (156, 91, 26, 255) : new Color32 (36, 105, 1, 255);
		// If the level is unchanged, the progress bar grows from the real progress. After a
		// level-up it starts from 0. With nothing queued, the real progress is restored.
		if (gainedExp > 0)
		{
			selectedCrewRenderer.crewExpProgress.UpdateBetterProgress(virtualCrew.levelProgress, virtualCrew.level == selectedCrew.level ? selectedCrew.levelProgress : 0);
		}
		else
		{
			selectedCrewRenderer.crewExpProgress.UpdateProgress(selectedCrew.levelProgress);
		}

		RefreshGainedSkills();
	}

	/// <summary>
	/// Each skill renderer decides, from the previewed level, whether to show that skill as
	/// unlocked.
	/// </summary>
	private void RefreshGainedSkills()
	{
		skillRenderers[0].TryShowUnlocked(virtualCrew.level);
		skillRenderers[1].TryShowUnlocked(virtualCrew.level);
		skillRenderers[2].TryShowUnlocked(virtualCrew.level);
		skillRenderers[3].TryShowUnlocked(virtualCrew.level);
		skillRenderers[4].TryShowUnlocked(virtualCrew.level);
		skillRenderers[5].TryShowUnlocked(virtualCrew.level);
	}

	/// <summary>
	/// Selects the first training item and sets the queued amount to zero. This runs on every tab
	/// switch.
	/// </summary>
	public void ResetItemSelection()
	{
		trainingItemToggle[0].value = true;
		SelectItem(0);
		ResetTrainingInfo();
	}

	/// <summary>
	/// Applies a delta of minus the current amount, which brings it to 0. It also refreshes the
	/// buttons and the preview through ChangeItemsAmount.
	/// </summary>
	public void ResetTrainingInfo()
	{
		ChangeItemsAmount(-itemAmount);
	}

	/// <summary>
	/// With 4 items owned, pressing plus at 4 is clamped back to 4 and plus is disabled. With 0
	/// owned, both buttons are disabled.
	/// </summary>
	private void ChangeItemsAmount(int delta)
	{
		itemAmount += delta;
		itemAmount = Mathf.Clamp(itemAmount, 0, maxItemAmount);
		trainCountLabel.text = itemAmount.ToString();
		minusBtn.isEnabled = itemAmount > 0;
		plusBtn.isEnabled = itemAmount < maxItemAmount;
		RefreshGainedExp();
	}

	/// <summary>
	/// Reads the owned amount first, so the following reset clamps against the new item's limit.
	/// </summary>
	private void SelectItem(int index)
	{
		selectedItemIndex = index;
		UserItem item = ItemService.Instance.GetUserItemByItemId(trainingItemIds[selectedItemIndex]);
		maxItemAmount = item != null ? item.amount : 0;
		ResetTrainingInfo();
	}

	/// <summary>
	/// The slot's current skill is shown at its real level, and each alternative one level lower,
	/// matching the candidates built in SetSkillForChange. At level 3, alternatives show as level
	/// 2. At level 1, they show as 0 and are looked up at level 1. The description here is not
	/// formatted with values.
	/// </summary>
	private void SelectSkillForChange(int id)
	{
		skillForChangeId = id;
		changeButton.isEnabled = hasAllReqsForChange && (skillForChangeId != currentSkillId);
		int skillLevel = skillForChangeId == currentSkillId ? selectedCrew.GetSkillLevelByIndex(selectedSkillIndex) : selectedCrew.GetSkillLevelByIndex(selectedSkillIndex) - 1;
		Skills skill = Query.instance.GetSkill(skillForChangeId, skillLevel <= 0 ? 1 : skillLevel);
		changeLevelLabel.text = string.Format(Localization.Get("officerSchool.skillReqLevel"), skillLevel <= 0 ? 1 : skillLevel);
		skillChangeDescLabel.text = Localization.Get("skill_" + skill.name) + ". " + Localization.Get("skillDesc_" + skill.name);

		skillChangeStatRenderers[0].gameObject.SetActive(shownParams.Contains(skill.param1));
		skillChangeStatRenderers[1].gameObject.SetActive(shownParams.Contains(skill.param2));
		skillChangeStatRenderers[2].gameObject.SetActive(shownParams.Contains(skill.param3));
		skillChangeStatRenderers[3].gameObject.SetActive(shownParams.Contains(skill.param4));
		skillChangeStatRenderers[4].gameObject.SetActive(shownParams.Contains(skill.param5));
		skillChangeStatRenderers[5].gameObject.SetActive(shownParams.Contains(skill.param6));
		skillChangeStatRenderers[0].SetData(Localization.Get("skillParam_" + skill.param1), skill.value1);
		skillChangeStatRenderers[1].SetData(Localization.Get("skillParam_" + skill.param2), skill.value2);
		skillChangeStatRenderers[2].SetData(Localization.Get("skillParam_" + skill.param3), skill.value3);
		skillChangeStatRenderers[3].SetData(Localization.Get("skillParam_" + skill.param4), skill.value4);
		skillChangeStatRenderers[4].SetData(Localization.Get("skillParam_" + skill.param5), skill.value5);
		skillChangeStatRenderers[5].SetData(Localization.Get("skillParam_" + skill.param6), skill.value6);

		skillChangeStatTable.Reposition();
		skillChangeDescScrollView.ResetPosition();
	}

	/// <summary>
	/// The crew's skill data for the slot lists the possible skill ids. Every id except the current
	/// one becomes a candidate. Candidate i fills renderer 5 - i counting down from the last one,
	/// and unused renderers are hidden. Renderer 0 then always shows the current skill, selected.
	/// </summary>
	private void SetSkillForChange()
	{
		Crew crew = Query.instance.GetCrew(selectedCrew);
		currentSkillId = selectedCrew.GetSkillIdByIndex(selectedSkillIndex);
		int skillLevel = selectedCrew.GetSkillLevelByIndex(selectedSkillIndex);
		Skills skill = Query.instance.GetSkill(currentSkillId, skillLevel <= 0 ? 1 : skillLevel );
		var requirements = crew.GetSkillData()[selectedSkillIndex].FindAll(id => id != skill.skillId);
		int i;

		for (i = 0; i < TOTAL_SKILLS_NUM; i++)
		{
			if (requirements.Count > i)
			{
				// Candidates are fetched at one level below the current skill, with a minimum of
				// 1, and labelled with that level (0 for a level-1 skill).
				Skills newSkill = new Skills((Query.instance.GetSkill(requirements[i], skill.lvl > 1 ? skill.lvl - 1 : 1)));
				newSkill.lvl = skill.lvl > 1 ? skill.lvl - 1 : 0;
				skillChangeRenderers[TOTAL_SKILLS_NUM - i - 1].gameObject.SetActive(true);
				// newSkill is declared inside the loop body, so each callback selects its own
				// candidate id.
				skillChangeRenderers[TOTAL_SKILLS_NUM - i - 1].SetData(newSkill, selectedSkillIndex, 
					(index) => SelectSkillForChange(newSkill.skillId));
			}
			else
			{
				skillChangeRenderers[TOTAL_SKILLS_NUM - i - 1].gameObject.SetActive(false);
			}
		}

		skillChangeRenderers[0].gameObject.SetActive(true);
		skillChangeRenderers[0].SetData(skill, selectedSkillIndex, (index) => SelectSkillForChange(skill.skillId));
		skillChangeRenderers [0].ShowUnlocked ();
		skillChangeRenderers [0].SetSelected (true);
		// The arrow is shown only when exactly two alternatives exist.
		changeArrowContainer.gameObject.SetActive(requirements.Count == 2);
		
		UIUtility.ClearUIGridOrTable(changeItemsGrid.transform);
		
		// Swap requirements are read with level 0 for the slot. Each unmet requirement marks its
		// icon and clears hasAllReqsForChange, which is reset to true just above.
		SkillRequirement skillReq = CrewService.Instance.GetSkillRequirement(selectedSkillIndex, 0);
		GameObject go;
		hasAllReqsForChange = true;
		if (skillReq != null)
		{
			foreach (Bonus req in skillReq.requirements)
			{
				go = NGUITools.AddChild(changeItemsGrid.gameObject, itemPrefab);
				go.GetComponent<ItemRenderer>().SetData(req.type, req.item, req.num);
				go.GetComponent<ItemRenderer>().SetSelectable(false);
				go.GetComponent<ItemRenderer>().SetEnabled(false);
				go.transform.localScale = new Vector3(2f,2f,2f);


				bool reqMet = EvolveService.Instance.HasRequirements(Query.instance.CurrentUser, new List<Bonus> {req}, withMessage: false);
				
				go.GetComponent<ItemRenderer>().ShowLackItems(!reqMet);
				
				hasAllReqsForChange &= reqMet;
				
				changeItemsGrid.transform.parent.gameObject.BringForwardInParent(go);
			}
		}
		
		
		changeItemsGrid.Reposition();
		// Starting with the current skill selected keeps the button disabled until the player
		// picks a different candidate.
		changeButton.isEnabled = false;
		SelectSkillForChange(currentSkillId);
	}

	/// <summary>
	/// Both failure paths hide the wait screen and show a localized message. OnError looks up the
	/// result's error key, and OnFail looks up the string it receives.
	/// </summary>
	private void OnError(RequestResult result)
	{
		ActionScreen.Hide();
		DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
	}

	private void OnFail(string result)
	{
		ActionScreen.Hide();
		DialogScreen.ShowInfo(Localization.Get(result));
	}

	/// <summary>
	/// Re-selects the same crew, so the skills, counts and preview reload from the updated data.
	/// </summary>
	private void OnSuccessOperation(RequestResult result)
	{
		ActionScreen.Hide();
		FastPopup.Show(Localization.Get("SUCCESS"), string.Empty);
		SelectCrew(selectedCrew, selectedCrewIndex, selectedCrewRenderer);
	}

	/// <summary>
	/// Locks every crew card except the selected one, matched by id, and turns off the scroll
	/// layer's collider, so that layer no longer takes input. Every card in the grid needs a
	/// LockableElement.
	/// </summary>
	private void LockNonSelectedCrews()
	{
		var container = crewsGrid.GetChildList();
		for (int i = 0; i < container.Count; i++)
		{
			LockableElement el = crewsGrid.GetChild(i).GetComponent<LockableElement>();
			if (selectedCrew.id != el.GetId())
			{
				el.Lock();
			}
			else
			{
				el.Unlock();
			}
		}

		crewScrollLayer.collider.enabled = false;
	}
	
	private void UnlockCrews()
	{
		var container = crewsGrid.GetChildList();
		for (int i = 0; i < container.Count; i++)
		{
			LockableElement el = crewsGrid.GetChild(i).GetComponent<LockableElement>();
			el.Unlock();
		}

		crewScrollLayer.collider.enabled = true;
	}
	
	private void OnSkillClick(int index)
	{
		SelectSkill(index);
	}

	/// <summary>
	/// The change page works on the selected crew, so the other crews are locked until OnBackClick
	/// or OnSkillsTabClick unlocks them.
	/// </summary>
	public void OnSkillChangePageClick()
	{
		LockNonSelectedCrews();

		skillsGrid.gameObject.SetActive(false);
		skillsUpgradePage.gameObject.SetActive(false);
		skillsChangePage.gameObject.SetActive(true);
		SetSkillForChange();
	}

	public void OnSkillChangeClick()
	{
		ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
		// On success the popup returns to the skills tab, which unlocks the crews, and then
		// refreshes the crew.
		CrewService.Instance.ChangeCrewSkill(selectedCrew, selectedSkillIndex, skillForChangeId, null, 
		                                      r => { 
			OnSkillsTabClick();
			OnSuccessOperation(r);
		}, OnError, OnFail);
	}

	public void OnUpgradeSkillClick()
	{
		ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
		// On success only the skills are refreshed and the same slot is re-selected. The crew
		// selection and training state stay as they are.
		CrewService.Instance.UpgradeCrewSkill(selectedCrew, selectedSkillIndex, null, 
		                                      r => {
		ActionScreen.Hide();
		FastPopup.Show(Localization.Get("SUCCESS"), string.Empty);
		UpdateSelectedCrewSkills();
		SelectSkill(selectedSkillIndex);
		}, OnError, OnFail);
	}

	public void OnBackClick()
	{
		UnlockCrews();

		skillsGrid.gameObject.SetActive(true);
		skillsUpgradePage.gameObject.SetActive(true);
		skillsChangePage.gameObject.SetActive(false);
	}

	public void OnPlusBtnClick()
	{
		ChangeItemsAmount(1);
	}

	public void OnMinusBtnClick()
	{
		ChangeItemsAmount(-1);
	}

	/// <summary>
	/// Does nothing when no items are queued.
	/// </summary>
	public void OnTrainClick()
	{
		if (itemAmount == 0)
		{
			return;
		}

		ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
		CrewService.Instance.TrainCrew(selectedCrew, trainingItemIds[selectedItemIndex], itemAmount, null, 
		                               result => {
			// Reads the new owned amount before SelectCrew, because the reset inside SelectCrew
			// clamps the queued amount against maxItemAmount. The selected item index is kept.
			UserItem item = ItemService.Instance.GetUserItemByItemId(trainingItemIds[selectedItemIndex]);
			maxItemAmount = item != null ? item.amount : 0;
			ActionScreen.Hide();
			SelectCrew(selectedCrew, selectedCrewIndex, selectedCrewRenderer);
		}, OnError, OnFail);
	}

	/// <summary>
	/// Clicking the item that is already selected is ignored, so the queued amount is not lost.
	/// </summary>
	public void OnItem1Click()
	{
		if (selectedItemIndex == 0)
		{
			return;
		}
		
		SelectItem(0);
	}

	public void OnItem2Click()
	{
		if (selectedItemIndex == 1)
		{
			return;
		}
		
		SelectItem(1);
	}

	public void OnItem3Click()
	{
		if (selectedItemIndex == 2)
		{
			return;
		}
		
		SelectItem(2);
	}

	/// <summary>
	/// Switching to the skills tab unlocks the crew list and clears any queued training items.
	/// </summary>
	public void OnSkillsTabClick()
	{
		UnlockCrews();

		ResetItemSelection();

		skillsGrid.gameObject.SetActive(true);
		skillsPage.gameObject.SetActive(true);
		trainingPage.gameObject.SetActive(false);
		skillsUpgradePage.gameObject.SetActive(true);
		skillsChangePage.gameObject.SetActive(false);
	}

	/// <summary>
	/// Training applies to the selected crew, so the others are locked while this tab is open.
	/// </summary>
	public void OnTrainingTabClick()
	{
		LockNonSelectedCrews();
		
		ResetItemSelection();
		skillsGrid.gameObject.SetActive(true);
		skillsPage.gameObject.SetActive(false);
		trainingPage.gameObject.SetActive(true);
	}

	public void OnRenameClick()
	{
		// The rename popup calls back with the entered name. The server request is sent only then.
		RenameCrewPopup.Show(selectedCrew, name => {
			ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
			CrewService.Instance.RenameCrew(selectedCrew, name, null, OnSuccessOperation, OnError, OnFail);
		});
	}

	/// <summary>
	/// Selling runs only after the dialog is confirmed. result.Data is read as "itemId,amount". For
	/// example, "12,3" credits 3 of item 12. If parsing fails or the amount is not positive,
	/// nothing is credited, and the message shows the amount as parsed, or 0 when it is missing.
	/// SetData then rebuilds the list without the sold crew.
	/// </summary>
	public void OnSellClick()
	{
		DialogScreen.Show(Localization.Get("crewSell.labelDesc"), Localization.Get("crewSell.labelTitle"),
			() => {
				ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
				CrewService.Instance.SellCrew(selectedCrew, null, result => {
					ActionScreen.Hide();
					int amount = 0;
					int itemid = 0;
					string [] items = result != null && result.Data != null ? result.Data.Split(new char[] {','}) : new string[0];
					if (items.Length > 1 && int.TryParse(items[0], out itemid) && int.TryParse(items[1], out amount) && amount > 0)
					{
						ItemService.Instance.AddItem(Query.instance.CurrentUser.id, EXP_COMMON, itemid, amount);
						Heap.refreshItemInventory = true;
					}
					
					SetData();
					
					DialogScreen.ShowInfo(Localization.Get("CLAIMED") + " " + amount, Localization.Get("crewSell.labelTitle"));
				}, OnError, OnFail);
			});
	}

	/// <summary>
	/// Each arrow shows only when the list can scroll vertically and the scrollbar has not reached
	/// that end, where 0 is the top and 1 the bottom.
	/// </summary>
	public void OnCrewScrollPositionChanged()
	{
		arrowUp.gameObject.SetActive(crewsScrollView.shouldMoveVertically && crewsScrollView.verticalScrollBar.value > 0);
		arrowDown.gameObject.SetActive(crewsScrollView.shouldMoveVertically && crewsScrollView.verticalScrollBar.value < 1);
	}
}
