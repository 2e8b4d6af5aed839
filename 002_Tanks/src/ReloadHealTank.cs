/*
 * Shows one hangar tank's crew and ammo status with prices to heal the crew and reload shells, and
 * in event mode to resurrect a destroyed tank. Show stores the tank, callback and mode and
 * subscribes SetData to the tank's onChanged, so any change to the tank redraws the window;
 * OnDestroy removes that subscription. SetData derives every label from the tank and the user's
 * shell stock. Each action handler sends a request whose completion runs SetData again. In event
 * mode the tank's hp comes from the squad data of the first listed mission event.
 */
using System;
using UnityEngine;
using System.Linq;

public class ReloadHealTank : UIMenu
{
	public UIWidget crewContainer;
	public UIWidget ammoContainer;
	public UIWidget eventContainer;
	public UIWidget hangarContainer;

	public UIPanel tankRendererContainer;

	public UIWidget emptyCrewContainer;
	public UIWidget woundedCrewContainer;
	public UIWidget readyCrewContainer;

	public UIWidget readyAmmoContainer;
	public UIWidget loadAmmoContainer;

	public UISprite ammoIcon;
	public UISprite ammoMoneyIcon;
	public UISprite ammoGoldIcon;

	public UILabel ammoGoldPrice;
	public UILabel ammoMoneyPrice;
	public UILabel ammoCountLabel;
	public UILabel ammoCountLabel2;
	public UILabel crewHealPrice;
	public UILabel ammoLoadPriceLabel;
	public UILabel woundLabel;

	public Color fullAmmoColor;
	public Color emptyAmmoColor;

	public UIButton crewButton;
	public UIButton ammoButton;

	public UIGrid grid;

    public UILabel restoreKitAmountLabel;
    public UISprite restoreResourceIcon;
    public UILabel restorePrice;

    public UIButton goldRestoreButton;
    public UIButton kitRestoreButton;

	public GameObject hangarTankPrefab;

	private Action callback;
	private Tanks.HangarUnit tank;
	private HangarTankRenderer tankRenderer;
	private bool isEvent;
	
	public void Awake()
	{
		// The preview's collider is disabled so the renderer takes no clicks inside the popup.
		GameObject tankRenderObject = NGUITools.AddChild(tankRendererContainer.gameObject, hangarTankPrefab);
		tankRenderer = tankRenderObject.GetComponent<HangarTankRenderer>();
		tankRenderObject.GetComponent<BoxCollider>().enabled = false;
	}

	public void OnDestroy()
	{
		if (tank != null)
		{
			tank.onChanged -= SetData;
		}
	}

	public static void Show(Tanks.HangarUnit selectedTank, Action callback, bool isEvent = false)
	{
		GameObject winObj = Create<UIRoot, ReloadHealTank>(
			"GUI/popups/hangar/ReloadHealTankScreen",
			Vector4.zero);
		ReloadHealTank win = winObj.GetComponent<ReloadHealTank>();
		win.callback = callback;
		win.isEvent = isEvent;
		// Detaches SetData from any tank the window already held before subscribing to the new
		// one, so the old tank's changes no longer redraw this window.
		if (win.tank != null)
		{
			win.tank.onChanged -= win.SetData;
		}
		win.tank = selectedTank;
		if (win.tank != null)
		{
			win.tank.onChanged += win.SetData;
		}
		win.Init(win.SetData);
	}

	public void SetData()
    {
		tankRenderer.SetTank(tank);
		tankRenderer.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		
		int hp = tank.GetBaseMaxHp();
        if (isEvent)
        {
            var userMissionEvents = EventService.Instance.ListUserMissionEvents().FirstOrDefault();
            UserMissionEvent userMissionEvent = userMissionEvents.Value;
            // Finds this tank's state in the event squad by unit id. With no squad data or no
            // match, hp falls back to the base max hp.
            UnitState squadData = userMissionEvents.Value.squadData == null ? null : userMissionEvents.Value.squadData.Find(unit => tank.id == unit.unitId);
			
			hp = squadData == null ? tank.GetBaseMaxHp() : squadData.hp;
			// A tank with no hp left swaps to the event container and dims and disables the crew
			// and ammo buttons, so only resurrection is offered.
			if (hp <= 0)
			{
				eventContainer.gameObject.SetActive(true);
				hangarContainer.gameObject.SetActive(false);
				
				ammoContainer.alpha = 0.5f;
				crewContainer.alpha = 0.5f;
				
				crewButton.enabled = false;
				ammoButton.enabled = false;
			}
			else
			{
				eventContainer.gameObject.SetActive(false);
				hangarContainer.gameObject.SetActive(true);
				
				ammoContainer.alpha = 1.0f;
				crewContainer.alpha = 1.0f;
				
				crewButton.enabled = true;
				ammoButton.enabled = true;
			}

            // The kit count equals the Restore bonus count. With one or more kits the kit button
            // shows at a price of 1. At zero or below, the gold button shows with the resurrect
            // cost from settings.
            int bonusCount = userMissionEvent.GetBonus(Cell.BonusType.Restore);
            int restoreKitCount = bonusCount != 0 ? bonusCount : 0;
			
			restoreKitAmountLabel.text = restoreKitCount.ToString();
			restorePrice.text = restoreKitCount <= 0 ? Settings.Get<JSONObject>(Def.MissionEventResurrectTankCost).n.ToString() : 1.ToString();
			restoreResourceIcon.spriteName = restoreKitCount <= 0 ? "gold" : "restore_icon_01";
			
			goldRestoreButton.gameObject.SetActive(restoreKitCount <= 0);
			kitRestoreButton.gameObject.SetActive(restoreKitCount > 0);
        }
		else
		{
			eventContainer.gameObject.SetActive(false);
			hangarContainer.gameObject.SetActive(true);
			
			ammoContainer.alpha = 1.0f;
			crewContainer.alpha = 1.0f;
			
			crewButton.enabled = true;
			ammoButton.enabled = true;
		}

		ammoContainer.gameObject.SetActive(true);
		crewContainer.gameObject.SetActive(true);

		// Exactly one crew state shows: empty when there is no crew, wounded when the wound list
		// is non-empty, and ready otherwise. The wound label's localization key is the first
		// wound's type plus "Wound".
		emptyCrewContainer.gameObject.SetActive(tank.crew == null);
		woundedCrewContainer.gameObject.SetActive(tank.crew != null && tank.crew.wounds != null && tank.crew.wounds.Count > 0);
		woundLabel.text = Localization.Get(tank.crew == null || tank.crew.wounds == null || tank.crew.wounds.Count <= 0 ? string.Empty : tank.crew.wounds[0].type.ToString() + "Wound");
		readyCrewContainer.gameObject.SetActive(tank.crew != null && (tank.crew.wounds == null || tank.crew.wounds.Count == 0));
		
		readyAmmoContainer.gameObject.SetActive(!tank.IsLowAmmo() && !tank.IsNoAmmo());
		loadAmmoContainer.gameObject.SetActive(tank.IsLowAmmo() || tank.IsNoAmmo());
		ammoIcon.spriteName = tank.IsNoAmmo() ? "status_ammo_01" : "status_ammo_02";

		ammoCountLabel.text = ammoCountLabel2.text = string.Format(Localization.Get("restoreWindow.ammoCountValue"),
            (tank.shell_num + tank.extra_shell_num), tank.unit.ammoSize);
		ammoCountLabel.color = tank.IsLowAmmo() ? emptyAmmoColor : fullAmmoColor;
		
		crewHealPrice.text = tank.crew == null ? string.Empty : string.Format("{0}", tank.crew.GetHealCost());

		// A missing shell type, or one with id 0, falls back to the unit's default shell. This
		// price calculation matches the one in OnReloadClick, so both must change together.
		Tanks.ShellShop shell = tank.shell_type == null || tank.shell_type.id == 0 ? Query.instance.GetDefaultShell(tank.unit) : tank.shell_type;
		int ammoCount = tank.unit.ammoSize - tank.shell_num - tank.extra_shell_num;
		Tanks.UserShell userShell = Query.instance.GetUserShell(shell.id);
		// This is the number of shells needed beyond the user's stock. When stock covers the gap
		// it is zero or negative, the label reads fromStorage and both price rows are hidden.
		int ammoToIncrease = ammoCount - (userShell == null ? 0 : userShell.num);
		ammoLoadPriceLabel.text = Localization.Get(ammoToIncrease > 0 ? "restoreWindow.ammoPrice" : "restoreWindow.fromStorage");
		ammoMoneyIcon.gameObject.SetActive(ammoToIncrease > 0 && shell.money > 0);
		ammoMoneyPrice.gameObject.SetActive(ammoToIncrease > 0 && shell.money > 0);
		ammoGoldIcon.gameObject.SetActive(ammoToIncrease > 0 && shell.gold > 0);
		ammoGoldPrice.gameObject.SetActive(ammoToIncrease > 0 && shell.gold > 0);
		
		// The charge is rounded up to whole clips. For example, ammoSize 30, 10 loaded, 5 in stock
		// and clipsize 4 leave 15 to buy; 15 % 4 = 3, so 1 more is added and 16 shells are priced.
		int ammoInClip = ammoToIncrease % tank.unit.clipsize;
		int expectedSize = (ammoInClip <= 0) ? 0 : (tank.unit.clipsize - ammoInClip);
		int goldCount = (int)((ammoToIncrease + expectedSize) * shell.gold);
		int moneyCount =  (int)((ammoToIncrease + expectedSize) * shell.money);
		ammoMoneyPrice.text = string.Format("{0}", moneyCount);
		ammoGoldPrice.text = string.Format("{0}", goldCount);

		if (tank.crew != null)
		{
			crewHealPrice.text = string.Format("{0}", tank.crew.GetHealCost());
		}

		grid.Reposition();
	}

	public void OnBtnBackClick()
	{
		if(callback != null)
		{
			callback();
		}

		Close();
	}

	/// <summary>
	/// Assigns the first crew that has no tank to this tank and returns with the window still open.
	/// Only when every crew already has a tank does it open the hangar crew view and close.
	/// </summary>
	public void OnHangarCrewClick()
	{
		foreach (Tanks.UserCrew crew in Query.instance.userCrews)
		{
			if (Query.instance.GetCrewTank(crew) == null)
			{
				Query.instance.AddCrew(tank, crew);
				return;
			}
		}
		MainScreen.instance.ShowHangarAndSwitchToCrew(tank);
		Close();
	}

	public void OnHangarClick()
	{
		MainScreen.instance.ShowHangarAndSwitchToTank(tank);
		Close();
	}

	public void OnReloadClick()
	{
		Tanks.ShellShop shell = tank.shell_type == null || tank.shell_type.id == 0 ? Query.instance.GetDefaultShell(tank.unit) : tank.shell_type;
		int ammoCount = tank.unit.ammoSize - tank.shell_num - tank.extra_shell_num;
		Tanks.UserShell userShell = Query.instance.GetUserShell(shell.id);
		// Unlike in SetData, the shortfall is clamped at zero, so a fully stocked reload is priced
		// at 0 gold and 0 money. The request asks for ammoSize minus extra shells, and OnReload
		// redraws afterwards.
		int ammoToIncrease = Math.Max(0, ammoCount - (userShell == null ? 0 : userShell.num));
		int ammoInClip = ammoToIncrease % tank.unit.clipsize;
		int expectedSize = (ammoInClip <= 0) ? 0 : (tank.unit.clipsize - ammoInClip);
		int moneyCount = (int)((ammoToIncrease + expectedSize) * shell.money);
		int goldCount =  (int)((ammoToIncrease + expectedSize) * shell.gold);
		Query.instance.AssignAmmo(shell, goldCount, moneyCount, tank.id, shell.id,
            tank.unit.ammoSize - tank.extra_shell_num, 0, OnReload);
	}

	private void OnReload(string result)
	{
		SetData();
	}

	public void OnHealClick()
	{
		Query.instance.HealCrew(tank.crew, () =>
		{
			SetData();
		});
	}

    public void OnRestoreClick()
    {
		// Resurrects the tank in the first listed mission event using a kit. OnSuccess redraws the
		// window, and OnError shows the error key.
		var userMissionEvent = EventService.Instance.ListUserMissionEvents().FirstOrDefault();
        EventService.Instance.ResurrectEventTank(userMissionEvent.Value.id, tank, null, OnSuccess, OnError);
    }

    /// <summary>
    /// With enough gold it shows a wait screen and buys one Restore bonus. Once that succeeds, it
    /// re-reads the first mission event and resurrects the tank. With too little gold it opens the
    /// purchase menu instead. The wait screen stays up across both requests until OnSuccess or
    /// OnError hides it.
    /// </summary>
    public void OnRestoreForGoldClick()
    {
        if (Query.instance.CurrentUser.gold < Settings.Get<JSONObject>(Def.MissionEventResurrectTankCost).n)
        {
            PurchaseMenu.Show(true, null);
            return;
        }
        else
        {
            ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
        }
		var userMissionEvents = EventService.Instance.ListUserMissionEvents().FirstOrDefault();
        EventService.Instance.BuyBonus(userMissionEvents.Value.id, Cell.BonusType.Restore, true, null, result =>
        {
			var userMissionEventsSecond = EventService.Instance.ListUserMissionEvents().FirstOrDefault();
            EventService.Instance.ResurrectEventTank(userMissionEventsSecond.Value.id, tank, null,
                OnSuccess, OnError);
        }, OnError);
    }

    /// <summary>
    /// A null result only hides the wait screen and shows no dialog.
    /// </summary>
    private void OnError(RequestResult result)
    {
        ActionScreen.Hide();
        if (result != null)
        {
            DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
        }
    }

    private void OnSuccess(RequestResult result)
    {
        ActionScreen.Hide();
        SetData();
    }
}
