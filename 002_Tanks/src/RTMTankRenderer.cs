/*
 * Drives one tank's panel in the battle HUD. SetTank binds a Tank, hooks its onChanged and
 * onShowHit callbacks to TankChanged and ShowHit, and then refreshes once. TankChanged redraws the
 * name, icon and health, and applies the selected or dead look. For a dead tank it offers a gold
 * restore in non-easy single campaigns, or runs the respawn flow in multiplayer tournaments and
 * respawns automatically once allowed. Update fades the hit flash, fills the reload tint and, for
 * a dead tournament tank, shows the countdown.
 */
using System;
using UnityEngine;

public partial class RTMTankRenderer : MonoBehaviour
{
	private const int TankNameMaxLength = 11;

	private const float HIT_SHOW_TIME = 1f;

	private const float HIT_SHOW_ALPHA = 0.6f;

	public UILabel labelName;

	public UISprite background;

	public UISprite iconNotEnoughAmmo;

	public GameObject activeState;

	public GameObject resurrectionAwaitState;

	public GameObject readyToSpawnState;

	public GameObject restoreState;

	public GameObject restoreStateNotEnough;

	public GameObject health;

	public GameObject reload;

	public UISprite healthbar;

	public UISprite reloadTint;

	public UILabel hp;

	public UISprite highlightSelection;

	public UISprite iconTank;

	public UIWidget resBar;

	public UILabel resTime;

	public UILabel labeRestorePrice;

	public RTMCrewAbilityRenderer rtmCrewAbilityRenderer;

	public UISprite hitSprite;

	public Color hitColor;

	public Color missColor;

	public Color colorNameDead;

	public Color colorBackgroundDead;

	public Color colorBackgroundDefault;

	public Color colorNameSelected;

	public Color colorNameUnselected;

	[HideInInspector]
	public Tank tank;

	private bool tryRestore;

	/// <summary>
	/// Set only for a dead tank in an easy single campaign; from then on TankChanged keeps the
	/// active layout and OnBtnClick does not respawn.
	/// </summary>
	private bool disabledTank;

	/// <summary>
	/// Time.time at which the hit flash ends; Update treats 0 as no flash running.
	/// </summary>
	private float hitSpriteHideTime;

	private Color calcHitColor;

	private Action onSelect;

	/// <summary>
	/// Cleared the first time Update finds the tower without ammo, which also stops Update from
	/// refreshing the reload tint.
	/// </summary>
	private bool shouldCheckIfEnoughAmmo = true;

	public void SetTank(Tank tank, Action onSelect = null, int position = 0)
	{
		// Unhooks from the previous tank before switching, so that tank's callbacks no longer
		// reach this panel.
		UnSubscribe();
		this.tank = tank;
		this.onSelect = onSelect;
		activeState.SetActive(true);
		resurrectionAwaitState.SetActive(false);
		readyToSpawnState.SetActive(false);
		restoreState.SetActive(false);
		highlightSelection.gameObject.SetActive(false);
		rtmCrewAbilityRenderer.SetData(tank);
		// Each call adds another TutorialElement. Its id is the unit's locale name, with
		// ":position" appended when position is above 0: position 2 gives "Name:2" and an arrow id
		// of "RTMCrewAbility_tutorial_point_Name:2".
		TutorialElement tutorialElement = rtmCrewAbilityRenderer.gameObject.AddComponent<TutorialElement>();
		tutorialElement.id = tank.tower.hangarUnit.unit.GetLocaleName();
		if (position > 0)
		{
			tutorialElement.id = tutorialElement.id + ":" + position;
		}
		rtmCrewAbilityRenderer.setArrowTutorElementId("RTMCrewAbility_tutorial_point_" + tutorialElement.id);
		Subscribe();
		TankChanged();
	}

	private void OnDestroy()
	{
		UnSubscribe();
	}

	public void OnBtnClick()
	{
		if (!tank.dead)
		{
			RTMModel.ToggleSelected(tank);
			GameControl.gameControl.camTarget = tank.tower.transform.position;
			if (onSelect != null)
			{
				onSelect();
			}
			return;
		}
		// A dead tank is respawned by click only in a tournament. The tower must be ready with no
		// network respawn started, GetBattleRemainingTimeM must be at least 5, and the battle must
		// have no end status.
		UnitTower tower = tank.tower;
		if (!(tank.tower == null) && !disabledTank && Tanks.Heap.currentBattleType == Tanks.BattleType.Tournament && tower.readyToRespawn && !tower.networkRespawnStarted && !(RTMModel.GetBattleRemainingTimeM() < 5.0) && RTMModel.gameEndStatus == RTMGameStatus.EndBattleType.None)
		{
			RespawnTank(tower);
		}
	}

	public void RespawnTank(UnitTower tower)
	{
		// Sends the respawn over the network first, then respawns locally and restores the
		// live-tank widgets.
		tower.vn.SendRespawn();
		readyToSpawnState.SetActive(false);
		tower.RespawnUnit();
		TankChanged();
		health.SetActive(true);
		reload.SetActive(true);
		activeState.SetActive(true);
		rtmCrewAbilityRenderer.activeState.GetComponent<UIWidget>().alpha = 1f;
	}

	private void OnDoubleClick()
	{
		if (!tank.dead)
		{
			RTMModel.SelectTank(tank);
		}
		GameControl.gameControl.camTarget = tank.tower.transform.position;
	}

	public void ShowHit(bool miss)
	{
		if (!tank.dead)
		{
			hitSprite.gameObject.SetActive(true);
			hitSpriteHideTime = Time.time + HIT_SHOW_TIME;
			hitSprite.color = ((!miss) ? hitColor : missColor);
		}
	}

	private void Subscribe()
	{
		if (tank != null)
		{
			tank.onChanged = TankChanged;
			tank.onShowHit = ShowHit;
		}
	}

	private void UnSubscribe()
	{
		if (tank != null)
		{
			// only this panel's handlers: the list's rebuild gives the tank a new panel before this one is destroyed
			tank.onChanged -= TankChanged;
			tank.onShowHit -= ShowHit;
		}
	}

	private void TankChanged()
	{
		string shortName = tank.tower.hangarUnit.GetName(".shortName");
		// Names longer than TankNameMaxLength keep their first 11 characters followed by "...", so
		// a 14-character name loses its last 3.
		labelName.text = shortName.Substring(0, Mathf.Min(TankNameMaxLength, shortName.Length));
		labelName.text += ((shortName.Length > TankNameMaxLength) ? "..." : string.Empty);
		iconTank.spriteName = Tanks.TankTypeIcon.GetIcon(tank.tower.tankType);
		float currentHP = tank.tower.HPAttribute.HP;
		float fullHP = tank.tower.HPAttribute.fullHP;
		// The bar shows lost health: 30 of 120 HP gives an x scale of 1 - 0.25 = 0.75, and full
		// health gives 0.
		float damageFraction = Mathf.Clamp01(Math.Min(1f, 1f - currentHP / fullHP));
		healthbar.transform.localScale = new Vector3(damageFraction, 1f, 1f);
		hp.text = currentHP + "/" + fullHP;
		// A disabled tank keeps the active layout and skips the selected and dead styling below.
		if (disabledTank)
		{
			activeState.SetActive(true);
			readyToSpawnState.SetActive(false);
			resurrectionAwaitState.SetActive(false);
			restoreState.SetActive(false);
			return;
		}
		labelName.color = ((!tank.selected) ? colorNameUnselected : colorNameSelected);
		background.color = colorBackgroundDefault;
		highlightSelection.gameObject.SetActive(tank.selected);
		if (!tank.dead)
		{
			return;
		}
		labelName.color = colorNameDead;
		background.color = colorBackgroundDead;
		reloadTint.transform.localScale = new Vector3(1f, 0f, 1f);
		hitSprite.gameObject.SetActive(false);
		highlightSelection.gameObject.SetActive(false);
		UnitTower tower = tank.tower;
		if (!(tower == null) && !(Query.instance.CurrentUser == null))
		{
			switch (Tanks.Heap.GameMode)
			{
			case Tanks._GameMode.Single:
				if (Tanks.Heap.currentBattleType == Tanks.BattleType.SingleCampaign)
				{
					if (Tanks.Heap.currentCampaign.difficulty == Tanks.ServerDifficulty.Easy)
					{
						// Easy campaigns offer no restore. The tank is only marked disabled here,
						// and the next refresh shows it with the active layout.
						disabledTank = true;
					}
					else
					{
						activeState.SetActive(false);
						restoreState.SetActive(true);
						health.SetActive(false);
						reload.SetActive(false);
						// The price label appears only when the user's gold covers
						// TankRestorePrice; otherwise the not-enough state is shown.
						bool flag = Query.instance.CurrentUser.gold >= Query.instance.TankRestorePrice;
						labeRestorePrice.gameObject.SetActive(flag);
						labeRestorePrice.text = string.Empty + Query.instance.TankRestorePrice;
						restoreStateNotEnough.SetActive(!flag);
					}
				}
				break;
			case Tanks._GameMode.Multi:
				if (Tanks.Heap.currentBattleType == Tanks.BattleType.Tournament)
				{
					if (!tower.readyToRespawn)
					{
						activeState.SetActive(false);
						resurrectionAwaitState.SetActive(true);
						health.SetActive(false);
						reload.SetActive(false);
					}
					else
					{
						resurrectionAwaitState.SetActive(false);
						readyToSpawnState.SetActive(true);
						// Once the tower is ready, the tank respawns automatically under the same
						// remaining-time and game-end checks a click uses.
						if (!(RTMModel.GetBattleRemainingTimeM() < 5.0) && RTMModel.gameEndStatus == RTMGameStatus.EndBattleType.None)
						{
							RespawnTank(tank.tower);
						}
					}
				}
				break;
			}
		}
	}

	private void Update()
	{
		if (tank == null)
		{
			return;
		}
		// Dead tanks only update the respawn countdown, and only in multiplayer tournaments while
		// the tower is not yet ready.
		if (tank.dead)
		{
			Tanks._GameMode gameMode = Tanks.Heap.GameMode;
			if (gameMode != Tanks._GameMode.Multi || Tanks.Heap.currentBattleType != Tanks.BattleType.Tournament)
			{
				return;
			}
			UnitTower tower = tank.tower;
			if (!(tower == null) && !tower.readyToRespawn)
			{
				int respawnRemainingTime = tower.GetRespawnRemainingTime();
				resTime.text = respawnRemainingTime.ToString();
				// The bar fills as the remaining respawn time falls, clamped to 0..1.
				resBar.transform.localScale = new Vector3(Mathf.Clamp((float)(1.0 - respawnRemainingTime / tower.respawnTime), 0f, 1f), 1f, 1f);
			}
			return;
		}
		// The hit flash fades linearly from alpha 0.6: with 0.25 s left it is 0.6 * 0.25 / 1 =
		// 0.15.
		if (hitSpriteHideTime != 0f && Time.time < hitSpriteHideTime)
		{
			calcHitColor = hitSprite.color;
			calcHitColor.a = HIT_SHOW_ALPHA * (Mathf.Clamp(hitSpriteHideTime - Time.time, 0f, HIT_SHOW_TIME) / HIT_SHOW_TIME);
			hitSprite.color = calcHitColor;
		}
		else
		{
			hitSpriteHideTime = 0f;
			hitSprite.gameObject.SetActive(false);
		}
		if (!shouldCheckIfEnoughAmmo)
		{
			return;
		}
		UnitTower tower2 = tank.tower;
		bool hasAmmo = tank.tower.HasAmmo();
		// Reload progress is shown while it is below 1; after that the tint follows shot progress
		// instead.
		float reloadProgress = tower2.GetReloadProgress();
		if (!(reloadProgress < 1f))
		{
			reloadProgress = tower2.GetShootProgress();
		}
		// Without ammo the tint collapses to zero height, and the not-enough-ammo icon is shown
		// once.
		reloadTint.transform.localScale = ((!hasAmmo) ? new Vector3(1f, 0f, 1f) : new Vector3(1f, Math.Min(1f, reloadProgress), 1f));
		if (shouldCheckIfEnoughAmmo && !hasAmmo)
		{
			shouldCheckIfEnoughAmmo = false;
			iconNotEnoughAmmo.gameObject.SetActive(true);
		}
	}
}
