/*
 * Drives the hangar screen: it lists the player's hangar slots, tracks one selected tank, and
 * switches the middle and right panels between tank stats, ammo, crew and upgrade views. Show
 * builds the menu, stores the research callback and passes SetData to Init, and SetData subscribes
 * to Query.onHangarChanged; Close removes that handler. Selecting a tank or a crew moves an
 * onChanged subscription onto the new object and refreshes the labels, blocks and model preview
 * straight away. Opening the ammo, crew or upgrade view locks the other tanks and registers one
 * undo action that returns to tank stats; the hasBackAction flag keeps a second one from being
 * added. Requests for sharing, renaming, upgrades, auto-reload and healing go through Query or the
 * services, and their callbacks hide the wait screen and refresh the affected widgets.
 */
using System;
using System.Collections;
using ProtoTurtle.BitmapDrawing;
using Tanks;
using UnityEngine;
using Action = System.Action;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using System.Linq;

/// <summary>
/// Holds two independent panel modes. Every switch goes through SwitchMiddlePanel or
/// SwitchRightPanel, so the two stay in step with the active containers.
/// </summary>
public class HangarMenu : UIMenu
{
    /// <summary>
    /// Colours DrawLine uses for connectors: the first for links leading to researched upgrades,
    /// the second for links from the first unresearched one onward.
    /// </summary>
    private readonly Color32 researchedLineColor = new Color32(137, 163, 55, 255);
    private readonly Color32 notResearchedLineColor = new Color32(107, 107, 107, 255);

    /// <summary>
    /// The upgrade tree is a 12-cell grid of 3 rows by 4 columns. Awake uses the row height and
    /// column width in local units to place the cells, and DrawLine uses the row height for the
    /// vertical offset of its connectors.
    /// </summary>
    private const int upgradesCountInGrid = 12;
    private const int upgradesItemsPerRow = 4;
    private const int upgradesRowHeight = 200;
    private const int upgradesColumnWidth = 170;

    public UITexture background;

    public UIGrid tankGrid;
    public UIScrollView tankScrollView;
    public UILabel leftTankCount;
    public UIWidget tankContainer;
    public UISprite tankArrowUp;
    public UISprite tankArrowDown;
    public UIWidget tankScrollLayer;
    public UILabel tankNameLabel;
    public UILabel tankRealNameLabel;
    public UIButton disassambleButton;
    public UIButton shareButton;
    public UIButton unShareButton;
    public UIButton shareLockedButton;
    
    public HangarActiveCrewRenderer activeCrewRenderer;
    public UIWidget buttonTanks;
    public UILabel crewNameLabel;
    public HangarAutoHealBlock hangarAutoHealBlock;
    public HangarAutoReloadBlock hangarAutoReloadBlock;
    public HangarSelectedAmmoBlock selectedAmmoBlock;

    public UIGrid upgradesGrid;
    public UILabel upgradesCountLabel;

    public UIGrid ammoGrid;
    public UIScrollView ammoScrollView;
    public UIWidget ammoScrollContainer;

    private ModelPreview modelPreview;
    public UITexture previewTexture;

    private enum MiddlePanelMode
    {
        None,
        Tank,
        Crew,
        Ammo,
        Upgrades
    }

    private enum RightPanelMode
    {
        None,
        Tank,
        Crew,
        Ammo,
        Upgrades
    }
    
    public UILabel upgradesCountCenterLabel;
    public UILabel upgradesNameCenterLabel;
    public UIWidget upgradesLayer;
    public UIWidget linksLayer;
    public UILabel upgradesStateLabel;
    public GameObject researchUpgradeRenderer;
    public ItemRenderer upgradeReqRenderer;
    public UIButton buyResearchButton;
    public UIButton researchResearchButton;
    public UIWidget emptyResearchButton;

    public UIButton resetResearchButton;
    public UILabel resetPriceLabel;

    public GameObject crewList;
    public UIGrid crewGrid;
    public UIScrollView crewScrollView;
    public UIWidget crewScrollContainer;
    public UISprite crewArrowUp;
    public UISprite crewArrowDown;
    public UILabel crewAmountLabel;
    public UILabel crewAssignedLabel;
    public UILabel crewAssignButtonLabel;

    public UIButton healButton;
    public UILabel healCostLabel;
    public UILabel assignedTankLabel;
    public UIWidget healDisabledWidget;
    public UIWidget assignedTankContainer;
    public UITexture assignedTankIcon;

    public GameObject tankPrefab;
    public GameObject ammoPrefab;
    public GameObject ammoGoldPrefab;
    public GameObject upgradePrefab;
    public GameObject crewPrefab;
    
    public GameObject middleTankContainer;
    public GameObject middleAmmoContainer;
    public GameObject middleCrewContainer;
    public GameObject middleUpgradesContainer;

    public TankStats rightStatsContainer;
    public AmmoSideBlock rightAmmoContainer;
    public GameObject rightCrewContainer;
    public GameObject rightUpgradesContainer;
    public UIWidget rightBottomTankContainer;
    public UIWidget rightBottomAmmoContainer;
    public UIWidget rightBottomUpgradesContainer;
    public UIWidget rightBottomCrewContainer;

    public HangarUnit selectedTank;
    /// <summary>
    /// True while an undo action that returns to tank stats is registered. ShowUpgrades, ShowAmmo
    /// and ShowCrews add one only when this is false, so moving between those views never stacks
    /// several back actions. SlotSelected, ShowCrewShop, ShowTankStats(true) and the undo action
    /// itself reset it.
    /// </summary>
    private bool hasBackAction;
    private ShellShop currentShell;

    private ShellShop selectedShell;
    private UpgradeConfig selectedUpgradeConfig;

    private UserCrew currentCrew;
    private UserCrew selectedCrew;

    /// <summary>
    /// One-based upgrade id, matching upgrade ids passed to ResearchService; array lookups use
    /// selectedUpgrade - 1.
    /// </summary>
    public int selectedUpgrade;

    private MiddlePanelMode middlePanelMode;
    private RightPanelMode rightPanelMode;

    /// <summary>
    /// Awake creates one renderer per grid cell. Cell i shows upgrade id i + 1 from the current
    /// UpgradeConfig.
    /// </summary>
    private ResearchUpgradeRenderer[] upgradeRenderers = new ResearchUpgradeRenderer[upgradesCountInGrid];
    /// <summary>
    /// Runtime texture holding the connector lines. It is destroyed before DrawConnections replaces
    /// it and again in OnDestroy.
    /// </summary>
    private Texture2D linksTexture;
    /// <summary>
    /// Crew whose onChanged currently holds SelectedCrewChanged. It is kept apart from selectedCrew
    /// because SelectedTankChanged and UpdateTanks assign selectedCrew without touching
    /// subscriptions, so unsubscribing must target this field.
    /// </summary>
    private UserCrew subscribedCrew;

    private Action<HangarUnit> showResearch;

    private HintMenu currentHint;

    /// <summary>
    /// Seconds between heal-cost label refreshes in Update. updateCounter gathers Time.deltaTime
    /// toward that interval.
    /// </summary>
    public float updateFreq = 1f;
    private float updateCounter;

    public static HangarMenu Show(Action<HangarUnit> showResearch)
    {
        var prefab = Create<UIRoot, HangarMenu>("GUI/popups/hangar/HangarMenu", Vector4.zero, false);
        HangarMenu menu = prefab.GetComponent<HangarMenu>();

        menu.showResearch = showResearch;

        // SetData is handed to Init instead of being called here, so the setup in SetData runs
        // through the base menu's Init.
        menu.Init(menu.SetData);

        return menu;
    }

    private static Color ammoOverCurrentColor = new Color32(106, 161, 11, 255);
    private static Color ammoBelowCurrentColor = new Color32(255, 0, 0, 255);

    private void Awake()
    {
        // Places the 12 research cells. Column is i % 4 and row is i / 4. Example: i = 5 gives x =
        // 1*170 + 70 = 240 and y = -(2 - 1)*200 - 70 = -270; i = 0 gives (70, -470); i = 11 gives
        // (580, -70). The first four upgrade ids therefore sit on the lowest row and ids 9 to 12
        // on the highest row.
        for (int i = 0; i < upgradesCountInGrid; i++)
        {
            var upgradeContainer = NGUITools.AddChild(upgradesLayer.gameObject, researchUpgradeRenderer);
            upgradeContainer.transform.localPosition = new Vector3(i % upgradesItemsPerRow * upgradesColumnWidth + 70, -(2 - i / upgradesItemsPerRow) * upgradesRowHeight - 70, 0f);
            upgradeRenderers[i] = upgradeContainer.GetComponent<ResearchUpgradeRenderer>();
            upgradesLayer.gameObject.BringForwardInParent(upgradeContainer);
            // Cells start hidden; DrawUpgrades shows only those whose config entry has a real
            // upgrade type.
            upgradeContainer.SetActive(false);
        }
    }

    public void OnTankScrollPositionChanged()
    {
        // Each arrow shows only when the content overflows vertically and the scroll bar is not
        // already at that arrow's end. The value runs from 0 to 1, so at 0 only the down arrow
        // remains.
        tankArrowUp.gameObject.SetActive(tankScrollView.shouldMoveVertically && tankScrollView.verticalScrollBar.value > 0);
        tankArrowDown.gameObject.SetActive(tankScrollView.shouldMoveVertically && tankScrollView.verticalScrollBar.value < 1);
    }
    public void OnCrewScrollPositionChanged()
    {
        crewArrowUp.gameObject.SetActive(crewScrollView.shouldMoveVertically && crewScrollView.verticalScrollBar.value > 0);
        crewArrowDown.gameObject.SetActive(crewScrollView.shouldMoveVertically && crewScrollView.verticalScrollBar.value < 1);
    }

    /// <summary>
    /// Highlights the renderer whose id matches the tank and selects it, then opens the crew view.
    /// When no renderer matches, selectedTank is left unchanged. Empty-slot renderers without a
    /// HangarTankRenderer are skipped.
    /// </summary>
    public void SelectTankCrew(HangarUnit tank)
    {
        foreach (var child in tankGrid.GetChildList())
        {
            var item = child.gameObject.GetComponent<HangarTankRenderer>();
            if (item == null)
                continue;

            item.SetSelected(tank.id == item.GetId());

            if (tank.id == item.GetId())
                TankSelected(tank);
        }

        ShowCrews();
    }

    /// <summary>
    /// Same matching as SelectTankCrew, but it ends on the tank stats view.
    /// </summary>
    public void SelectTank(HangarUnit tank)
    {
        foreach (var child in tankGrid.GetChildList())
        {
            var item = child.gameObject.GetComponent<HangarTankRenderer>();
            if (item == null)
                continue;

            item.SetSelected(tank.id == item.GetId());

            if (tank.id == item.GetId())
                TankSelected(tank);
        }
        ShowTankStats();
    }

    public override void Close()
    {
        // The hangar handler is removed first so that no rebuild runs during teardown. The two
        // null selections then detach SelectedTankChanged and SelectedCrewChanged from the last
        // tank and crew.
        Query.onHangarChanged -= HangarChanged;
        TankSelected(null);
        CrewSelected(null);
        base.Close();
    }

    private void SetData()
    {
        // The preview object lives elsewhere in the scene and is looked up once. Without render
        // texture support it is hidden, and SelectedTankChanged skips Show for the same reason.
        modelPreview = FindObjectOfType<ModelPreview>();
        resetPriceLabel.text = Query.instance.UpgradeDropPrice.ToString();

        if (!SystemInfo.supportsRenderTextures)
        {
            modelPreview.Hide();
            previewTexture.gameObject.SetActive(false);
        }

        Query.onHangarChanged += HangarChanged;

        UIEventListener.Get(buttonTanks.gameObject).onPress += BigButtonPress;
        UIEventListener.Get(buttonTanks.gameObject).onDrag += BigButtonDrag;

        UIEventListener.Get(tankContainer.gameObject).onClick += (g) =>
        {
            ShowTankStats(true);
        };
        // The tank container's click returns to stats and clears the undo action. Its collider
        // stays off until LockNonSelectedTanks enables it, so the click only works while the other
        // tanks are locked.
        tankContainer.collider.enabled = false;

        // Reset runs before the first UpdateTanks so that the selection is empty. UpdateTanks then
        // picks the first tank in sorted order.
        Reset();
        UpdateTanks(true);
    }

    private void BigButtonPress(GameObject go, bool isPressed)
    {
        // While the rotate area is held, the preview is locked, so drag rotation is not fought by
        // the preview's own motion.
        modelPreview.locked = isPressed;
    }

    private void BigButtonDrag(GameObject go, Vector2 delta)
    {
        // Horizontal drag turns the model by half the pixel delta in the opposite direction.
        // Example: a drag of 20 to the right rotates by -10.
        modelPreview.Rotate(-delta.x * 0.5f);
    }

    private void Reset()
    {
        // UnlockTanks runs against whatever renderers the grid holds at this point.
        UnlockTanks();
        SwitchMiddlePanel(MiddlePanelMode.Tank);
        SwitchRightPanel(RightPanelMode.Tank);

        selectedTank = null;
        selectedCrew = null;
        selectedUpgrade = 0;
        selectedUpgradeConfig = null;
    }

    private void HangarChanged()
    {
        UpdateTanks();
    }

    private List<HangarSlot> SortSlots(List<HangarSlot> slots)
    {
        // Sorts a copy so that the list returned by Query keeps its own order.
        List<HangarSlot> r = new List<HangarSlot>(slots);
        r.Sort(SlotComparer);
        return r;
    }

    /// <summary>
    /// Puts slots that hold a tank before empty slots, and orders tanks by power from highest to
    /// lowest. Example: powers 300 and 500 give 500 - 300 = 200, which is positive, so slot2 (power
    /// 500) sorts first. Two empty slots compare equal.
    /// </summary>
    public static int SlotComparer(HangarSlot slot1, HangarSlot slot2)
    {
        if (slot1.tank == null && slot2.tank != null) return 1;
        if (slot1.tank == null && slot2.tank == null) return 0;
        if (slot1.tank != null && slot2.tank == null) return -1;

        return slot2.tank.power - slot1.tank.power;
    }

    public void UpdateTanks(bool resetScroll = false)
    {
        // The grid is rebuilt from scratch on every call, including each Query.onHangarChanged
        // event.
        tankGrid.transform.ClearUIGridOrTable();
        var slots = Query.instance.GetHangarSlots();

        if (slots == null)
        {
            // With no slot data the counter reads 0/0 and the selection is cleared, which hides
            // the preview and empties the name labels.
            leftTankCount.text = "0/0";
            TankSelected(null);
            return;
        }

        int count = 0;

        List<HangarSlot> sorted = SortSlots(slots);

        for (int i = 0; i < sorted.Count; i++)
        {
            var slot = sorted[i];
            // Child names carry the sorted index padded to three digits; index 7 gives slot007.
            var slotName = "slot" + string.Format("{0:000}", i);

            if (slot.tank != null)
            {
                var container = NGUITools.AddChild(tankGrid.gameObject, tankPrefab);
                container.name = slotName;
                var renderer = container.GetComponent<HangarTankRenderer>();
                renderer.SetTank(slot.tank, TankSelected);

                // The selection is matched by reference. With nothing selected, the first tank in
                // sorted order (the most powerful) is chosen.
                if (selectedTank == null)
                    selectedTank = slot.tank;

                if (selectedTank == slot.tank)
                    renderer.SetSelected(true);

                count++;
            }
            else
            {
                var container = NGUITools.AddChild(tankGrid.gameObject, tankPrefab);
                container.name = slotName;
                var renderer = container.GetComponent<HangarTankRenderer>();
                // Empty slots get SlotSelected, which leaves for the research screen instead of
                // selecting anything.
                renderer.SetTank(null, SlotSelected);
            }
        }

        tankGrid.Reposition();
        if (resetScroll)
            tankScrollView.ResetPosition();

        // Shows tanks against total slots, for example 3 tanks in 5 slots reads 3/5. Disassembly
        // is offered only when more than one tank remains.
        leftTankCount.text = count + "/" + sorted.Count;

        disassambleButton.gameObject.SetActive(count > 1);

        // Refreshes whichever view is open. The ammo view drops its pick so that UpdateAmmoList
        // falls back to the loaded shell, and the crew view falls back to the tank's current crew.
        switch (middlePanelMode)
        {
            case MiddlePanelMode.None:
            case MiddlePanelMode.Tank:
                TankSelected(selectedTank);
                break;

            case MiddlePanelMode.Ammo:
                selectedShell = null;
                ShowAmmo();
                break;

            case MiddlePanelMode.Crew:
                selectedCrew = currentCrew;
                ShowCrews();
                break;

            case MiddlePanelMode.Upgrades:
                ShowUpgrades();
                break;
        }
    }

    /// <summary>
    /// Moves the onChanged subscription from the old tank to the new one, then refreshes once
    /// straight away so the screen does not wait for the next change event. A null tank leaves no
    /// subscription behind.
    /// </summary>
    private void TankSelected(HangarUnit tank)
    {
        if (selectedTank != null)
        {
            selectedTank.onChanged -= SelectedTankChanged;
        }

        selectedTank = tank;

        if (selectedTank != null)
        {
            selectedTank.onChanged += SelectedTankChanged;
        }

        SelectedTankChanged();
    }

    private void SelectedTankChanged()
    {
        var tank = selectedTank;

        // With no tank, only the preview and two labels are cleared; the other widgets keep their
        // last contents.
        if (tank == null)
        {
            if (modelPreview != null)
            {
                modelPreview.Hide();
                previewTexture.gameObject.SetActive(false);
            }

            crewNameLabel.text = string.Empty;
            tankNameLabel.text = string.Empty;
            return;
        }

        rightStatsContainer.SetTank(tank, tank);

        tankNameLabel.text = tank.GetName();
        tankRealNameLabel.text = tank.GetRealName();

        // Crew and shell selections reset to what the tank actually has. currentCrew and
        // currentShell mark the assigned items in the crew and ammo lists.
        currentCrew = selectedCrew = tank.crew;
        currentShell = selectedShell = tank.shell_type;

        hangarAutoHealBlock.SetData(tank);
        hangarAutoReloadBlock.SetData(tank);

        selectedAmmoBlock.SetShell(tank.shell_type, tank.shell_num, tank.unit.ammoSize, tank.autoReload);

        activeCrewRenderer.SetData(currentCrew, ShowCrews);

        // Fills the localized format with the crew's level and name, or shows the assign prompt
        // when the tank has no crew.
        crewNameLabel.text = currentCrew != null ? string.Format(Localization.Get("hangarMenu.crewName"), currentCrew.level, currentCrew.GetName()) : Localization.Get("hangarMenu.assignCrew");

        UpdateUpgradesState();
        UpdateShareState();

        if (SystemInfo.supportsRenderTextures)
        {
            modelPreview.Show(tank.unit);
            previewTexture.gameObject.SetActive(true);
        }
    }

    private void UpdateUpgradesState()
    {
        // Shows installed upgrades against available ones, for example 2/4.
        upgradesCountLabel.text = selectedTank.GetUpgradesSet() + "/" + selectedTank.GetUpgradesAvailable();

        GameObject upgradeContainer;
        int totalCount = 0;
        // upgradesSet holds a count per UpgradeType value. One icon is placed per installed
        // upgrade in the first six children of upgradesGrid, so the grid needs at least six.
        // Example: counts {0, 2, 1} with 4 available put type 1 in children 0 and 1, type 2 in
        // child 2, an empty but visible slot in child 3, and hide children 4 and 5.
        for (int i = 0; i < selectedTank.upgradesSet.Length; i++)
        {
            for (int j = 0; j < selectedTank.upgradesSet[i]; j++)
            {
                // The break exits only the inner loop, but every later pass breaks at once, so no
                // more than six icons are placed.
                if (totalCount >= 6)
                {
                    break;
                }
                upgradeContainer = upgradesGrid.transform.GetChild(totalCount).gameObject;
                upgradeContainer.SetActive(true);
                upgradeContainer.GetComponent<HangarUpgradeRenderer>().SetData((UpgradeType) i);
                totalCount ++;
            }
        }

        // Fills the remaining children with empty icons. They are visible only up to the number of
        // upgrades the tank can hold.
        for (; totalCount < 6; totalCount++)
        {
            upgradeContainer = upgradesGrid.transform.GetChild(totalCount).gameObject;
            upgradeContainer.SetActive(totalCount < selectedTank.GetUpgradesAvailable());
            upgradeContainer.GetComponent<HangarUpgradeRenderer>().SetData(UpgradeType.none);
        }
        upgradesGrid.Reposition();
    }

    /// <summary>
    /// Rebuilds the whole upgrade view from the config for the tank's type and tier, then selects
    /// upgrade id 1 so that the buttons and the right-hand stats always describe a cell.
    /// </summary>
    public void UpdateUpgrades()
    {
        if (selectedTank == null)
            return;

        upgradesCountCenterLabel.text = selectedTank.GetUpgradesSet() + "/" + selectedTank.GetUpgradesAvailable();
        upgradesNameCenterLabel.text = selectedTank.GetName() + " " + Localization.Get("hangarMenu.upgrades");
        // The config is stored because DrawLine, UpgradeSelected and the buy and drop handlers all
        // read it later.
        selectedUpgradeConfig = ResearchService.Instance.GetUpgradeConfig(selectedTank.unit.type, selectedTank.unit.tier);
        DrawUpgrades(selectedUpgradeConfig);
        DrawConnections(ResearchService.Instance.GetLinkDestinationsFromSource(selectedTank.unit.id));
        UpgradeSelected(1);
    }

    private void DrawUpgrades(UpgradeConfig config)
    {
        if (config == null)
            return;
        int i = 0;
        // Walks the config entries in order. Entry i drives renderer i and research for upgrade id
        // i + 1. Entries of type none hide their cell.
        foreach (var upgrade in config.upgrades)
        {
            if (upgrade.Value1 == UpgradeType.none)
            {
                upgradeRenderers[i].gameObject.SetActive(false);
            }
            else
            {
                upgradeRenderers[i].gameObject.SetActive(true);
                // The click callback selects by the renderer's own upgradeId, not by the loop
                // variable.
                upgradeRenderers[i].SetData(ResearchService.Instance.GetOrCreateResearch(selectedTank.GetUnitId(), i + 1), upgrade, selectedTank.IsSetUpgrade(i + 1), (r) => UpgradeSelected(r.upgradeId));
            }
            i++;
        }
    }

    private void DrawConnections(List<int> nextTanks)
    {
        // The previous texture is destroyed before a new one is made, so repeated redraws do not
        // pile up textures.
        if (linksTexture != null)
            Destroy(linksTexture);
        // Starts a fresh 828 by 540 texture filled fully transparent, so only the drawn connectors
        // show over the tree.
        Texture2D line = new Texture2D(828, 540);
        line.DrawFilledRectangle(new Rect(0, 0, 828, 540), new Color32(0, 0, 0, 0));
        // Row 2 gets connectors when there is at least one link destination, and row 0 when there
        // are two or more. Apply then uploads the drawn pixels to the texture.
        if (nextTanks.Count > 0)
        {
            DrawLine(2, line);
        }
        if (nextTanks.Count > 1)
        {
            DrawLine(0, line);
        }
        line.Apply();

        linksLayer.mainTexture = line;
        linksTexture = line;
    }

    /// <summary>
    /// Draws the three connectors between the four cells of one row. For row 2 it reads config
    /// indexes 1 to 3 (upgrade ids 2 to 4, the lowest row in Awake's layout); for row 0 it reads
    /// indexes 9 to 11 (ids 10 to 12).
    /// </summary>
    private void DrawLine(int line, Texture2D texture)
    {
        ResearchState st = ResearchState.Researched;
        Color32 color = researchedLineColor;
        for (int i = 1; i < upgradesItemsPerRow; i++)
        {
            if (selectedUpgradeConfig.upgrades[(2 - line) * upgradesItemsPerRow + i].Value1 == UpgradeType.none)
            {
                //Nothing to draw
                continue;
            }
            // The state is queried only while every connector so far has been researched. After
            // the first unresearched upgrade, st stops changing, so that connector and all later
            // ones in the row keep the unresearched colour.
            if (st == ResearchState.Researched)
            {
                st = ResearchService.Instance.GetState(ResearchService.Instance.GetOrCreateResearch(selectedTank.unit.id, (2 - line) * upgradesItemsPerRow + i + 1));
                color = st == ResearchState.Researched ? researchedLineColor : notResearchedLineColor;
            }
            // Connectors are 32 by 20 pixels at x = 215*i - 30 and y = 200*line + 60. For example,
            // i = 1 on row 2 gives (185, 460) and i = 3 gives (615, 460).
            texture.DrawFilledRectangle(new Rect(215 * i - 30, upgradesRowHeight * line + 60, 32, 20), color);
        }
    }

    public void ShowUpgrades()
    {
        // Locking the other tanks needs a non-null selectedTank, so this view must only open once
        // a tank is selected.
        LockNonSelectedTanks();
        SwitchMiddlePanel(MiddlePanelMode.Upgrades);
        SwitchRightPanel(RightPanelMode.Upgrades);
        if (!hasBackAction)
        {
            // The single back action clears the flag before returning to stats, so the next view
            // that opens can register a new one.
            UIUndoService.RegisterUndoAction(() =>
                                             {
                                                 hasBackAction = false;
                                                 ShowTankStats();
                                             });
            hasBackAction = true;
        }
        UpdateUpgrades();
    }

    /// <summary>
    /// index is a one-based upgrade id, so config entries and renderers are read at index - 1.
    /// </summary>
    private void UpgradeSelected(int index)
    {
        selectedUpgrade = index;
        upgradeReqRenderer.SetData(BonusType.Parts, 0, selectedUpgradeConfig.parts);
        var state = ResearchService.Instance.GetState(ResearchService.Instance.GetOrCreateResearch(selectedTank.unit.id, selectedUpgrade));
        bool isResearched = selectedTank.IsSetUpgrade(selectedUpgrade);
        // Exactly one action is offered: reset when installed, buy when researched but not
        // installed, research otherwise.
        buyResearchButton.gameObject.SetActive(!isResearched && state == ResearchState.Researched);
        researchResearchButton.gameObject.SetActive(!isResearched && state != ResearchState.Researched);
        resetResearchButton.gameObject.SetActive(isResearched);
        rightStatsContainer.SetUpgrade(selectedTank, selectedUpgrade, selectedUpgradeConfig.upgrades[selectedUpgrade - 1].Value1, selectedUpgradeConfig.upgrades[selectedUpgrade - 1].Value2, isResearched);
        // Turns on the toggle of the chosen cell so its highlight follows the selection whether it
        // came from a click or from UpdateUpgrades.
        upgradeRenderers[index - 1].GetComponent<UIToggle>().value = true;
        upgradesGrid.Reposition();
    }

    private void SlotSelected(HangarUnit tank)
    {
        // Any pending back action is dropped before the research screen opens, so it cannot fire
        // later against this menu.
        if (hasBackAction)
        {
            UIUndoService.UnregisterNextAction();
            hasBackAction = false;
        }
        MainScreen.instance.ShowResearch(null);
    }

    private void SwitchMiddlePanel(MiddlePanelMode mode)
    {
        // A repeated switch to the same mode returns early, so an open hint survives it; a real
        // change closes the hint.
        if (middlePanelMode == mode)
            return;

        if (currentHint != null)
            currentHint.Close();

        middlePanelMode = mode;

        middleTankContainer.SetActive(mode == MiddlePanelMode.Tank);
        middleAmmoContainer.SetActive(mode == MiddlePanelMode.Ammo);
        middleCrewContainer.SetActive(mode == MiddlePanelMode.Crew);
        middleUpgradesContainer.SetActive(mode == MiddlePanelMode.Upgrades);
    }

    private void SwitchRightPanel(RightPanelMode mode)
    {
        if (rightPanelMode == mode)
            return;

        if (currentHint != null)
            currentHint.Close();

        rightPanelMode = mode;
        
        // Tank and upgrade modes share the stats container. The upgrade view fills it through
        // SetUpgrade instead of SetTank.
        rightStatsContainer.gameObject.SetActive(mode == RightPanelMode.Tank || mode == RightPanelMode.Upgrades);
        rightAmmoContainer.gameObject.SetActive(mode == RightPanelMode.Ammo);
        rightCrewContainer.SetActive(mode == RightPanelMode.Crew);

        rightBottomTankContainer.gameObject.SetActive(mode == RightPanelMode.Tank);
        rightBottomAmmoContainer.gameObject.SetActive(mode == RightPanelMode.Ammo);
        rightBottomCrewContainer.gameObject.SetActive(mode == RightPanelMode.Crew);
        rightBottomUpgradesContainer.gameObject.SetActive(mode == RightPanelMode.Upgrades);
    }

    private void ShowAmmo()
    {
        LockNonSelectedTanks();
        SwitchMiddlePanel(MiddlePanelMode.Ammo);
        SwitchRightPanel(RightPanelMode.Ammo);
        if (!hasBackAction)
        {
            UIUndoService.RegisterUndoAction(() =>
                                             {
                                                 hasBackAction = false;
                                                 ShowTankStats();
                                             });
            hasBackAction = true;
        }
        UpdateAmmoList();
    }

    /// <summary>
    /// Rebuilds the shell list for the selected tank and keeps one shell selected.
    /// </summary>
    private void UpdateAmmoList()
    {
        ammoGrid.transform.ClearUIGridOrTable();

        ShellShop[] shopShells = Query.instance.shopShells;
        if (shopShells == null)
            return;

        // The selection falls back first to the loaded shell and then to the first listed shell.
        // It stays null only when no shell matches the tank.
        if (selectedShell == null)
            selectedShell = currentShell;

        List<ShellShop> shells = FilterShells(shopShells, selectedTank);

        for (int i = 0; i < shells.Count; i++)
        {
            ShellShop shell = shells[i];

            if (selectedShell == null)
                selectedShell = shell;

            // Shells with a positive gold price use the gold prefab.
            GameObject container = NGUITools.AddChild(ammoGrid.gameObject, shell.gold <= 0 ? ammoPrefab : ammoGoldPrefab);
            container.name = "slot" + string.Format("{0:000}", i);
            ammoGrid.gameObject.BringForwardInParent(container);
            HangarAmmoRenderer renderer = container.GetComponent<HangarAmmoRenderer>();

            // For the loaded shell, the count adds what is in the tank to what is in storage; for
            // example, 40 stored and 10 loaded shows 50.
            renderer.SetAmmo(shell, GetAmmoCountInStorage(shell) + (currentShell == shell ? selectedTank.shell_num : 0), currentShell == shell, selectedShell == shell, AmmoSelected);
        }

        ammoGrid.Reposition();
        ammoScrollView.ResetPosition();
        // Fills the right panel for the resolved selection, with RefreshAmmoInfo as the completion
        // callback.
        AmmoSelected(selectedShell);

    }

    private int GetAmmoCountInStorage(ShellShop shell)
    {
        UserShell userShell = GetUserShellByShopShell(shell);
        if (userShell == null)
            return 0;

        return userShell.num;
    }

    /// <summary>
    /// Linear search for the first user shell with the shop shell's id. A null shell, a missing
    /// list or no match all give null, and GetAmmoCountInStorage turns that into 0.
    /// </summary>
    private UserShell GetUserShellByShopShell(ShellShop shell)
    {
        if (shell == null)
            return null;

        List<UserShell> userShells = Query.instance.userShells;
        if (userShells == null)
            return null;

        foreach (UserShell userShell in userShells)
        {
            if (userShell.shell == shell.id)
                return userShell;
        }

        return null;
    }

    private void AmmoSelected(ShellShop shell)
    {
        selectedShell = shell;
        rightAmmoContainer.SetData(selectedShell, selectedTank, RefreshAmmoInfo);
    }

    public void OnAmmoClick()
    {
        // Clearing the pick makes the list open on the shell currently loaded.
        selectedShell = null;
        ShowAmmo();
    }

    public void AutoReloadPressed()
    {
        if (selectedTank == null)
            return;
        
        // Sends the inverted flag. When the request completes, both ammo widgets are rebuilt from
        // the tank's fields.
        Query.instance.SetAutoReload(selectedTank.id, !selectedTank.autoReload, () =>
                          {
                              selectedAmmoBlock.SetShell(selectedTank.shell_type, selectedTank.shell_num, selectedTank.unit.ammoSize, selectedTank.autoReload);
                              hangarAutoReloadBlock.SetData(selectedTank);
                          });
    }

    /// <summary>
    /// A non-null error is treated as a localization key and shown. On success, the loaded shell is
    /// re-read from the tank and the list is rebuilt so the current and selected marks move with
    /// it.
    /// </summary>
    private void RefreshAmmoInfo(string error = null)
    {
        if (error != null)
        {
            DialogScreen.ShowInfo(Localization.Get(error));
        }
        else
        {
            currentShell = selectedTank.shell_type;
            hangarAutoReloadBlock.SetData(selectedTank);
            UpdateAmmoList();
        }
    }

    /// <summary>
    /// Keeps only shells whose tier and tank type both equal the tank unit's own.
    /// </summary>
    private static List<ShellShop> FilterShells(ShellShop[] shopShells, HangarUnit tank)
    {
        List<ShellShop> shells = new List<ShellShop>();
        foreach (var shell in shopShells)
        {
            if (shell.tier != tank.unit.tier)
                continue;
            if (shell.tankType != tank.unit.type)
                continue;
            shells.Add(shell);
        }
        return shells;
    }

    public void ShowCrews()
    {
        LockNonSelectedTanks();
        // With no crews at all, the right side keeps tank stats instead of an empty crew panel.
        if (Query.instance.userCrews.Count == 0)
        {
            SwitchRightPanel(RightPanelMode.Tank);
        }
        else
        {
            SwitchRightPanel(RightPanelMode.Crew);
        }
        SwitchMiddlePanel(MiddlePanelMode.Crew);
        if (!hasBackAction)
        {
            UIUndoService.RegisterUndoAction(() =>
                                             {
                                                 hasBackAction = false;
                                                 ShowTankStats();
                                             });
            hasBackAction = true;
        }
        UpdateCrewList();
    }

    public void OnBtnClickSetCrewAutoHeal()
    {
        if (selectedTank == null)
            return;
        
        // Sends the inverted auto-heal flag and redraws the block once the request completes.
        Query.instance.SetCrewAutoHeal(selectedTank.id, !selectedTank.crewAutoHeal, () =>
                          {
                              hangarAutoHealBlock.SetData(selectedTank);
                          });
    }

    private void UpdateCrewList()
    {
        crewGrid.transform.ClearUIGridOrTable();

        List<UserCrew> userCrews = Query.instance.userCrews;
        if (userCrews == null)
            return;

        List<UserCrew> crews = SortCrews(userCrews);

        // The current selection survives a rebuild only if it is still in the list; otherwise the
        // first crew in sorted order is chosen, or null when there are none.
        if (selectedCrew == null || !crews.Contains(selectedCrew))
        {
            selectedCrew = crews.Count > 0 ? crews[0] : null;
        }

        for (int i = 0; i < crews.Count; i++)
        {
            var unit = crews[i];
            string crewName = "crew" + string.Format("{0:000}", i);

            GameObject container = NGUITools.AddChild(crewGrid.gameObject, crewPrefab);
            container.name = crewName;
            HangarCrew rs = container.GetComponent<HangarCrew>();
            rs.SetCrew(unit, unit == currentCrew, unit == selectedCrew, CrewSelected);
        }

        {
            GameObject container = NGUITools.AddChild(crewGrid.gameObject, crewPrefab);
            container.name = "crew999";
            HangarCrew renderer = container.GetComponent<HangarCrew>();
            renderer.SetCrew(null, false, false, (uc) => ShowCrewShop());
        }

        // Shows owned crews against the limit from Query, for example 3/5.
        crewAmountLabel.text = crews.Count + "/" + Query.instance.LimitCrew();

        // Repositioning and the scroll reset wait one frame through DelayedCrewReposition.
        StartCoroutine(DelayedCrewReposition());

        CrewSelected(selectedCrew);
    }

    private IEnumerator DelayedCrewReposition()
    {
        yield return null;

        crewGrid.Reposition();
        crewScrollView.ResetPosition();
    }

    private void ShowCrewShop()
    {
        // Drops this menu's back action first, then runs and removes the next registered action
        // before the shop opens.
        if (hasBackAction)
        {
            UIUndoService.UnregisterNextAction();
            hasBackAction = false;
        }
        UIUndoService.ExecuteAndUnregisterNextAction();
        MainScreen.instance.ShowCrewShop();
    }

    /// <summary>
    /// Same subscription swap as TankSelected, tracked through subscribedCrew. The immediate
    /// SelectedCrewChanged call fills the panel for the new crew.
    /// </summary>
    private void CrewSelected(UserCrew crew)
    {
        if (subscribedCrew != null)
        {
            subscribedCrew.onChanged -= SelectedCrewChanged;
        }

        selectedCrew = subscribedCrew = crew;

        if (selectedCrew != null)
        {
            selectedCrew.onChanged += SelectedCrewChanged;
        }

        SelectedCrewChanged();
    }

    private void SelectedCrewChanged()
    {
        if (selectedTank == null)
            return;

        if (selectedCrew == null)
        {
            rightCrewContainer.gameObject.SetActive(false);
        }
        else
        {
            rightCrewContainer.gameObject.SetActive(true);
            HangarUnit assignedTank = Query.instance.GetCrewTank(selectedCrew);
            assignedTankContainer.gameObject.SetActive(assignedTank != null);
            if (assignedTank != null)
            {
                assignedTankIcon.mainTexture = DLCManager.GetData<Texture>(assignedTank.unit.GetIcon());
                assignedTankLabel.text = Localization.Get(assignedTank.GetRealName());
            }

            // ASSIGN when the crew has no tank, REASSIGN when it serves another tank, and UNASSIGN
            // when it is on the selected tank.
            crewAssignButtonLabel.text = Localization.Get(assignedTank == null ? "ASSIGN" : (assignedTank != selectedTank ? "REASSIGN" : "UNASSIGN"));

            healCostLabel.text = selectedCrew.GetHealCost().ToString();
            // Exactly one of the heal button and its disabled placeholder shows; the button needs
            // a non-empty wounds list.
            healDisabledWidget.gameObject.SetActive(selectedCrew.wounds == null || !(selectedCrew.wounds.Count > 0));
            healButton.gameObject.SetActive(selectedCrew.wounds != null && selectedCrew.wounds.Count > 0);
        }
    }

    private List<UserCrew> SortCrews(List<UserCrew> userCrews)
    {
        // Copies the list so the Query list keeps its own order.
        List<UserCrew> r = new List<UserCrew>();

        foreach (var uc in userCrews)
        {
            r.Add(uc);
        }

        r.Sort(crewComparer);

        return r;
    }

    /// <summary>
    /// Orders crews on the selected tank first, then unassigned crews, then crews on other tanks,
    /// with a higher level first inside each group. Example: a level 5 crew on another tank sorts
    /// after a level 2 unassigned one.
    /// </summary>
    private int crewComparer(UserCrew uc1, UserCrew uc2)
    {
        var tank1 = Query.instance.GetCrewTank(uc1);
        var tank2 = Query.instance.GetCrewTank(uc2);
        if (tank1 == selectedTank && tank2 != selectedTank)
            return -1;

        if (tank2 == selectedTank && tank1 != selectedTank)
            return 1;

        if (tank1 != null && tank2 == null)
            return 1;

        if (tank1 == null && tank2 != null)
            return -1;

        if (uc1.level > uc2.level)
            return -1;
        else
        if (uc1.level < uc2.level)
            return 1;

        return 0;
    }

    /// <summary>
    /// Every grid child must carry a LockableElement, and selectedTank must be set. The scroll
    /// layer's collider is turned off and the tank container's collider is turned on, so a click
    /// goes back to stats instead of scrolling.
    /// </summary>
    private void LockNonSelectedTanks()
    {
        for (int i = 0; i < tankGrid.GetChildList().Count; i++)
        {
            LockableElement le = tankGrid.GetChild(i).GetComponent<LockableElement>();
            if (selectedTank.id != le.GetId())
                le.Lock();
            else
                le.Unlock();
        }

        tankScrollLayer.collider.enabled = false;
        tankContainer.collider.enabled = true;
    }

    private void UnlockTanks()
    {
        for (int i = 0; i < tankGrid.GetChildList().Count; i++)
        {
            LockableElement le = tankGrid.GetChild(i).GetComponent<LockableElement>();
            le.Unlock();
        }

        tankScrollLayer.collider.enabled = true;
        tankContainer.collider.enabled = false;
    }

    /// <summary>
    /// Leaving for stats drops the crew subscription and selection. clearUndoAction is true for the
    /// tank-container click, which removes the pending back action; the registered back action
    /// itself calls this with false.
    /// </summary>
    public void ShowTankStats(bool clearUndoAction = false)
    {
        if (subscribedCrew != null)
            subscribedCrew.onChanged -= SelectedCrewChanged;
        subscribedCrew = selectedCrew = null;
        SwitchMiddlePanel(MiddlePanelMode.Tank);
        SwitchRightPanel(RightPanelMode.Tank);
        rightStatsContainer.SetTank(selectedTank, selectedTank);
        UnlockTanks();
        if (clearUndoAction)
        {
            hasBackAction = false;
            UIUndoService.UnregisterNextAction();
        }
    }

    public void OnBtnClickTutorialScrollToTank(string id)
    {
        Debug.Log("OnBtnClickTutorialScrollToTank(" + id + ")");
        foreach (var t in tankGrid.GetChildList())
        {
            HangarTankRenderer tankController = t.GetComponent<HangarTankRenderer>();
            // Skips empty slots and tanks whose unit name differs. The view is scrolled by the
            // negated local y of the first match.
            if (tankController == null || tankController.tank == null || tankController.tank.unit.name != id)
                continue;

            tankScrollView.MoveRelative(new Vector3(0f, -t.transform.localPosition.y, 0f));
            break;
        }
    }

    public void OnBtnClickEvolve()
    {
        ProcessAction(() => showResearch(selectedTank));
    }

    public void OnAssignCrewClick()
    {
        // When the selected crew is already this tank's crew, it is removed; any other choice,
        // including a crew on another tank, is added to this tank.
        if (selectedCrew != null && selectedTank.crew != null && selectedCrew.id == selectedTank.crew.id)
        {
            Query.instance.RemoveCrew(selectedTank);
        }
        else
        {
            Query.instance.AddCrew(selectedTank, selectedCrew);
        }
    }

    public void CrewLongTap()
    {
        // Opens info for the tank's assigned crew, not for the crew highlighted in the list.
        if (currentCrew != null)
        {
            CrewInfoScreen.Show(currentCrew);
        }
    }

    public void HealPressed()
    {
        // HangarChanged is the completion callback, so the tank list and the open view are rebuilt
        // after healing.
        Query.instance.HealCrew(selectedCrew, HangarChanged);
    }

    private void Update()
    {
        // The label is refreshed only while the selected crew has wounds. The modulo keeps the
        // remainder: with updateFreq 1, a counter of 1.03 becomes 0.03.
        if (selectedCrew == null || selectedCrew.wounds == null || selectedCrew.wounds.Count == 0)
            return;
        updateCounter += Time.deltaTime;
        if (updateCounter > updateFreq)
        {
            updateCounter = updateCounter % updateFreq;
            healCostLabel.text = selectedCrew.GetHealCost().ToString();
        }
    }

    public void OnTankRenameClick()
    {
        if (selectedTank == null)
            return;

        // The wait screen covers the request and is hidden on any reply; an error key is localized
        // and shown.
        RenameTankPopup.Show(selectedTank, (newName) =>
                             {
                                 ActionScreen.Show(Localization.Get("WAIT"));
                                 Query.instance.RenameTank(selectedTank, newName,
                                                           (err) =>
                                                           {
                                                               ActionScreen.Hide();
                                                               if (err != null)
                                                               {
                                                                   DialogScreen.ShowInfo(Localization.Get(err));
                                                               }
                                                           });
                             });
    }

    public void OnTankSellClick()
    {
        // Tanks in the user's battle squad cannot be sold. The dialog's action opens the rating
        // menu instead.
        if (Query.instance.CurrentUser.battleSquad.Contains(selectedTank.id))
        {
            DialogScreen.Show(
                Localization.Get("storageMenu.labelCantSellRatingDefenderTank"),
                Localization.Get("ACTION"),
                MainScreen.instance.ShowRatingMenu);
        }
        else
        {
            SellTankPopup.Show(selectedTank, OnSalvage);
        }
    }

    public void OnResearchClick()
    {
        showResearch(selectedTank);
    }

    public void OnSalvage()
    {
        // After a sale the first unit of the hangar becomes selected.
        SelectTank(Query.instance.GetHangar()[0]);
    }

    public void OnTankShareClick()
    {
        // Sharing requires clan membership (clan_id not 0) and an assigned crew.
        if (Query.instance.CurrentUser.clan_id == 0)
        {
            DialogScreen.ShowInfo(Localization.Get("sharing.warningText"), Localization.Get("sharing.warningTitle"));
            return;
        }

        if (selectedTank.crew == null)
        {
            DialogScreen.ShowInfo(Localization.Get("ERRTANKNOTHAVECREW"), Localization.Get("sharing.warningTitle"));
            return;
        }

        if (selectedTank.sharingClanUnit != 0)
        {
            // Setting values are hours converted to milliseconds (1 hour is 3,600,000). Unsharing
            // is refused while sharingTime - shareHours + cancelHours is later than the current
            // server time. Example: 24 and 2 hours refuse it until sharingTime - 79,200,000 ms has
            // passed.
            if ( (selectedTank.sharingTime
                - Settings.Get<JSONObject>(Def.UnitSharingTimeH).n*60*60*1000
                + Settings.Get<JSONObject>(Def.UnitSharingCancelTimeH).n*60*60*1000)
                > Query.LocalTimeToServer( Query.GetTimeNow() ) )
            {
                DialogScreen.ShowInfo(Localization.Get("ERRTANKSHARECANCELTIME"));
                return;
            }
            
            UnsharePopup.Show(selectedTank, () =>
                              {
                    ActionScreen.Show(Localization.Get("WAIT"));

                    SharingService.Instance.UnShareUnit(selectedTank, false, null,
                                                       (result) =>
                                                       {
                        ActionScreen.Hide();
                        UpdateShareState();
                    },
                                                       (error) =>
                                                       {
                        OnError(error);
                    });
                              }); 
        }
        else
        {
            SharePopup.Show(() =>
                            {
                    ActionScreen.Show(Localization.Get("WAIT"));

                    SharingService.Instance.ShareUnit(selectedTank, null,
                                                     (result) =>
                                                     {
                        ActionScreen.Hide();
                        UpdateShareState();
                    },
                                                     (error) =>
                                                     {
                        OnError(error);
                    });
                }); 
        }
    }

    public void ResearchClick()
    {
        MainScreen.instance.ShowResearch(selectedTank);
    }

    public void BuyUpgradeClick()
    {
        // The parts cost is checked before any request, so a shortage only shows a dialog.
        if (Query.instance.CurrentUser.GetDetails() < selectedUpgradeConfig.parts)
        {
            DialogScreen.ShowInfo(Localization.Get("ERRPRODUCTION"), Localization.Get("sharing.warningTitle"));
            return;
        }

        ActionScreen.Show(Localization.Get("WAIT"));
        // On success the whole upgrade view is redrawn, which also reselects upgrade id 1.
        ResearchService.Instance.SetUpgrade(selectedTank, selectedUpgradeConfig.upgrades[selectedUpgrade - 1].Value1, selectedUpgrade, false, null,
                                            () =>
                                            {
            ActionScreen.Hide();
            UpdateUpgrades();
        },
                                            OnError);
    }

    public void DropUpgradeClick()
    {
        // The gold check uses the same drop price that SetData writes into resetPriceLabel.
        if (Query.instance.CurrentUser.gold < Query.instance.UpgradeDropPrice)
        {
            DialogScreen.ShowInfo(Localization.Get("ERRGOLD"), Localization.Get("sharing.warningTitle"));
            return;
        }

        ActionScreen.Show(Localization.Get("WAIT"));
        ResearchService.Instance.DropUpgrade(selectedTank, selectedUpgradeConfig.upgrades[selectedUpgrade - 1].Value1, selectedUpgrade,
                                             () =>
                                             {
            ActionScreen.Hide();
            UpdateUpgrades();
        },
                                             OnError);
    }

    /// <summary>
    /// Exactly one of the three share buttons ends up active: locked without a clan, unshare while
    /// the tank is shared, share otherwise.
    /// </summary>
    private void UpdateShareState()
    {
        if (Query.instance.CurrentUser.clan_id == 0)
        {
            shareButton.gameObject.SetActive(false);
            unShareButton.gameObject.SetActive(false);
            shareLockedButton.gameObject.SetActive(true);
            return;
        }

        if (selectedTank.sharingClanUnit != 0)
        {
            shareButton.gameObject.SetActive(false);
            unShareButton.gameObject.SetActive(true);
            shareLockedButton.gameObject.SetActive(false);
        }
        else
        {
            shareButton.gameObject.SetActive(true);
            unShareButton.gameObject.SetActive(false);
            shareLockedButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shared failure handler: hides the wait screen and shows the localized error key.
    /// </summary>
    private void OnError(RequestResult error)
    {
        ActionScreen.Hide();
        DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
    }

    public void OnDestroy()
    {
        background.mainTexture = null;
        // The connector texture is created at runtime, so it is destroyed here explicitly; the
        // background only drops its texture reference.
        if (linksTexture != null)
            Destroy(linksTexture);
    }
}
