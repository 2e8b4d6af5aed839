/*
 * Shows a battle's best tanks one at a time in a scrolling strip, with a compact view and an
 * expanded view. SetData adds one icon per unit and starts at the first one. ShowNext, ShowPrev
 * and the grid's centering callback all move the shared index, refresh the arrows and call
 * UpdateData. UpdateData always passes the current unit to the tank renderer, and only while the
 * view is expanded does it also fill the name, crew and stats. SwitchView toggles the view and
 * resizes the container.
 */
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class BattleResultBestTankWindow : MonoBehaviour
{
	private const int OPEN_HEIGHT = 412;

	private const int CLOSED_HEIGHT = 341;

	private const int OPEN_WIDTH = 887;

	private const int CLOSED_WIDTH = 274;

	public UIWidget container;

	public BattleResultBestTankRenderer tankRenderer;

	public UIWidget hangarCrewContainer;

	public BattleResultBestTankStatsRenderer statsRenderer;

	public UIWidget expandedContainer;

	public UIGrid tankGrid;

	public UIScrollView scrollView;

	public UIButton leftArrow;

	public UIButton rightArrow;

	public UILabel tankName;

	public GameObject tankPrefab;

	public GameObject crewPrefab;

	private HangarCrew crewRenderer;

	private UnitBattleResult[] bestTanks;

	private _PlayerSide playerSide;

	private int index;

	private bool expanded;

	private int count;

	private UIMenu currentHint;

	private void Awake()
	{
		// The centering component reports which icon is centered, and its handler copies that
		// index and refreshes the arrows and details. OnDestroy removes the same handler.
		tankGrid.GetComponent<UICenterOnChildExt>().onIndexUpdate += OnIndexUpdateInItemTable;
		// Every grid reposition resets the scroll view, so the Reposition call in SetData leaves
		// the strip at its start.
		tankGrid.onReposition = scrollView.ResetPosition;
		GameObject crewObject = NGUITools.AddChild(hangarCrewContainer.gameObject, crewPrefab);
		crewRenderer = crewObject.GetComponent<HangarCrew>();
		crewRenderer.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		crewRenderer.GetComponent<BoxCollider>().enabled = false;
		NGUIToolsExt.BringForwardInParent(crewRenderer.gameObject, hangarCrewContainer.gameObject);
	}

	private void OnDestroy()
	{
		tankGrid.GetComponent<UICenterOnChildExt>().onIndexUpdate -= OnIndexUpdateInItemTable;
	}

	public void SetData(List<UnitBattleResult> bestTanks, _PlayerSide playerSide)
	{
		this.bestTanks = bestTanks.ToArray();
		this.playerSide = playerSide;
		count = bestTanks.Count;
		index = 0;
		// The window's collider, which receives OnClick, is enabled only when there is at least
		// one tank, so an empty result cannot be expanded.
		GetComponent<BoxCollider>().enabled = count > 0;
		foreach (UnitBattleResult bestTank in bestTanks)
		{
			GameObject tankObject = NGUITools.AddChild(tankGrid.gameObject, tankPrefab);
			tankObject.GetComponent<UITexture>().mainTexture = DLCManager.GetData<Texture>(Query.instance.GetDefaultUnit(bestTank.defaultUnitID).GetIcon());
			// Icons come from DLC data first and fall back to the built-in Textures/Tanks resource
			// folder when that yields no texture.
			if (tankObject.GetComponent<UITexture>().mainTexture == null)
			{
				tankObject.GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Textures/Tanks/" + Query.instance.GetDefaultUnit(bestTank.defaultUnitID).GetIcon());
			}
			tankObject.SetActive(true);
		}
		tankGrid.Reposition();
		// Invoking the callback directly runs the handler subscribed in Awake, which shows the
		// first tank's data before any user input.
		tankGrid.GetComponent<UICenterOnChildExt>().onIndexUpdate(index, count);
		UpdateArrowsVisibility();
	}

	public void ShowNext()
	{
		index++;
		// Clamping keeps the index inside 0..count-1; with 3 tanks, ShowNext at index 2 stays at
		// 2.
		index = Mathf.Clamp(index, 0, count - 1);
		tankGrid.GetComponent<UICenterOnChildExt>().onIndexUpdate(index, count);
		scrollView.MoveRelative(new Vector3(-210f, 0f, 0f));
		UpdateArrowsVisibility();
		UpdateData();
	}

	public void ShowPrev()
	{
		index--;
		index = Mathf.Clamp(index, 0, count - 1);
		tankGrid.GetComponent<UICenterOnChildExt>().onIndexUpdate(index, count);
		scrollView.MoveRelative(new Vector3(210f, 0f, 0f));
		UpdateArrowsVisibility();
		UpdateData();
	}

	public void UpdateData()
	{
		if (bestTanks == null || index > bestTanks.Length - 1)
		{
			tankRenderer.SetData(0, null);
			return;
		}
		// The renderer gets the 1-based place, so index 0 is shown as 1. The compact view stops
		// after this, and everything below fills only the expanded panel.
		tankRenderer.SetData(index + 1, bestTanks[index]);
		if (!expanded)
		{
			return;
		}
		// The name is shown as is when there is no user or the user ID is positive; otherwise it
		// is used as a localization key.
		tankName.text = ((bestTanks[index].currUser == null || bestTanks[index].currUser.user.ID > 0) ? bestTanks[index].name : Localization.Get(bestTanks[index].name));
		// The crew is chosen in this order: the locally stored crew with this id, then the crew
		// read from the result if its id is nonzero, then a level 1, tier 1 crew built from the
		// first known crew whose side matches the unit's side. If none matches, null goes to
		// SetCrew.
		UserCrew userCrew = bestTanks[index].GetCrewFromJSON();
		UserCrew shownCrew = Query.instance.GetUserCrew(userCrew.id);
		if (shownCrew == null && userCrew.id != 0)
		{
			shownCrew = userCrew;
		}
		if (shownCrew == null)
		{
			UserCrew defaultCrew = new UserCrew();
			List<Crew> crews = Query.instance.crews ?? new List<Crew>();
			if (crews.Count > 0)
			{
				foreach (Crew crew in crews)
				{
					if (Query.instance.GetDefaultUnit(bestTanks[index].defaultUnitID).unit_side == crew.side)
					{
						defaultCrew.name = crew.name;
						defaultCrew.side = crew.side;
						defaultCrew.level = 1;
						defaultCrew.tier = 1;
						shownCrew = defaultCrew;
						break;
					}
				}
			}
		}
		crewRenderer.SetCrew(shownCrew);
		statsRenderer.SetData(bestTanks[index]);
		HangarUnit hangarUnit = Query.instance.GetHangarUnitByDefaultID(bestTanks[index].defaultUnitID);
		DefaultUnit defaultUnit = Query.instance.GetDefaultUnit(bestTanks[index].defaultUnitID);
		UpgradeType[] upgradeTypes = new UpgradeType[4];
		int upgradeCount = 0;
		if (hangarUnit != null)
		{
			// At most four upgrade types are taken from the All list, in its order, and only when
			// a hangar unit exists for this default unit id.
			foreach (UpgradeType upgradeType in HangarUnit.upgradeListByClass[HangarUnit.UpgradeClass.All])
			{
				if (upgradeCount < upgradeTypes.Length)
				{
					upgradeTypes[upgradeCount] = upgradeType;
					upgradeCount++;
				}
			}
		}
		int[] upgradesFromJSON = bestTanks[index].GetUpgradesFromJSON();
	}

	public void SwitchView()
	{
		expanded = !expanded;
		// Runs after the flag flips, so opening the panel fills the name, crew and stats before
		// the expanded container is activated.
		UpdateData();
		container.height = ((!expanded) ? CLOSED_HEIGHT : OPEN_HEIGHT);
		container.width = ((!expanded) ? CLOSED_WIDTH : OPEN_WIDTH);
		expandedContainer.gameObject.SetActive(expanded);
		tankRenderer.StartCoroutine(tankRenderer.SwitchView());
	}

	private void OnIndexUpdateInItemTable(int index, int size)
	{
		this.index = index;
		UpdateArrowsVisibility();
		UpdateData();
	}

	private void UpdateArrowsVisibility()
	{
		// The left arrow shows only past the first tank and the right arrow only before the last;
		// with one tank, both are hidden.
		leftArrow.gameObject.SetActive(index > 0);
		rightArrow.gameObject.SetActive(index < count - 1);
	}

	public void OnBtnClickShowProfile()
	{
		// Outside single mode, the profile opens for any entry with a non-bot user. In single
		// mode, it opens only for the entry whose user ID matches the current user.
		if (Heap.GameMode != _GameMode.Single && bestTanks[index].currUser != null && !bestTanks[index].currUser.user.IsBot)
		{
			RemoteUserProfileMenu.Show(bestTanks[index].currUser.user.ID);
		}
		else if (Heap.GameMode == _GameMode.Single && bestTanks[index].currUser != null && bestTanks[index].currUser.user.ID == Query.instance.CurrentUser.id)
		{
			RemoteUserProfileMenu.Show(bestTanks[index].currUser.user.ID);
		}
	}

	public void OnClick()
	{
		SwitchView();
	}

	public void OnUpgradeClick(int value, UpgradeType type, DefaultUnit unit)
	{
		if (currentHint != null)
		{
			currentHint.Close();
		}
		float upgradeDelta = 0f;
		switch (type)
		{
		case UpgradeType.range:
		case UpgradeType.visibilityRadius:
			upgradeDelta *= 30f;
			break;
		case UpgradeType.speed:
			upgradeDelta *= 30f;
			break;
		case UpgradeType.minAccuracy:
			upgradeDelta = (float)(unit.GetAccuracy(unit.range, unit.min_accuracy + upgradeDelta, unit.max_accuracy) - unit.GetAccuracy(unit.range, unit.min_accuracy, unit.max_accuracy));
			break;
		case UpgradeType.maxAccuracy:
			upgradeDelta = (float)(unit.GetAccuracy(unit.range, unit.min_accuracy, unit.max_accuracy + upgradeDelta) - unit.GetAccuracy(unit.range, unit.min_accuracy, unit.max_accuracy));
			break;
		}
		GameObject rendererObject = Object.Instantiate(renderer.gameObject) as GameObject;
	}
}
