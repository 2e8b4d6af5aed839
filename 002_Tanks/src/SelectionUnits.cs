/*
 * Drives the squad selection popup: Show creates the menu, and once Init finishes, SetData seeds a
 * five-slot id array from the context, drops invalid entries, and draws the slots, power-ups and
 * recommended power. selectedTankIds is the shared state: 0 marks an empty slot, and indices at or
 * above context.maxTanksAllowed are locked. Clicks from the own-tank list or the mercenary tab add
 * a tank to the first free slot or remove it, keeping Heap.selectedSquadTotalPower in step.
 * OnBattleClick asks the context whether the fight may start, checks that hired tanks still exist,
 * may reload the clan, then hands the id array to the callback and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks;
using UnityEngine;
using Random = UnityEngine.Random;

public class SelectionUnits : UIMenu {
    /// <summary>
    /// Size of selectedTankIds; selectedTankContainers must supply at least this many containers,
    /// since slot loops index selectedSlots up to this count.
    /// </summary>
    public const int MAX_SLOTS_COUNT = 5;

    /// <summary>
    /// Set by Show; the SetData lambda reads this field rather than a local.
    /// </summary>
    public static SelectionUnits instance;

    public SelectionContext context;

    public UIButton tab1;
    public UIButton tab2;
    public UISprite tab1Bg;
    public UISprite tab2Bg;
    public UILabel tab1Label;
    public UILabel tab2Label;

    public UIButton button;
    public UIButton buttonDefenders;

    public GameObject selectionTankPrefab;
    public GameObject selectedTankPrefab;

    public UIGrid tanksGrid;
    public UIScrollView tankScrollView;
    public UILabel selectedPowerLabel;

    public UILabel recommSquadPower;
    public GameObject recommPowerWidget;
    public GameObject calculatingPowerWidget;

    public UILabel requiredlabel;

    public UIGrid selectedPowerUpGrid;

    public GameObject selectedPowerUpPrefab;

    public UILabel gameType;
    public UIWidget powerUpContainer;

    public UIWidget leftTanksContainer;
    public UIWidget[] selectedTankContainers;
    public UIWidget ownTanksContainer;
    public MercenariesTabContent mercenaryTanksContainer;

    private List<SelectedUnitSlot2> selectedSlots = new List<SelectedUnitSlot2>();

    private List<SelectionUnitSlot> tankList = new List<SelectionUnitSlot>();

    /// <summary>
    /// Holds a hangar unit id per slot, or 0 for an empty slot; this same array is passed to the
    /// context checks and to the battle callback.
    /// </summary>
    private int[] selectedTankIds = new int[MAX_SLOTS_COUNT];
    /// <summary>
    /// Hangar ordered by descending power; SelectMaxPowerfulUnit and GetSumPowerOfTopTanks rely on
    /// this order.
    /// </summary>
    private List<HangarUnit> sortedHangarTanks;


    public const int MAX_HIRED_TANKS = 5;

    private Action<int[]> callbackBattle;

    private Action onCancel;


    /// <summary>
    /// Builds one selected-slot widget per container, giving each its slot index and a back
    /// reference so slot clicks can reach this menu.
    /// </summary>
    public void Awake() {
        int transformIndex = 0;
        foreach (UIWidget container in selectedTankContainers) {
            GameObject selectedTank = NGUITools.AddChild(container.gameObject, selectedTankPrefab);
            selectedSlots.Add(selectedTank.GetComponent<SelectedUnitSlot2>());
            selectedTank.GetComponent<SelectedUnitSlot2>().su = this;
            selectedTank.GetComponent<SelectedUnitSlot2>().index = transformIndex;
            NGUIToolsExt.BringForwardInParent(container.gameObject, selectedTank);
            transformIndex++;
        }

      

        // Exactly three power-up children are created, matching the three that FillPowerUps reads
        // by child index.
        for (int i = 0; i < 3; i++) {
            GameObject slot = NGUITools.AddChild(selectedPowerUpGrid.gameObject, selectedPowerUpPrefab);
            NGUIToolsExt.BringForwardInParent(selectedPowerUpGrid.gameObject, slot);
            transformIndex++;
        }
    }

    /// <summary>
    /// SetData is deferred until Init invokes its callback, so data is bound only after the menu is
    /// set up.
    /// </summary>
    public static SelectionUnits Show(Action<int[]> callback, SelectionContext context) {
        instance = UIMenu.Create<UIRoot, SelectionUnits>("GUI/popups/tankSelection/SelectionUnits").GetComponent<SelectionUnits>();
        instance.Init(() => instance.SetData(callback, context));
        return instance;
    }

    /// <summary>
    /// The callback receives selectedTankIds itself, with 0 in unused slots, and the menu closes
    /// whether or not a callback was set.
    /// </summary>
    private void CallBackBattle() {
        if (callbackBattle != null) {
            callbackBattle(selectedTankIds);
        }
        Close();
    }

    /// <summary>
    /// Clears locked slots, ids with no hangar unit, tanks the context rejects, and duplicates. For
    /// [7,7,...], slot 0 sees two 7s and is cleared, then slot 1 sees one and keeps it, so the last
    /// duplicate survives.
    /// </summary>
    private void FilterIncorrectTanks() {
        for (int i = 0; i < 5; i++) {
            if (i >= context.maxTanksAllowed) {
                selectedTankIds[i] = 0;
            } else {
                HangarUnit tank = Query.instance.GetHangarUnitByID(selectedTankIds[i]);
                if (tank == null || !context.IsTankAvailable(tank) || selectedTankIds.Count(value => tank.id == value) > 1) {
                    selectedTankIds[i] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the power total from zero, because SetTank adds each tank's power onto
    /// Heap.selectedSquadTotalPower. Every nonzero id must resolve to a unit, which
    /// FilterIncorrectTanks ensures beforehand.
    /// </summary>
    private void FillSelectedTanks() {
        Heap.selectedSquadTotalPower = 0;
        for (int i = 0; i < context.maxTanksAllowed; i++) {
            if (selectedTankIds[i] == 0) {
                selectedSlots[i].SetEmpty();
            } else {
                SetTank(i, Query.instance.GetHangarUnitByID(selectedTankIds[i]));
            }
        }

        for (int i = context.maxTanksAllowed; i < MAX_SLOTS_COUNT; i++) {
            selectedSlots[i].SetLocked();
        }

        selectedPowerLabel.text = Heap.selectedSquadTotalPower.ToString();
    }

    /// <summary>
    /// Invalid items are collected first and removed afterwards, since removing from a List while
    /// enumerating it with foreach throws.
    /// </summary>
    private void FilterIncorrectPowerUps() {
        List<UserItem> wrongItems = new List<UserItem>();
        foreach (UserItem item in Heap.selectedPowerUps) {
            if (item == null || item.amount <= 0) {
                wrongItems.Add(item);
            }
        }
        foreach (UserItem wrongItem in wrongItems) {
            Heap.selectedPowerUps.Remove(wrongItem);
        }
    }

    /// <summary>
    /// Slot i shows the selected power-up at i if there is one, else an empty clickable slot if i
    /// is below the unlocked count, else a locked slot that offers to buy an unlock. With
    /// powerSlots 2 and one selection, the slots become item, empty, locked. It also serves as the
    /// refresh callback for the picker and the unlock purchase.
    /// </summary>
    private void FillPowerUps() {
        int lastSlot = Mathf.Min(3, Query.instance.CurrentUser.powerSlots); // last visible slot of power-ups
        for (int i = 0; i < 3; i++) {
            Transform powerUp = selectedPowerUpGrid.transform.GetChild(i);
            if (i < Heap.selectedPowerUps.Count) {
                powerUp.GetComponent<SelectedPowerUpSlot>().SetData(Heap.selectedPowerUps[i]);
                powerUp.GetComponent<UIButton>().onClick = new List<EventDelegate>() { new EventDelegate(OnPowerUpClick) };
            } else {
                if (i < lastSlot) {
                    powerUp.GetComponent<SelectedPowerUpSlot>().ShowEmptySlot();
                    powerUp.GetComponent<UIButton>().onClick = new List<EventDelegate>() { new EventDelegate(OnPowerUpClick) };
                } else {
                    powerUp.GetComponent<SelectedPowerUpSlot>().ShowLockedSlot();
                    powerUp.GetComponent<UIButton>().onClick = new List<EventDelegate>() { new EventDelegate(OnLockedPowerUpSlotClick) };
                }
            }
        }
        selectedPowerUpGrid.Reposition();
    }

    private void OnPowerUpClick() {
        SelectPowerUpMenu.Show(FillPowerUps);
    }

    private void OnLockedPowerUpSlotClick() {
        Query.instance.ConfirmBuyPowerUpUnlockSlot(FillPowerUps);
    }

    /// <summary>
    /// The order matters: context must be set before FillTankList reads context.useHp, and
    /// sortedHangarTanks must exist before the list, filtering and auto-fill use it.
    /// </summary>
    public void SetData(Action<int[]> callback, SelectionContext context) {
        this.context = context;
        gameType.text = GetLocaleGameType();

        sortedHangarTanks = Query.instance.GetHangar().OrderByDescending(o => o.power).ToList();
        FillTankList();

        // The context's preselection seeds the slots, then filtering must run before
        // FillSelectedTanks.
        context.selectedTanks.CopyTo(selectedTankIds, 0);
        FilterIncorrectTanks();
        FillSelectedTanks();

        // When the mode has no power-ups, any previous selection is cleared; otherwise free
        // power-up slots are filled before invalid items are dropped.
        if (!context.powerUpsAvailable) {
            Heap.selectedPowerUps.Clear();
        } else {
            Query.instance.FillFreePowerUpSlots();
        }

        powerUpContainer.gameObject.SetActive(context.powerUpsAvailable);
        FilterIncorrectPowerUps();
        FillPowerUps();

        button.gameObject.SetActive(context.isBattle);
        buttonDefenders.gameObject.SetActive(!context.isBattle);


        UpdateRecommendedPower();

        callbackBattle = callback;

        // Auto-fill only runs when no preselected tank survived filtering and the context asks for
        // it.
        if (selectedTankIds.All(value => value == 0) && context.useAutoFill) {
            FillFreeTankSlots();
        }

        requiredlabel.gameObject.SetActive(false);
        CheckReadyButton();
    }

    /// <summary>
    /// Menus not listed give an empty string; multiplayer keys end with the current battle type's
    /// name.
    /// </summary>
    public static string GetLocaleGameType() {
        string gameTypeName = string.Empty;

        switch (Heap.menu) {
            case _Menu.NetworkAwait:
            case _Menu.MultiPlayer:
                gameTypeName = Localization.Get("selectionUnits.Multi." + Heap.currentBattleType);
                break;
            case _Menu.DailyMission:
                gameTypeName = Localization.Get("selectionUnits.Single.SingleDailyMission");
                break;
            case _Menu.Practice:
                gameTypeName = Localization.Get("selectionUnits.Single.SinglePractice");
                break;
            case _Menu.CampaignMenu:
                gameTypeName = Localization.Get("selectionUnits.Single.SingleCampaign");
                break;
            case _Menu.Arena:
                gameTypeName = Localization.Get("selectionUnits.Single.Arena");
                break;
            case _Menu.EventMissions:
                gameTypeName = Localization.Get("selectionUnits.Single.EventMissions");
                break;
        }

        return gameTypeName;
    }

    /// <summary>
    /// Recreates one list slot per hangar tank in power order, each wired to OnTankClick, then
    /// re-lays the grid and scrolls back to the start.
    /// </summary>
    public void FillTankList() {
        UIUtility.ClearUIGridOrTable(tanksGrid.transform);
        tankList.Clear();

        for (int i = 0; i < sortedHangarTanks.Count; i++) {
            GameObject slot = NGUITools.AddChild(tanksGrid.gameObject, selectionTankPrefab);
            slot.name = "item_" + i;
            SelectionUnitSlot unitSlot = slot.GetComponent<SelectionUnitSlot>();
            unitSlot.su = this;
            unitSlot.SetTank(sortedHangarTanks[i], context.useHp, OnTankClick);
            tankList.Add(unitSlot);
        }

        tanksGrid.Reposition();
        tankScrollView.ResetPosition();
    }

    private float fxUpdateTime;
    /// <summary>
    /// Refreshes recommended power every 10 seconds; subtracting the interval keeps leftover time,
    /// so an accumulated 10.3 carries 0.3 into the next period.
    /// </summary>
    void Update() {
        fxUpdateTime += Time.deltaTime;
        if (fxUpdateTime >= POWER_UPDATE_INTERVAL) {
            fxUpdateTime -= POWER_UPDATE_INTERVAL;
            UpdateRecommendedPower();
        }
    }

    /// <summary>
    /// Counts nonzero ids across all five slots; both buttons share the result, though SetData
    /// shows only one of them.
    /// </summary>
    public void CheckReadyButton() {
        int count = 0;
        for (int i = 0; i < selectedTankIds.Count(); i++) {
            if (selectedTankIds[i] != 0) {
                count++;
            }
        }

        var isEnabled = count > 0 && count <= context.maxTanksAllowed;
        button.isEnabled = isEnabled;
        buttonDefenders.isEnabled = isEnabled;
    }

    /// <summary>
    /// Scans only unlocked slots, so ids left in locked slots are ignored; asking for 0 returns
    /// true whenever an unlocked slot is empty.
    /// </summary>
    public bool TankContainsInSelected(int id) {
        for (int i = 0; i < context.maxTanksAllowed; i++) {
            if (selectedTankIds[i] == id) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Searches only the own hangar, so mercenary ids return null.
    /// </summary>
    public HangarUnit GetHangarTankByID(int id) {
        for (int i = 0; i < sortedHangarTanks.Count; i++) {
            if (sortedHangarTanks[i].id == id) {
                return sortedHangarTanks[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Because the hangar is sorted by descending power, the first unselected available unit is the
    /// strongest; if none qualifies, a dialog offers the tank shop.
    /// </summary>
    public void SelectMaxPowerfulUnit(int index) {
        bool emptySlot = true;
        foreach (HangarUnit unit in sortedHangarTanks) {
            if (TankContainsInSelected(unit.id) || !context.IsTankAvailable(unit)) {
                continue;
            }

            SetTank(index, unit);
            emptySlot = false;
            break;
        }
        if (emptySlot) {
            DialogScreen.Show(Localization.Get("selectionUnits.BuyMore"), Localization.Get("ACTION"), delegate {
                MainScreen.instance.ShowTankShop();
            });
        }
    }

    /// <summary>
    /// Fills the first empty unlocked slot; with null, an already selected tank or no free slot,
    /// nothing changes.
    /// </summary>
    public void OnTrySetTank(HangarUnit tank) {
        if (tank == null) {
            return;
        }

        if (TankContainsInSelected(tank.id)) {
            return;
        }

        for (int i = 0; i < context.maxTanksAllowed; i++) {
            if (selectedTankIds[i] == 0) {
                SetTank(i, tank);
                break;
            }
        }
    }

    /// <summary>
    /// Adds the tank's power to the running total, so callers fill a slot only after it was emptied
    /// or the total was reset.
    /// </summary>
    private void SetTank(int slotIndex, HangarUnit tank) {
        selectedTankIds[slotIndex] = tank.id;
        Heap.selectedSquadTotalPower += tank.power;
        selectedSlots[slotIndex].SetTank(tank);
        UpdateTank(tank, slotIndex);
        selectedPowerLabel.text = Heap.selectedSquadTotalPower.ToString();
        CheckReadyButton();
    }

    /// <summary>
    /// Marks the matching own-tank list entry with its slot index, or -1 for not selected; a tank
    /// not found there is passed to the mercenary tab instead.
    /// </summary>
    public void UpdateTank(HangarUnit tank, int slotIndex) {
        foreach (var t in tankList) {
            if (tank.id == t.tank.id) {
                t.UpdateTank(slotIndex);
                return;
            }
        }

        mercenaryTanksContainer.UpdateTank(tank);
    }

    /// <summary>
    /// Adds the powers of the strongest tanks; with powers 900, 700, 500 and count 4, the loop runs
    /// three times and gives 2100.
    /// </summary>
    private int GetSumPowerOfTopTanks(int count) {
        int result = 0;

        for (int i = 0; i < Mathf.Min(sortedHangarTanks.Count, count); i++) {
            result += sortedHangarTanks[i].power;
        }
        return result;
    }

    private const float POWER_UPDATE_INTERVAL = 10;

    /// <summary>
    /// Multiplayer asks FightService for the value and shows a calculating widget until
    /// ShowRecommendedPower is called back; battle types not mapped send MissionType.None. Single
    /// player computes it locally and shows 0 for unlisted battle types. Other game modes change
    /// nothing.
    /// </summary>
    public void UpdateRecommendedPower() {
        switch (Heap.GameMode) {
            case _GameMode.Multi:
                MissionType mission = MissionType.None;

                switch (Heap.currentBattleType) {
                    case BattleType.DeathMatch:
                    case BattleType.Duel:
                        mission = MissionType.PvPDeathmatch;
                        break;
                    case BattleType.Tournament:
                        mission = MissionType.PvPBaseVsBase;
                        break;
                }

                recommPowerWidget.SetActive(false);
                calculatingPowerWidget.SetActive(true);

                FightService.Instance.GetRecommendedPower(mission, Heap.selectedSquadTotalPower, null, ShowRecommendedPower);
                break;

            case _GameMode.Single:

                int calculatedPower = 0;

                switch (Heap.currentBattleType) {
                    case BattleType.RadarMissions:
                    case BattleType.EventMission:
                    case BattleType.AsynchronousPvP:
                    case BattleType.Tournament:
                        calculatedPower = GetSumPowerOfTopTanks(context.maxTanksAllowed);
                        break;

                    case BattleType.SingleCampaign:
                        calculatedPower = Heap.currentCampaign.unitPower;
                        break;
                }

                ShowRecommendedPower(calculatedPower);
                break;
        }
    }

    private void ShowRecommendedPower(int recommPower) {
        recommPowerWidget.SetActive(true);
        calculatingPowerWidget.SetActive(false);

        recommSquadPower.text = recommPower.ToString();
    }

    void OnGUI() {

    }



    /// <summary>
    /// Fills empty tank slots and free power-up slots, then redraws the power-up row.
    /// </summary>
    public void AutoAssignClick() {
        FillFreeTankSlots();
        Query.instance.FillFreePowerUpSlots();
        FillPowerUps();
    }

    /// <summary>
    /// Picks by descending base max HP rather than power; each empty unlocked slot takes the first
    /// unselected available unit, and slots stay empty once none remain.
    /// </summary>
    private void FillFreeTankSlots() {
        List<HangarUnit> tempSortedTanks = sortedHangarTanks.OrderByDescending(unit => unit.GetBaseMaxHp()).ToList();

        for (int i = 0; i < context.maxTanksAllowed; i++) {
            if (selectedTankIds[i] != 0) {
                continue;
            }
            foreach (HangarUnit unit in tempSortedTanks) {
                if (TankContainsInSelected(unit.id) || !context.IsTankAvailable(unit)) {
                    continue;
                }

                SetTank(i, unit);
                break;
            }
        }
        for (int i = context.maxTanksAllowed; i < MAX_SLOTS_COUNT; i++) {
            selectedSlots[i].SetLocked();
        }
    }

    /// <summary>
    /// The tank's power is subtracted before the slot search, then the first unlocked slot holding
    /// its id is emptied and its list entry is marked not selected with -1.
    /// </summary>
    public void DeselectTank(HangarUnit tank) {
        Heap.selectedSquadTotalPower -= tank.power;
        for (int i = 0; i < context.maxTanksAllowed; i++) {
            if (selectedTankIds[i] == tank.id) {
                selectedTankIds[i] = 0;
                selectedSlots[i].SetEmpty();
                break;
            }
        }
        selectedPowerLabel.text = Heap.selectedSquadTotalPower.ToString();

        UpdateTank(tank, -1);
    }


    /// <summary>
    /// Swaps active and inactive tab sprites and label colours and shows the own-tank list.
    /// </summary>
    public void OnMyVehiclesTabClick() {
        tab1.normalSprite = "tab_01";
        tab2.normalSprite = "tab_inactive_01";
        tab1Label.color = new Color32(223, 232, 187, 255);
        tab2Label.color = new Color32(137, 138, 71, 255);
        ownTanksContainer.gameObject.SetActive(true);
        mercenaryTanksContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Refused with an info dialog when the context forbids mercenaries; otherwise the tab switches
    /// and the hired tanks are reloaded.
    /// </summary>
    public void OnHireVehiclesTabClick() {
        if (!context.canUseMercenaries) {
            DialogScreen.ShowInfo(Localization.Get("selectionUnits.noMercsAllowed"));
            return;
        }
        tab1.normalSprite = "tab_inactive_01";
        tab2.normalSprite = "tab_01";
        tab1Label.color = new Color32(137, 138, 71, 255);
        tab2Label.color = new Color32(223, 232, 187, 255);
        ownTanksContainer.gameObject.SetActive(false);
        mercenaryTanksContainer.gameObject.SetActive(true);
        ReloadMercenaries();
    }

    

    /// <summary>
    /// Caches the members, then links each hired unit lacking a clanMember to the member whose id
    /// equals its sharingUser. A unit with no match gets a placeholder named UNKNOWN at level 99,
    /// and units already linked are left alone.
    /// </summary>
    private void PopulateClanDataInMercenaries(ClanMember[] clanMembers) {
        Query.instance.clanMembers = clanMembers;

        List<HangarUnit> mercs = Query.instance.HiredUnits;

        if (mercs == null) {
            return;
        }

        foreach (HangarUnit unit in mercs) {
            if (unit.clanMember == null) {
                ClanMember clanMember = clanMembers.FirstOrDefault(m => m.id == unit.sharingUser);
                if (clanMember != null) {
                    unit.clanMember = clanMember;
                } else {
                    unit.clanMember = new ClanMember();
                    unit.clanMember.name = "UNKNOWN";
                    unit.clanMember.level = 99;
                }
            }
        }
    }

    /// <summary>
    /// Shows a wait screen while clan units load. If no clan members are cached, they are fetched
    /// before the tab is filled; either outcome hides the wait screen. A failed clan-unit request
    /// only hides the screen and leaves the tab as it was.
    /// </summary>
    private void ReloadMercenaries() {
        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);

        SharingService.Instance.GetClanUnits(
                            null,
                            (result) => {
                                if (Query.instance.clanMembers == null) {
                                    ClanService.Instance.GetClanPlayersByClanId(
                                        Query.instance.CurrentUser.clan_id,
                                        null,

                                        (clanMembers) => {
                                            ActionScreen.Hide();

                                            PopulateClanDataInMercenaries(clanMembers);

                                            mercenaryTanksContainer.SetData(OnTankClick);
                                        },

                                        (error) => {
                                            ActionScreen.Hide();

                                            mercenaryTanksContainer.SetData(OnTankClick);
                                        },
                                        null
                                    );
                                } else {
                                    ActionScreen.Hide();

                                    mercenaryTanksContainer.SetData(OnTankClick);
                                }
                            },

                            (result) => {
                                ActionScreen.Hide();
                            },

                            null
                        );
    }

    public void OnBattleClick() {
        if (context.CanStartFight(selectedTankIds)) {
            // A selected mercenary that is no longer hired blocks the fight; the selection is
            // refiltered and redrawn so the user can choose again.
            if (!HiredUnitsActive()) {
                DialogScreen.ShowInfo(Localization.Get("selectionUnits.tankExpired"));
                ReloadMercenaries();
                FilterIncorrectTanks();
                FillSelectedTanks();
                CheckReadyButton();
                return;
            }

            // reload clan info in case of player removed from clan
            if (Query.instance.CurrentUser.clan_id > 0 && Query.instance.clan == null) {
                // Success and both failure handlers all go on to CallBackBattle, so the battle
                // starts even if the clan cannot be fetched.
                ClanService.Instance.GetClanById(
                    Query.instance.CurrentUser.clan_id,
                    null,
                    (clan) => {
                        Query.instance.clan = clan;
                        CallBackBattle();
                    },
                    (error) => {
                        Debug.Log(error.ErrorKey);
                        CallBackBattle();
                    },
                    (error) => {
                        Debug.Log(error);
                        CallBackBattle();
                    }
                    );
            } else {
                CallBackBattle();
            }
        }
    }

    /// <summary>
    /// Each nonzero id must be in the own hangar or in the current hired list; the first id found
    /// in neither returns false.
    /// </summary>
    private bool HiredUnitsActive() {
        foreach (int id in selectedTankIds) {
            if (id == 0) {
                continue;
            }

            if (sortedHangarTanks.Any(tank => tank.id == id)) {
                continue;
            }

            if (!Query.instance.HiredUnits.Any(tank => tank.id == id)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// An unavailable tank opens the reload or heal screen, whose callback refreshes its list entry
    /// as not selected; a selected tank is removed; any other tank is added.
    /// </summary>
    private void OnTankClick(HangarUnit tank) {
        if (!context.IsTankAvailable(tank)) {
            ReloadHealTank.Show(tank, () => UpdateTank(tank, -1), context.useHp);
            return;
        }

        if (TankContainsInSelected(tank.id)) {
            DeselectTank(tank);
            return;
        }

        OnTrySetTank(tank);
    }
}
