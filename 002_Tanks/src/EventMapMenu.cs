/*
 * Builds the event map screen from the first user mission event that EventService returns and
 * turns the player's taps into server actions: opening cells, starting fight or target missions,
 * showing encounters and using bonuses. Show stores the TopMenu and its fuel renderer, then hands
 * SetData to Init. SetData fills visualMapData (tile renderers) and
 * EventService.calculatedVisualMapData (neighbour lists) side by side, using the row-major cell
 * index that every later method uses for both. Service results come back through OnOpenCell,
 * OnBlockCells, OnUnblockCells and the actionsHandlers table, which redraw highlights, block
 * overlays and bonus counts. selectedBonus is set by the bonus buttons, read on the next cell tap,
 * and cleared after use or error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tanks;
using UnityEngine;

/// <summary>
/// Главный экран логики ивента
/// </summary>
public class EventMapMenu : UIMenu {
	/// <summary>
	/// Margin in pixels added around the map grid bounds when sizing mapAreaContainer, with
	/// PaddingBottom as extra height below; e.g. a 1000x800 grid gives a 1044x942 container
	/// (800+120+22).
	/// </summary>
	private const int Padding = 22;
	private const int PaddingBottom = 120;

	/// <summary>
	/// PlayerPrefs key for the scroll position, stored as JSON in OnDestroy and restored in SetData
	/// only when the saved event start time matches the current one.
	/// </summary>
	private const string EventMapViewLastPosition = "EventMapViewLastPosition";
	/// <summary>
	/// PlayerPrefs key for the event start time, saved as the double's text; SetData compares it
	/// with the current start time to detect a new event.
	/// </summary>
	private const string EventMapStartTime = "EventMapStartTime";
#region Inspector
    public GameObject tilePrefab;
    public GameObject partPrefab;
    public GameObject bonusPrefab;
	
	public UILabel labelReputation;
	public UILabel labelFuel;
	public UILabel labelTargets;
	public GameObject tileSelector;
	public UISprite mapViewAroundBorder;
	public UISprite mapViewBottomBorder;

	public UIScrollView mapView;
    public UIGrid mapGrid;
    public UIGrid tilesGrid;
    public UIGrid bonusGrid;
	public UIWidget mapAreaContainer;
	public AreaClickCallback mapAreaClickCallback;

	public UIWidget hint;
	public UISprite hintBonusIcon;
	public UILabel hintBonusNameLabel;
	public UILabel hintBonusDescLabel;

	public UIWidget statusBar;
	public UILabel statusLabel;

	public UIWidget buffBar;

	public EventAnimation artilleryAnimation;
	public EventAnimation scanAnimation;
#endregion
	/// <summary>
	/// Taken from topMenu in Show; refreshed in OnOpenCell after every opened cell.
	/// </summary>
	private EventFuelMenuRenderer fuelMenu;
	private TopMenu topMenu;
	/// <summary>
	/// Tile renderers indexed row-major (y * cellsPerX + x), the same index used for
	/// userMissionEvent.map and calculatedVisualMapData.
	/// </summary>
	private EventMapTileRenderer[] visualMapData ;
    /// <summary>
    /// Absolute bounds of the whole map grid, recomputed on every mapGrid reposition; OnMapClick
    /// divides its size by the cell counts to get one cell's size.
    /// </summary>
    private Bounds mapWidth;
    /// <summary>
    /// None means a tap moves or plays normally; any other value makes the next cell tap apply that
    /// bonus.
    /// </summary>
    private Cell.BonusType selectedBonus;

    private int userEventId;
    private double userEventStartTime;
	
    /// <summary>
    /// Maps a handler type reported by EventService to the method that consumes its result object;
    /// result types with no entry are skipped in ProcessActionsHandlers.
    /// </summary>
    private readonly Dictionary<Type, Action<object>> actionsHandlers = new Dictionary<Type, Action<object>>();
	/// <summary>
	/// Fight and target missions keyed by cell index, each paired with its event; assigned in the
	/// row-major scan order of SetData.
	/// </summary>
	private readonly Dictionary<int, DataHolder<UserMissionEvent, NewMission>> fightMissions = new Dictionary<int, DataHolder<UserMissionEvent, NewMission>>();
	private readonly Dictionary<int, DataHolder<UserMissionEvent, NewMission>> targetMissions = new Dictionary<int, DataHolder<UserMissionEvent, NewMission>>();

	/// <summary>
	/// Switches TopMenu back to normal fuel, undoing the event fuel display that Show turned on.
	/// </summary>
	public override void Close()
    {
        base.Close();
        topMenu.ShowNormalFuel();
    }

    /// <summary>
    /// topMenu and fuelMenu are assigned before Init receives SetData, because Close and OnOpenCell
    /// use them.
    /// </summary>
    public static EventMapMenu Show(TopMenu topMenu)
    {
        var menu = Create<UIRoot, EventMapMenu>("GUI/popups/event/EventMapMenu", Vector4.zero);
        EventMapMenu controller = menu.GetComponent<EventMapMenu>();
        controller.topMenu = topMenu;
        controller.fuelMenu = topMenu.eventFuelRenderer;

	    topMenu.ShowEventFuel();

        controller.Init(controller.SetData);

        return controller;
    }

    protected override void AfterCreate() { }

    /// <summary>
    /// Runs once per instance: a second run would throw on the duplicate actionsHandlers keys and
    /// fightMissions/targetMissions entries.
    /// </summary>
    private void SetData()
    {
		hint.gameObject.SetActive(false);
        // Precondition: at least one event exists; the first dictionary entry is the event shown,
        // and its id and start time are kept for all later service calls.
        Dictionary<int, UserMissionEvent> missionList = (EventService.Instance.ListUserMissionEvents());

		UserMissionEvent userMissionEvent = missionList.FirstOrDefault().Value; 
        userEventId = userMissionEvent.id;
		userEventStartTime = userMissionEvent.startTime;

		double lastStartTime;
		// A missing or unparsable stored value leaves lastStartTime at 0, so it differs from any
		// nonzero current start time.
		double.TryParse(PlayerPrefs.GetString(EventMapStartTime, string.Empty), out lastStartTime);

		// A different start time means a new event since the last visit, so the service state is
		// reset and the saved scroll position is ignored at the end of this method.
		if (lastStartTime != userEventStartTime)
			EventService.Instance.ResetEvent();

	    UpdateBuffs();
        tileSelector.SetActive(false);

        actionsHandlers.Add(typeof(ChestOnUseItemHandler), OnUseChest);
		actionsHandlers.Add(typeof(ResourcesEncounterHandler), OnCollectResourcesByEncounterHandler);
		actionsHandlers.Add(typeof(ScoutEnemyBonusEncounterHandler), OnUseBonusByEncounterHandler);
        
		// Concat with an empty string turns the reputation number into label text; OnOpenCell and
		// OnUseBonus refresh it the same way.
		labelReputation.text = string.Concat(string.Empty, Query.instance.CurrentUser.eventReputation);

		EventMapSettings mapSettings = EventService.Instance.EventMapSettings;
        // One slot per cell, e.g. 10x12 cells give 120; the service array is replaced with the
        // same length so both arrays share indices.
        this.visualMapData = new EventMapTileRenderer[mapSettings.cellsPerX * mapSettings.cellsPerY];
	    EventService.Instance.calculatedVisualMapData = new EventMapTileData[visualMapData.Length];
        
		for (int i = 0; i < mapSettings.mapParts; i++)
		{
			GameObject partObject = NGUITools.AddChild(mapGrid.gameObject, partPrefab);
			EventMapPartRenderer renderer = partObject.GetComponent<EventMapPartRenderer>();
			renderer.SetData();
		}

		// Fires when mapGrid lays out its parts: resizes the clickable container to the parts plus
		// padding and stores the absolute bounds OnMapClick needs. The Reposition call below
		// triggers it.
		mapGrid.onReposition = delegate
		{
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(mapGrid.transform);
			mapAreaContainer.width = (int)bounds.size.x + Padding * 2;
			mapAreaContainer.height = (int)bounds.size.y + PaddingBottom + Padding;
			this.mapWidth = NGUIMath.CalculateAbsoluteWidgetBounds(mapGrid.transform);
		};
		mapGrid.Reposition();

        //Load bonuses
		Array bonusTypes = Enum.GetValues(typeof (Cell.BonusType));
		for (int i = 0; i < bonusTypes.Length - 2; i++)
		{
            Cell.BonusType bonusType = (Cell.BonusType)bonusTypes.GetValue(i);
            GameObject bonusObj = NGUITools.AddChild(bonusGrid.gameObject, this.bonusPrefab);
            bonusGrid.gameObject.BringForwardInParent(bonusObj);
            bonusObj.SetActive(i > 0);
            EventMapBonusRenderer bonus = bonusObj.GetComponent<EventMapBonusRenderer>();
            // Copy of the loop counter so the buy closure reads this button's slot; a for-loop
            // variable is shared across iterations.
            int localIndex = i;
            bonus.SetData(bonusType, userMissionEvent.bonus[i], ()=>OnSelectBonus(bonusType),
                () => BuyBonus(bonusType, userMissionEvent.bonus[localIndex]), OnBonusLongTap);
		}
        bonusGrid.Reposition();

		// Missions are consumed in scan order, so the nth Fight cell gets fightMissions[n] and the
		// nth Target cell gets targetMissions[n].
		int fightMissionIndex = 0;
		int targetMissionIndex = 0;
		int openTargetsCount = 0;
       
        mapGrid.maxPerLine = mapSettings.mapPartsPerX;
        tilesGrid.maxPerLine = mapSettings.cellsPerX;
		
		//Load map
        for (int y = 0; y < mapSettings.cellsPerY; y++)
		{
            for (int x = 0; x < mapSettings.cellsPerX; x++)
            {
				// Row-major index, e.g. cellsPerX = 10, x = 3, y = 2 gives 23.
				int index = y * mapSettings.cellsPerX + x;
				UserEventMapState currentCell = userMissionEvent.map[index];
				Cell.StateType state = (Cell.StateType) currentCell.state;
				
				Cell cellSettings = null;
				mapSettings.GetCellSettings(index, out cellSettings);

                if (cellSettings != null && cellSettings.type == Cell.Type.Fight)
                {
                    this.fightMissions.Add(index, new DataHolder<UserMissionEvent, NewMission>(userMissionEvent, userMissionEvent.fightMissions[fightMissionIndex]));
                    fightMissionIndex++;
                }

				if (cellSettings != null && cellSettings.type == Cell.Type.Target)
				{
					this.targetMissions.Add(index, new DataHolder<UserMissionEvent, NewMission>(userMissionEvent, userMissionEvent.targetMissions[targetMissionIndex]));
					targetMissionIndex++;
					// Counts open target cells; the label is rewritten on each target cell, so
					// after the scan it reads open/total, e.g. "2/5".
					openTargetsCount = state != Cell.StateType.Open ? openTargetsCount : openTargetsCount + 1;
					labelTargets.text = string.Format("{0}/{1}", openTargetsCount, userMissionEvent.targetMissions.Count);
				}
				
                GameObject tileObject = NGUITools.AddChild(tilesGrid.gameObject, tilePrefab);
                EventMapTileRenderer renderer = tileObject.GetComponent<EventMapTileRenderer>();
                // Rows at or below dangerZoneY are flagged as the danger zone.
                renderer.SetData(x,y, index, userMissionEvent.userTier, y >= mapSettings.dangerZoneY, currentCell, cellSettings, OnCellClick);
                
				EventMapTileData item = new EventMapTileData(){ index = index};
				
                //Calculate neighbour cells
                int cellСount = 0;
                for (int dy = y - 1; dy <= y + 1; dy++)
                {
                    for (int dx = x - 1; dx <= x + 1; dx++)
                    {
                        // Incremented before the bounds check so window positions keep their count
                        // even when skipped.
                        cellСount++;

                        int currentIndex = dy * mapSettings.cellsPerX + dx;
						if (index == currentIndex || dy < 0 || dx < 0 || dy >= mapSettings.cellsPerY || dx >= mapSettings.cellsPerX) 
							continue;
						
						if (cellСount % 2 == 0)
                        {
                            item.crossIndices.Add(currentIndex);
                        }
                        item.aroundIndices.Add(currentIndex);
                    }
                }
				
				visualMapData[index] = renderer;
		        EventService.Instance.calculatedVisualMapData[index] = item;
            }
        }

        tilesGrid.Reposition();

        // Second pass, run after every renderer exists, because reachability depends on
        // neighbouring cell states in the service.
        foreach(EventMapTileRenderer cell in visualMapData)
        {
            Cell.StateType state = EventService.Instance.GetCellState(userEventId, cell.index);
            Cell.BonusType bonusType = EventService.Instance.GetCellBonus(userEventId, cell.index);
            if (state == Cell.StateType.Open)
            {
                cell.Highlight(Cell.StateType.Open);
            }

            // Reachable means a cross neighbour allows opening; such non-open cells are
            // highlighted as available and may show their object even when settings hide it.
            bool isAvailableForCrossOpen = EventService.Instance.IsCellAvailableForOpenByCrossCells(userEventId, cell.index);
            if (state != Cell.StateType.Open)
            {
                if (isAvailableForCrossOpen)
                {
                    visualMapData[cell.index].Highlight(Cell.StateType.AvailableForOpen);
                }
            }
            Cell cellSettings;
            if (mapSettings.GetCellSettings(cell.index, out cellSettings) &&
                (cellSettings.isObjectVisible || (isAvailableForCrossOpen && cellSettings.type != Cell.Type.None)))
            {
                // Objects are hidden on cells hit by artillery and on open cells.
                cell.ShowObject(bonusType != Cell.BonusType.Artillery &&
                                EventService.Instance.GetCellState(userEventId, cell.index) != Cell.StateType.Open);
            }
            
            // Clears the block overlay so RedrawBlockedCells starts from a clean tile.
            cell.Block(Cell.StateType.None, false);
            
            cell.ShowObjectByBonus(bonusType,
               bonusType != Cell.BonusType.Artillery && EventService.Instance.GetCellState(userEventId, cell.index) != Cell.StateType.Open
                );
        }
        RedrawBlockedCells();

        mapAreaClickCallback.SetData(OnMapClick);
        
        // Same event: restore the saved scroll position; new event: jump to the configured start
        // position.
        mapView.transform.localPosition = lastStartTime == userEventStartTime
			? JsonHelper.JsonTo<Vector3>(PlayerPrefs.GetString(EventMapViewLastPosition, string.Empty))
			: mapSettings.startPosition;
    }

    /// <summary>
    /// Decision order: open cells are ignored; with artillery selected only reachable Fight cells
    /// not already hit are accepted; any selected bonus is applied to the cell instead of moving;
    /// otherwise fuel is checked and the cell type picks open, encounter or mission.
    /// </summary>
    private void OnCellClick(int cellIndex)
    {
        if (Heap.isDev) Debug.Log("Cell:" + cellIndex);

        Cell.StateType cellState = EventService.Instance.GetCellState(userEventId, cellIndex);
        Cell.BonusType bonusType = EventService.Instance.GetCellBonus(userEventId, cellIndex);

		if (cellState == Cell.StateType.Open)
			return;

		Cell cell;
		EventMapSettings mapSettings = EventService.Instance.EventMapSettings;
		mapSettings.GetCellSettings(cellIndex, out cell);
		
        if (selectedBonus == Cell.BonusType.Artillery)
        {
            if (cell == null) return;
            if (!EventService.Instance.IsCellAvailableForOpenByCrossCells(userEventId, cellIndex)) return;
            if (cell.type != Cell.Type.Fight) return;
            if (bonusType == Cell.BonusType.Artillery) return;
        }
        
        if (selectedBonus != Cell.BonusType.None)
        {
            this.UpdateTileSelector(cellIndex);
            this.UseBonus(cellIndex);
            return;
        }

        // Fuel is checked only for plain taps; bonus use returned above. With less fuel than
        // fuelCost the fill popup opens.
        if (Query.instance.GetFuel(BuildingType.EventTower) < mapSettings.fuelCost)
        {
            FillFuelPopup.ShowEvent();
            return;
        }
        
        bool isBlocked = cellState == Cell.StateType.Blocked;
        // Either state or cross reachability counts here, but OpenCell still proceeds only for the
        // AvailableForOpen state.
        bool isAbleMove = cellState == Cell.StateType.AvailableForOpen || EventService.Instance.IsCellAvailableForOpenByCrossCells(userEventId, cellIndex);
        // A fight or target cell already hit by artillery is treated as a plain cell and opened
        // instead of played.
        bool isFightMission = cell != null && (cell.type == Cell.Type.Fight || cell.type == Cell.Type.Target) && !(bonusType == Cell.BonusType.Artillery);
        bool isEncounter = cell != null && (cell.type == Cell.Type.Encounter || cell.type == Cell.Type.EncounterBlocking);

        if (isAbleMove && !isBlocked && !isFightMission && !isEncounter)
        {
			OpenCell(cellIndex, cellState);
        }
        else if (isAbleMove && !isBlocked && isEncounter)
        {
            ShowEncounter(cellIndex);
        }
        else if (isAbleMove && !isBlocked && isFightMission)
        {
			PlayFightMission(cellIndex, cell.type);
        }
    }

    /// <summary>
    /// Converts a tap into a tile index, treating the click callback's position as the map centre
    /// and flipping Y because rows grow downward. E.g. 10x12 cells of 50 units and a local hit of
    /// (-30, 80): xOffset -0.6, yOffset 1.6, xIndex (int)(5-0.6) = 4, yIndex (int)(6-1.6) = 4,
    /// index 44.
    /// </summary>
    private void OnMapClick(Vector2 position)
    {
        Ray inputRay = UICamera.currentCamera.ScreenPointToRay(new Vector3(position.x, position.y));
        RaycastHit hitInfo;
        if (!Physics.Raycast(inputRay, out hitInfo)) return;

        var mapSettings = EventService.Instance.EventMapSettings;
        var cellWidth = mapWidth.size.x / mapSettings.cellsPerX;
        var cellHeight = mapWidth.size.y / mapSettings.cellsPerY;

        var localHit = (hitInfo.point - mapAreaClickCallback.transform.position);
        var yOffset = localHit.y / cellHeight;
        var xOffset = localHit.x / cellWidth;

        var yMapOffset = mapSettings.cellsPerY / 2;
        var xMapOffset = mapSettings.cellsPerX / 2;
        var yIndex = (int)(yMapOffset - yOffset);
        var xIndex = (int)(xMapOffset + xOffset);
        var index = yIndex * mapSettings.cellsPerX + xIndex;
        var renderer = visualMapData[index];
        renderer.GetComponent<EventMapTileRenderer>().OnClick(index);
    }


    /// <summary>
    /// Tapping the selected bonus again deselects it. RepairAll and AllyPower are used at once with
    /// cell 0, which OnUseBonus ignores for instant bonuses. Restore opens unit selection instead.
    /// Other types stay selected until a cell tap in OnCellClick.
    /// </summary>
    private void OnSelectBonus(Cell.BonusType bonusType)
    {
        Debug.Log("OnSelectBonus:" + bonusType);
        
        selectedBonus = this.selectedBonus != bonusType ? bonusType : Cell.BonusType.None;

	    switch (selectedBonus)
	    {
		    case Cell.BonusType.RepairAll:
				UseBonus(0);
				break;
		    case Cell.BonusType.AllyPower:
				// An active ally power cannot be stacked, so the button is unselected and the
				// selection cleared.
				if (EventService.Instance.HasAllyPower())
				{
					FastPopup.Show("eventMapMenu.lblBonusAlreadyUsed", string.Empty);
					bonusGrid.transform.GetChild((int)selectedBonus).GetComponent<EventMapBonusRenderer>().SetSelected(false);
					selectedBonus = Cell.BonusType.None;
					return;
				}
				UseBonus(0);
				break;
			case Cell.BonusType.Restore:
				UIMenu selectionUnits = null;
				// The undo action clears the selection, refreshes the counts and closes the unit
				// menu; selectionUnits is assigned just below, before the undo can run.
				UIUndoService.RegisterUndoAction(delegate
				{
					bonusGrid.transform.GetChild((int)selectedBonus).GetComponent<EventMapBonusRenderer>().SetSelected(false);
					selectedBonus = Cell.BonusType.None;
					RefreshUserBonuses();
					selectionUnits.Close();
				});
				EventContext context = new EventContext();
				context.minTanksAllowed = 6;
				selectionUnits = SelectionUnits.Show(null, context);
    		break;
	    }
    }

	/// <summary>
	/// The amount is read from the event's bonus array when the button is tapped; the popup's
	/// callback refreshes all counts.
	/// </summary>
	private void BuyBonus(Cell.BonusType bonusType, int amount)
	{
		Debug.Log("BuyBonus:" + bonusType);
		BuyEventBonusPopup.Show(userEventId, bonusType, amount, () => RefreshUserBonuses());
	}

    /// <summary>
    /// selectedBonus is read inside both callbacks, so it must stay set until one of them runs;
    /// each callback unselects the button and resets it to None at its end.
    /// </summary>
    private void UseBonus(int cellIndex)
    {
        Debug.Log("UseBonus:" + selectedBonus);
        ActionScreen.Show(Localization.Get("WAIT"));

		EventService.Instance.UseBonus(userEventId, cellIndex, selectedBonus, OnOpenCell, OnBlockCells, OnUnblockCells, null,
            (result, processedCells) =>
		   {
				ActionScreen.Hide();

				RefreshUserBonuses();
                UpdateBuffs();

	            this.OnUseBonus(cellIndex, this.selectedBonus, processedCells);

                bonusGrid.transform.GetChild((int)selectedBonus).GetComponent<EventMapBonusRenderer>().SetSelected(false);
                statusBar.gameObject.SetActive(true);
				// Status text key is built as "eventBonus" + enum name + "Use" and hides after
				// three seconds.
				statusLabel.text = Localization.Get("eventBonus" + selectedBonus + "Use");
				StartCoroutine(this.DelayedBonusStatusBarDisappear());
			
				selectedBonus = Cell.BonusType.None;
    }, (errorResult) =>
			{
				bonusGrid.transform.GetChild((int)selectedBonus).GetComponent<EventMapBonusRenderer>().SetSelected(false);
				selectedBonus = Cell.BonusType.None;
				ActionScreen.Hide();
				DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey));
			});
    }

    /// <summary>
    /// Only cells with a positive encounterId open a popup; the callbacks passed in route its
    /// results through the same redraw methods, and handler results reach OnEncounterActions.
    /// </summary>
    private void ShowEncounter(int cellIndex)
    {
        EventMapSettings mapSettings = EventService.Instance.EventMapSettings;
        Cell cell;
        if (mapSettings.GetCellSettings(cellIndex, out cell) && cell.encounterId > 0)
        {
            UserMissionEvent eventData;
            EventService.Instance.GetUserMissionEventById(userEventId, out eventData);
            this.UpdateTileSelector(cellIndex);
            
            int encounterId = cell.encounterId;

            var eventParameters = new EventParameters()
                {
                    userMissionEvent = eventData,
                    cellIndex = cellIndex,
                    onOpenCell = OnOpenCell,
                    onBlockCells = OnBlockCells,
                    onUnblockCells = OnUnblockCells,
                    onEncounterActions = OnEncounterActions,
                };
            EventMapEncounterPopup.Show(encounterId, eventParameters);            
        }
    }
    
	/// <summary>
	/// Picks the mission by cell type, loads the mission map's content first, then starts it with a
	/// difficulty tier computed from the cell index and the user's tier.
	/// </summary>
	private void PlayFightMission(int cellIndex, Cell.Type type)
	{
		var cellData = type == Cell.Type.Fight ? fightMissions[cellIndex] : targetMissions[cellIndex];
        UserMissionEvent eventData = cellData.Value1;
		NewMission fightMission = cellData.Value2;
        ActionScreen.Show(Localization.Get("WAIT"));
        DLCManager.instance.LoadForMap(fightMission.map, ActionScreen.ShowDownload(), ()=>
                {
                    ActionScreen.Hide();
                    MainScreen.instance
						.PlayEventMission(eventData, fightMission, cellIndex, EventService.Instance.CalculateDifficultyTier(cellIndex, eventData.userTier));	
                }
           );
	}


	/// <summary>
	/// Only the AvailableForOpen state proceeds; results with handler payloads, e.g. chest loot,
	/// are dispatched through actionsHandlers.
	/// </summary>
	private void OpenCell(int currentIndex, Cell.StateType cellState)
	{
        if (cellState != Cell.StateType.AvailableForOpen)
			return;

        ActionScreen.Show(Localization.Get("WAIT"));
		
        EventService.Instance.OpenCell(userEventId,currentIndex, OnOpenCell, OnBlockCells, OnUnblockCells, OnCollectBonus, null,
            (result, handlersResult) =>
            {
                ActionScreen.Hide();
                this.ProcessActionsHandlers(this.actionsHandlers, handlersResult);
            },
            errorResult =>
            {
                ActionScreen.Hide();
                DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey));
            }
        );
    }

	/// <summary>
	/// Unblocks and opens the cell through the service with the same redraw callbacks; success only
	/// hides the wait screen.
	/// </summary>
	private void TestUnblockCell(int currentIndex, Cell.StateType cellState)
    {
        ActionScreen.Show(Localization.Get("WAIT"));

		EventService.Instance.UnblockAndOpenCell(userEventId,currentIndex, OnOpenCell, OnBlockCells, OnUnblockCells, null,
                               (result) =>
							   {
								   ActionScreen.Hide();
                               }, 
                               (errorResult) =>
							   {
								   ActionScreen.Hide();
								   DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey));
                               }
                              );  
    }
   
    /// <summary>
    /// Refreshes reputation, fuel and selector, marks the tile open, then makes each non-open cross
    /// neighbour available and shows its object if the cell has a type. Diagonal neighbours are not
    /// revealed.
    /// </summary>
    private void OnOpenCell(int currentIndex)
    {
        EventMapTileRenderer cell = visualMapData[currentIndex];
        EventMapSettings mapSettings = EventService.Instance.EventMapSettings;
        
		labelReputation.text = string.Concat(string.Empty, Query.instance.CurrentUser.eventReputation);
		
		fuelMenu.UpdateData();

        this.UpdateTileSelector(currentIndex);

        cell.Highlight(Cell.StateType.Open);
		
        EventService.Instance.calculatedVisualMapData[currentIndex].crossIndices.ForEach(nextIndex =>
        {
            Cell.StateType cellState = EventService.Instance.GetCellState(userEventId, nextIndex);
            Cell.BonusType cellBonus = EventService.Instance.GetCellBonus(userEventId, nextIndex);
                
            if (cellState == Cell.StateType.Open)
                return;
            
            this.visualMapData[nextIndex].Highlight(Cell.StateType.AvailableForOpen);

            Cell cellSettings;
            if (mapSettings.GetCellSettings(nextIndex, out cellSettings) && cellSettings.type != Cell.Type.None)
            {
                this.visualMapData[nextIndex].ShowObject(cellBonus != Cell.BonusType.Artillery && EventService.Instance.GetCellState(userEventId, nextIndex) != Cell.StateType.Open);
            }
        });
	}
	
	private void OnCollectResourcesByEncounterHandler(object data)
	{
	}
	
	/// <summary>
	/// Expects a DataHolder of cell index, bonus type and processed cell indices, as OnUseBonus
	/// takes them.
	/// </summary>
	private void OnUseBonusByEncounterHandler(object data)
	{
		var processedBonus = (DataHolder<int, Cell.BonusType, HashSet<int>>)data;

		RefreshUserBonuses();
		this.OnUseBonus(processedBonus.Value1, processedBonus.Value2, processedBonus.Value3);
	}

    /// <summary>
    /// Instant bonuses have no map effect. Otherwise the target cell's object is redrawn if it
    /// carries a bonus, the bonus animation plays there, and each processed cell with a bonus value
    /// above 0 shows its bonus object.
    /// </summary>
    private void OnUseBonus(int cellIndex, Cell.BonusType bonus, HashSet<int> processedCells)
    {
        if (this.IsInstantBonus(bonus)) return;

        UserMissionEvent mapSettings;
        EventService.Instance.GetUserMissionEventById(userEventId, out mapSettings);
        EventMapSettings eventMapSettings = EventService.Instance.EventMapSettings;

        Cell.BonusType cellBonus = EventService.Instance.GetCellBonus(userEventId, cellIndex);
        Cell cellSettings;
        if (eventMapSettings.GetCellSettings(cellIndex, out cellSettings) && cellSettings.type != Cell.Type.None && mapSettings.map[cellIndex].bonus > 0)
        {
            this.visualMapData[cellIndex].ShowObject(cellBonus != Cell.BonusType.Artillery &&
                                            EventService.Instance.GetCellState(userEventId, cellIndex) !=
                                            Cell.StateType.Open);
        }

        this.PlayAnimation(cellIndex, bonus);

        foreach (var processedCell in processedCells)
        {
            if (mapSettings.map[processedCell].bonus <= 0) continue;
            var theBonus = (Cell.BonusType)mapSettings.map[processedCell].bonus;
            this.visualMapData[processedCell].ShowObjectByBonus(theBonus, 
                theBonus != Cell.BonusType.Artillery &&
                                            EventService.Instance.GetCellState(userEventId, processedCell) !=
                                            Cell.StateType.Open);
        }

        this.labelReputation.text = string.Concat(string.Empty, Query.instance.CurrentUser.eventReputation);
    }

    /// <summary>
    /// Scouting types use scanAnimation and Artillery uses artilleryAnimation; callers pass one of
    /// these. Each animation is a single object moved to the tile's container, so playing it again
    /// moves it.
    /// </summary>
    public void PlayAnimation(int cellIndex, Cell.BonusType type)
    {
        EventAnimation animation = null;
        if(type == Cell.BonusType.ScoutingBonus || type == Cell.BonusType.ScoutingEnemy)
        {
            animation = scanAnimation;
        }
        if (type == Cell.BonusType.Artillery)
        {
            animation = artilleryAnimation;   
        }

        animation.transform.parent = visualMapData[cellIndex].animationContainer.transform;
        animation.transform.localPosition = Vector3.zero;

        animation.transform.parent.gameObject.BringForwardInParent(animation.gameObject);

        animation.PlayAnimation();
    }
    
	/// <summary>
	/// Blocks can spread after a cell changes, so the block overlays are reapplied.
	/// </summary>
	private void OnBlockCells()
	{
		Debug.Log("OnBlockCells!");
		RedrawBlockedCells();
	}
	
	/// <summary>
	/// Each unblocked cell gets its current state's highlight and loses its block overlay, then
	/// blocks that still come from other cells are redrawn.
	/// </summary>
	private void OnUnblockCells(List<int> inciesToUnblock)
	{
		Debug.Log("OnUnblockCells!");

		foreach (var cellIndex in inciesToUnblock)
		{
			var cellState = EventService.Instance.GetCellState(userEventId,cellIndex);
			visualMapData[cellIndex].Highlight(cellState);
			visualMapData[cellIndex].Block(cellState, false);
		}
			
		RedrawBlockedCells();
    }
    
    /// <summary>
    /// The flag is not used; counts refresh whether or not a bonus was collected.
    /// </summary>
    private void OnCollectBonus(bool isBonusCollected)
    {
        Debug.Log("OnCollectBonus!");
        RefreshUserBonuses();
    }

    /// <summary>
    /// The chest handler's result is expected to be the loot array.
    /// </summary>
    private void OnUseChest(object data)
    {
        var lootItems = (Bonus[]) data;
        ShopPurchaseComplete.ShowChestRewards(lootItems);
        
    }

    private void OnEncounterActions(Dictionary<Type, object> handlersResult)
    {
        Debug.Log("OnEncounterActions!");
        this.ProcessActionsHandlers(this.actionsHandlers, handlersResult);
    }

    /// <summary>
    /// Only adds block overlays. For each Fight or EncounterBlocking cell that is not open, not hit
    /// by artillery and reachable, the cell itself and its blocked neighbours in all eight
    /// directions are shown blocked; the second Block argument is true when the source is a Fight
    /// cell.
    /// </summary>
    private void RedrawBlockedCells()
	{
		EventMapSettings mapSettings = EventService.Instance.EventMapSettings;
		foreach(var pair in mapSettings.cellsMap)
		{
			Cell.StateType _cellState = EventService.Instance.GetCellState(userEventId,pair.Key);
            Cell.BonusType _cellBonus = EventService.Instance.GetCellBonus(userEventId, pair.Key);
			if((pair.Value.type != Cell.Type.Fight && pair.Value.type != Cell.Type.EncounterBlocking) 
			|| _cellState == Cell.StateType.Open || _cellBonus == Cell.BonusType.Artillery
			|| !EventService.Instance.IsCellAvailableForOpenByCrossCells(userEventId,pair.Key))
				continue;
			
			if(_cellState == Cell.StateType.Blocked)
				visualMapData[pair.Key].Block(_cellState, pair.Value.type == Cell.Type.Fight);
			
			foreach(var nextIndex in EventService.Instance.calculatedVisualMapData[pair.Key].aroundIndices)
			{
				_cellState = EventService.Instance.GetCellState(userEventId,nextIndex);
				if(_cellState == Cell.StateType.Blocked)
					visualMapData[nextIndex].Block(_cellState, pair.Value.type == Cell.Type.Fight);
			}
		}
	}    

    /// <summary>
    /// Moves the selector onto the tile's world position.
    /// </summary>
    private void UpdateTileSelector(int cellIndex)
    {
        tileSelector.SetActive(true);
        tileSelector.transform.position = visualMapData[cellIndex].transform.position;
    }
	
	/// <summary>
	/// Bonuses applied without a target cell; OnUseBonus draws nothing for them.
	/// </summary>
	private bool IsInstantBonus(Cell.BonusType bonus)
	{
		return bonus == Cell.BonusType.AllyPower || bonus == Cell.BonusType.RepairAll || bonus == Cell.BonusType.Restore;
	}

	/// <summary>
	/// Relies on child i of bonusGrid matching bonus[i], including the hidden child for value 0.
	/// </summary>
	private void RefreshUserBonuses()
	{
		UserMissionEvent userEvent;
		EventService.Instance.GetUserMissionEventById(userEventId, out userEvent);

		for (int i = 0; i < bonusGrid.transform.childCount; i++)
		{
			var bonus = bonusGrid.transform.GetChild(i).GetComponent<EventMapBonusRenderer>();
			bonus.UpdateData(userEvent.bonus[i]);
		}
	}

	/// <summary>
	/// A null result means there is nothing to dispatch. action and resultObj are declared inside
	/// the loop, so each lambda captures its own pair.
	/// </summary>
	private void ProcessActionsHandlers(Dictionary<Type, Action<object>> handlers, Dictionary<Type, object> handlersResult)
    {
        if (handlersResult == null)
        {
            return;
        }
        
        foreach (var handlerResult in handlersResult) {
				Action<object> action;
				if (!handlers.TryGetValue(handlerResult.Key, out action)) continue;
				var resultObj = handlerResult.Value;
			    this.ProcessAction(() => action.Invoke(resultObj));
        }
    }

    /// <summary>
    /// Persists the scroll position and event start time for the next SetData comparison.
    /// </summary>
    private void OnDestroy()
    {
        PlayerPrefs.SetString(EventMapViewLastPosition, JsonHelper.ToJson(mapView.transform.localPosition));
		PlayerPrefs.SetString(EventMapStartTime, userEventStartTime.ToString());
    }

    // UI
    public void OnMapButtonClick()
    {
        UIUndoService.UnregisterNextAction();
        MainScreen.instance.ShowCampaignMapFromUI();
    }

    public void OnShopButtonClick()
    {
        MainScreen.instance.ShowShop();
    }

    public void OnHintTap()
    {
		hint.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hint icon uses the enum name as sprite name; text comes from keys "eventBonus" + name +
    /// "Name" and "Desc".
    /// </summary>
    public void OnBonusLongTap(Cell.BonusType type)
    {
        hint.gameObject.SetActive(true);
        hintBonusIcon.spriteName = type.ToString();
        hintBonusNameLabel.text = Localization.Get("eventBonus" + type + "Name");
        hintBonusDescLabel.text = Localization.Get("eventBonus" + type + "Desc");
    }
	/// <summary>
	/// The buff bar is shown only while ally power is active; called on setup and after each bonus
	/// use.
	/// </summary>
	public void UpdateBuffs()
	{
		this.buffBar.gameObject.SetActive(EventService.Instance.HasAllyPower());
	}

	private IEnumerator DelayedBonusStatusBarDisappear()
	{
		yield return new WaitForSeconds(3);
		this.statusBar.gameObject.SetActive(false);
	}
}
