/*
 * Runs the in-battle HUD: Awake saves the game mode, battle type and Photon time to PlayerPrefs,
 * resets the model, subscribes to RTMModel events and sets up panels for the current battle type.
 * Start either runs the pre-battle countdown (CheckMatchStart, then the DelayedStartGame
 * coroutine, then StartGame) or, after a reconnect, skips it. Update then drives the
 * remaining-time label and asks RTMModel to check for the end of the game. Other code reaches the
 * screen through the static instance to post messages, report control-point captures and update
 * reload bars. The handlers added in Awake are removed again in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Tanks;
using ExitGames.Client.Photon;

public class RTMScreen : MonoBehaviour {

    // constants
    private const int MAX_MESSAGES_VISIBLE = 3;

    /// <summary>
    /// Assigned in Awake, so the most recently woken screen wins; this class's own handlers also go
    /// through it.
    /// </summary>
    public static RTMScreen instance;

    // public
    public GameObject tankPrefab;
    public GameObject powerUpPrefab;
	public UIWidget leftPanel;
    public UIWidget rightPanel;
    public UIWidget bottomPanel;

    // player control points    
    public GameObject powerUpContainer;
    public GameObject controlPointsPanel;
    public UISprite pointsFlag;
    public UILabel myPointsLabel;
    public UILabel enemyPointsLabel;
    public UILabel myCapturedLabel;
    public UILabel enemyCapturedLabel;
    public GameObject myCapturedContainer;
    public GameObject enemyCapturedContainer;
    public UIGrid gridMyCaptured;
    public UIGrid gridEnemyCaptured;

    // timer
    public UIWidget timerPanel;
    public UILabel timerLabel;

    // messages
    public GameObject messagesPanel;
    public UILabel messagesLabel;

    // objective
    public GameObject objective;
    public UILabel objectiveLabel;

    // tanks
    public UIGrid tankGrid;
    public UIGrid powerUpGrid;
	
	public GameObject btnSelectAll;
	public StateButton btnSelectAllState;
    public StateButton btnFormation1State;
    public StateButton btnFormation2State;

    public UIWidget blockUI;

    // private
    private UnitTower selectedTower;
    private List<string> messages = new List<string>();

    // GameEnd
    private UIMenu gameEndMenu;
    /// <summary>
    /// Set in Start: true for single-player AsynchronousPvP and for EventMission in any mode;
    /// Update shows the single-player timer only when it is set.
    /// </summary>
    private bool showSingleTimer;

    // assaut mode
    public GameObject baseDestroyerAReload;
    public GameObject baseDestroyerBReload;

    public Transform baseDestroyerAReloadBar;
    public Transform baseDestroyerBReloadBar;

    /// <summary>
    /// Reused scale vector: x and z stay 1 and only y is overwritten with the reload fraction.
    /// </summary>
    private Vector3 baseReloadBar = new Vector3(1, 0, 1);

    // Formation2
    private bool btnStopFireState = false;

    // mono methods

    void Awake() {
        instance = this;
		ApplicationManager.SetAllowSleep (false, null);
        // Keys carry the current user's id, so each user on the device has separate entries.
        PlayerPrefs.SetInt("multi_game_mode" + Query.instance.CurrentUser.id, (int)Heap.GameMode);
        PlayerPrefs.SetInt("multi_game_type" + Query.instance.CurrentUser.id, (int)Heap.currentBattleType);
        PlayerPrefs.SetFloat("multi_battle_disconnect_time" + Query.instance.CurrentUser.id, (float)PhotonNetwork.time);
        // messages
        timerLabel.text = string.Empty;

        // clean model
        RTMModel.Clean();

        // register
        RTMModel.onGameEndChanged += GameEndChanged;
		RTMModel.onSelectedTankChanged += SelectedTankChanged;
		RTMModel.onTanksListChanged += TankListChanged;


        // With both saved squads empty, the first press of each squad button saves the selection
        // instead of selecting.
        RTMModel.SelectedTanks1.Clear();
        RTMModel.SelectedTanks2.Clear();

        if (gameEndMenu != null) {
            gameEndMenu.Close();
            gameEndMenu = null;
        }

		if (Heap.currentBattleType == BattleType.Tournament)
		{
			controlPointsPanel.SetActive(true);
            // Fixed to false, so a tournament always gets the base_mode_01 flag, shows both
            // destroyer reload bars and uses anchors -151/158.
            var isCaputre = false;
            pointsFlag.spriteName = !isCaputre ? "base_mode_01" : "domination_mode_01";

			myCapturedContainer.SetActive(true);
			enemyCapturedContainer.SetActive(true);
           
            baseDestroyerAReload.SetActive(!isCaputre);
            baseDestroyerBReload.SetActive(!isCaputre);
            
            var panelwidget = controlPointsPanel.GetComponent<UIWidget>();
            panelwidget.leftAnchor.absolute  = isCaputre ? -111 : -151;
            panelwidget.rightAnchor.absolute = isCaputre ? 119 : 158;
        }
        else {
            controlPointsPanel.SetActive(false);
        }
        // objectives
        if (Heap.GameMode == _GameMode.Single &&
            (Heap.currentBattleType == BattleType.SingleCampaign ||
            Heap.currentBattleType == BattleType.RadarMissions ||
            Heap.currentBattleType == BattleType.AsynchronousPvP ||
            Heap.currentBattleType == BattleType.EventMission ||
            Heap.currentBattleType == BattleType.DeathMatch)) {
            objective.SetActive(true);
            // Used when a campaign episode name is null or empty, giving the key "NO
            // OBJECTIVES.objective".
            string loc = "NO OBJECTIVES";

            if (Heap.currentBattleType == BattleType.SingleCampaign) {
                if (!string.IsNullOrEmpty(Heap.currentCampaign.episodeName)) {
                    loc = Heap.currentCampaign.episodeName;
                }
            }
            else if (Heap.currentBattleType == BattleType.RadarMissions) {
                loc = Heap.currentNewMission.name;
            }
            else if (Heap.currentBattleType == BattleType.AsynchronousPvP) {
                loc = Heap.currentNewMission.name;
            }
            else if (Heap.currentBattleType == BattleType.EventMission) {
                loc = Heap.currentNewMission.name;
            }
            else if (Heap.currentBattleType == BattleType.DeathMatch) {
                loc = Heap.currentMapName;
            }

            objectiveLabel.text = Localization.Get(loc + ".objective");
        }
        else if (Heap.currentBattleType == BattleType.DeathMatch) {
            string loc = Heap.currentMapName; 
            objectiveLabel.text = Localization.Get(loc + ".objective");
        }
        else {
            objective.SetActive(false);
        }

		

		// messages
		messagesPanel.SetActive(false);
		messages.Clear();

	
        // Hidden only for single-player AsynchronousPvP; every other mode and type combination
        // shows the power-up bar.
        powerUpContainer.SetActive((Heap.currentBattleType != BattleType.AsynchronousPvP || Heap.GameMode != _GameMode.Single));

        PowerUpListChanged();

        if (Heap.isDev)
            SuperAdmin.ShowStatsWindow();
    }

    void Start() {
        showSingleTimer = (Heap.GameMode == _GameMode.Single && Heap.currentBattleType == BattleType.AsynchronousPvP) || Heap.currentBattleType == BattleType.EventMission;
		btnFormation2State.gameObject.SetActive(true);
        SoundManager.MusicVolume = 0.5f;

        // Taps stay blocked through the countdown; StartGame unblocks them at its end, or the
        // reconnect branch below does so at once.
        BlockUITap(true);

        // Called once directly because the handlers fire only on later changes, so the UI must
        // first be filled from the current model state.
        SelectedTankChanged();
		TankListChanged();

        BuildManager.buildManager.GenerateSceneEvent(TriggerClass.EventCondition.onStartScene);

        // A reconnected player skips the countdown; only the multiplayer total time is set and the
        // game state is not touched here.
        if (Heap.reconnectedPlay) {
            BlockUITap(false);
            SetTotalTime();
        }
        else
            CheckMatchStart();

        Resources.UnloadUnusedAssets();
    }

    void OnDestroy() {
        RTMModel.onTanksListChanged -= TankListChanged;
        RTMModel.onGameEndChanged -= GameEndChanged;
        RTMModel.onSelectedTankChanged -= SelectedTankChanged;
    }

    // events
    public void OnSquad1ButtonClick()
    {
        // Nothing happens when neither a multi-selection nor a single selected tank exists.
        if (RTMModel.SelectedTanks.Count == 0 && RTMModel.SelectedTank == null)
            return;

        if (RTMModel.SelectedTanks1.Count == 0)
        {
            // Copies only the SelectedTanks list. Once filled, the slot stays filled until the
            // next Awake, so every later press re-selects these tanks.
            RTMModel.SelectedTanks1.AddRange(RTMModel.SelectedTanks);

            FastPopup.Show(Localization.Get("SQUAD_SAVED"), string.Empty, null, null, null, 0.5f);
        }
        else
        {
            // The single selected tank is deselected before the saved squad is selected.
            if (RTMModel.SelectedTank != null)
                RTMModel.SelectedTank.selected = false;

            RTMModel.SelectManyTanks(RTMModel.SelectedTanks1);
            // Set after SelectManyTanks: if that call raises onSelectedTankChanged,
            // SelectedTankChanged clears the highlight first and this line restores it.
            RTMScreen.instance.btnSelectAllState.Select(true);

            Debug.Log("Select 1 squad");
        }
    }

    public void OnSquad2ButtonClick()
    {
        // Same flow as OnSquad1ButtonClick, but uses the second slot, SelectedTanks2.
        if (RTMModel.SelectedTanks.Count == 0 && RTMModel.SelectedTank == null)
            return;

        if (RTMModel.SelectedTanks2.Count == 0)
        {
            RTMModel.SelectedTanks2.AddRange(RTMModel.SelectedTanks);

            FastPopup.Show(Localization.Get("SQUAD_SAVED"), string.Empty, null, null, null, 0.5f);
        }
        else
        {
            if (RTMModel.SelectedTank != null)
                RTMModel.SelectedTank.selected = false;

            RTMModel.SelectManyTanks(RTMModel.SelectedTanks2);
            RTMScreen.instance.btnSelectAllState.Select(true);

            Debug.Log("Select 2 squad");
        }
    }

    void GameEndChanged() {
        // Ignores the None status.
        if (RTMModel.gameEndStatus == GameEndStatus.None)
            return;

        if (Heap.MissionActions != null && Heap.MissionActions.OnGameEnd != null)
            Heap.MissionActions.OnGameEnd();

        // The ?? keeps a second end event from opening another menu. Deactivating the screen
        // object stops its Update and any running coroutines.
        gameEndMenu = gameEndMenu ?? GameEndMenu.Show(null);
		
        gameObject.SetActive(false);
    }

	public void OnBtnClickShowSettings(){
		Debug.Log("OnBtnClickShowSettings!");
		// Taps on the HUD are blocked before the settings menu opens.
		RTMScreen.instance.BlockUITap (true);
		RTMMenu.Show ();
	}

	public void OnBtnClickShowChat(){
		Debug.Log("OnBtnClickShowChat!");
	}

	public void OnBtnClickSelectAll(){
		if (RTMModel.myTanks.Count > 0) {
			RTMModel.SelectManyTanks (RTMModel.myTanks);
			btnSelectAllState.Select (true);
		}
	}

	public void OnBtnClickFormation1(){
		Debug.Log("OnBtnClickFormation1!");
	    GameControl.gameControl.MakeLineFormation(RTMModel.myTanks);
	}

	public void OnBtnClickFormation2(){
		Debug.Log("OnBtnClickFormation2!");

        // SwitchStopFire runs for the single selected tank, wrapped in a one-element list, and for
        // the multi-selection.
        btnStopFireState = !btnStopFireState;
        btnFormation2State.Select(btnStopFireState);

        if (RTMModel.SelectedTank != null) {
            GameControl.gameControl.SwitchStopFire(new List<Tank> { RTMModel.SelectedTank });
        }

        GameControl.gameControl.SwitchStopFire(RTMModel.SelectedTanks);
	}

	public void OnBtnClickHold(){
		// Holding requires at least one own tank in RTMModel.myTanks.
		if (RTMModel.myTanks.Count > 0) {
			RTMModel.HoldSelected();
		}
	}

    // methods
    private void CheckMatchStart() {

        switch (Heap.GameMode) {
            case _GameMode.Single:
                ActivatePanels(false);

                PreBattleMenu.Show(Heap.currentBattleType, Heap.currentBattleType == BattleType.AsynchronousPvP);

                // Single-player defaults are a 5 s countdown and the configured battle time.
                // Overrides: AsynchronousPvP 5 s/300 s, RadarMissions 0 s, EventMission 0 s/181 s,
                // SingleCampaign and SingleTutorial 0 s, DeathMatch 5 s/220 s. Any other type
                // keeps the defaults.
                float delay = 5f;
                RTMModel.totalBattleTimeS = RTMModel.configBattleTimeS;

                switch (Heap.currentBattleType) {
                    case BattleType.AsynchronousPvP:
                        AI.instance.CPUInit(99);
                        delay = 5f;
                        RTMModel.totalBattleTimeS = 300f;
                        break;
                    
                    case BattleType.RadarMissions:
                        AI.instance.CPUInit(99);
                        delay = 0f;
                        break;

                    case BattleType.EventMission:
                        AI.instance.CPUInit(99);
                        delay = 0f;
                        RTMModel.totalBattleTimeS = 181f;
                        break;

                    case BattleType.SingleCampaign:
                        var episode = Query.instance.GetCampaignNumber(Heap.currentCampaign);
                        // A per-episode PlayerPrefs marker sends MissionFirstRun only the first
                        // time on this device; EpisodeStart is sent every time.
                        if (string.IsNullOrEmpty(PlayerPrefs.GetString("MissionStart#" + Heap.currentCampaign.episodeName))) {
                            AnaliticsManager.MissionFirstRun(Heap.currentCampaign.episodeName, AnaliticsManager.MissionType.Campaign);
                            PlayerPrefs.SetString("MissionStart#" + Heap.currentCampaign.episodeName, "ok");
                        }
                        AnaliticsManager.EpisodeStart(episode, Heap.currentCampaign.episodeName);
                        delay = 0f;
                        break;
                    case BattleType.SingleTutorial:
                        delay = 0f;
                        break;

                    case BattleType.DeathMatch:
                        delay = 5f;
                        RTMModel.totalBattleTimeS = 220f;
                        break;
                }

                // DelayedStartGame's countdown loop runs only while the state is Idle, so this
                // must be set before the coroutine starts.
                GameControl.gameState = _GameState.Idle;
                StartCoroutine(DelayedStartGame(delay));
                break;

            case _GameMode.Multi:
                ActivatePanels(false);
                
                // The second argument is true for every multiplayer type except DeathMatch.
                PreBattleMenu.Show(Heap.currentBattleType, Heap.currentBattleType != BattleType.DeathMatch);

                // SetTotalTime fills totalBattleTimeM. The DeathMatch branch below separately sets
                // the single-player field totalBattleTimeS to 240.
                SetTotalTime();
                if (Heap.currentBattleType == BattleType.DeathMatch) {
                    AnaliticsManager.StartPVPbattle(AnaliticsManager.PVPBattleType.Deathmatch);
                    AI.instance.CPUInit(99);
                    RTMModel.totalBattleTimeS = 240f;
                

                    // Takes the highest default-unit tier among results whose user ID is above 0,
                    // e.g. tiers 3, 5 and 4 give 5. With no such units it stays 0.
                    List<UnitBattleResult> units = new List<UnitBattleResult>();
                    int maxDefauldUnitTier = 0;
                    foreach (UserBattleResult br in NetworkMenu.BattleResults) {
                        if (br.user.ID > 0) {
                            units.AddRange(br.units);
                        }
                    }
                    foreach (UnitBattleResult un in units) {
                        maxDefauldUnitTier = Query.instance.GetDefaultUnit(un.defaultUnitID).tier > maxDefauldUnitTier
                            ? Query.instance.GetDefaultUnit(un.defaultUnitID).tier
                            : maxDefauldUnitTier;
                    }
                    Heap.MAX_TIER = maxDefauldUnitTier;
                    Debug.Log("Max Tier = " + maxDefauldUnitTier);
                }
                else if (Heap.currentBattleType == BattleType.Tournament) {
                    AnaliticsManager.StartPVPbattle(AnaliticsManager.PVPBattleType.Tournament);
                }
                else if (Heap.currentBattleType == BattleType.AsynchronousPvP) {
                    AnaliticsManager.StartPVPbattle(AnaliticsManager.PVPBattleType.Asynchro);
                    RTMModel.totalBattleTimeS = 300f;
                }

                GameControl.gameState = _GameState.Idle;
                // Multiplayer always counts down from 15 s.
                StartCoroutine(DelayedStartGame(15f));
                break;
        }

    }
	
    /// <summary>
    /// Ticks once a second while the state is Idle and stops early if the state changes. In
    /// multiplayer, losing the room forces delay to 0, which ends the loop after that tick, and
    /// StartGame still runs.
    /// </summary>
    IEnumerator DelayedStartGame(float delay) {
        bool spawned = false;
        int realPlayersCount = Heap.RealPlayersInResultCount();
        if (Heap.isDev)
            Debug.Log("real players cnt:" + realPlayersCount);
        while (delay > 0 && GameControl.gameState == _GameState.Idle) {
            if (Heap.GameMode == _GameMode.Multi && PhotonNetwork.room == null)
                delay = 0;

            // Once every real player is connected, the countdown restarts at 9, and only once.
            // E.g. all join at 12 s left: the label then runs from 9 down to 1 and the game starts
            // about 9 s later. If they never all join, the full 15 s runs out.
            if (!spawned && Heap.GameMode == _GameMode.Multi 
                && RTMModel.GetNetPlayers () >= realPlayersCount)
            {
				Debug.Log("connected players:" + RTMModel.GetNetPlayers() + "/" + realPlayersCount);
                spawned = true;
                delay = 9f;
            }

            timerLabel.text = string.Empty + (int)delay;
            PreBattleMenu.SetTimeLeft((int)delay);
            delay--;
            yield return new WaitForSeconds(1);
        }

        Debug.Log("delayed start game");
        StartGame();

        // Other multiplayer types are not set to Started here; until they are, Update returns
        // before any timer work.
        if (Heap.GameMode != _GameMode.Multi || Heap.currentBattleType == BattleType.AsynchronousPvP)
            GameControl.gameState = _GameState.Started;

        yield break;
    }

    void StartGame() {

        if (Heap.GameMode == _GameMode.Single) {
            if (Heap.currentBattleType == BattleType.DeathMatch && Heap.battleWithBot) {
                AI.instance.RunBot();
                GameControl.gameState = _GameState.Started;
                AI.CanMoveAllyAndEnemy(true);
            }

            // Reference point for the single-player remaining time.
            RTMModel.startBattleTimeS = Time.time;

            if (AI.instance != null) {
                AI.instance.RunAI();           
            }
            else
                Debug.Log("AI.instance is null");

            switch (Heap.currentBattleType) {
                case BattleType.Duel:
                case BattleType.RadarMissions:
                case BattleType.DeathMatch:
                case BattleType.AsynchronousPvP:
                case BattleType.EventMission:
                    AI.instance.RunBot();
                    AI.CanMoveCPU(true);
                    break;
            }

        }
        else if (Heap.GameMode == _GameMode.Multi) {

            // Multiplayer spawns own units, then bots when battleWithBot is set, then network
            // objects.
            BuildManager.SpawnSelectedPlayerUnits();

            if (Heap.battleWithBot) {
                BuildManager.SpawnNetBotUnits();
                AI.instance.RunAI();
                AI.instance.RunBot();
            }

            BuildManager.buildManager.InstantiateNetworkObjects();

            // Photon time is the shared clock. The master client broadcasts the start and this
            // time so other clients compute the same remaining time.
            RTMModel.startBattleTimeM = PhotonNetwork.time;
            if (PhotonNetwork.isMasterClient) {
                NetworkInterface.Instance.SendStartBattle();
                NetworkInterface.Instance.SendBattleTime(RTMModel.startBattleTimeM);
            }

            AI.CanMoveAllyAndEnemy(true);
        }

        ActivatePanels(true);

        PreBattleMenu.Close();

        BuildManager.buildManager.GenerateSceneEvent(TriggerClass.EventCondition.onStartBattle);
        
        // start battle text
        timerLabel.text = string.Empty;
        // No "FIGHT" popup in the tutorial or campaign; the campaign also hides the timer and
        // shows "--:--".
        if (Heap.currentBattleType != BattleType.SingleTutorial && Heap.currentBattleType != BattleType.SingleCampaign) {
            FastPopup.Show(Localization.Get("FIGHT"), string.Empty, null, null, null, 0.5f);
        }
        if (Heap.currentBattleType == BattleType.SingleCampaign) {
            timerPanel.gameObject.SetActive(false);
            timerLabel.text = "--:--";
        } 
        // Unblocking happens last, after panels, menus and popups are in place.
        BlockUITap(false);
    }

    void ActivatePanels(bool show) {
		leftPanel.gameObject.SetActive (show);
        rightPanel.gameObject.SetActive(show);
        bottomPanel.gameObject.SetActive (show);
    }


    void ShowBattleRemainingTimeS() {
        float time = RTMModel.GetBattleRemainingTimeS();
        if (time < 0)
            time = 0;

        // Negative times are clamped to 0. E.g. 125.7 s gives (int)(125.7/60)=2 and 125-120=5,
        // shown as "02:05".
        timerLabel.text = string.Format("{0:00}:{1:00}", (int)(time / 60), (int)(time) - (int)(time / 60) * 60);
    }

    void ShowBattleRemainingTimeM() {
        // A start time of 0 means none has arrived yet, so it is requested; meanwhile the
        // remaining time is computed from that 0.
        if (RTMModel.startBattleTimeM == 0)
            NetworkInterface.Instance.GetStartBattleTime();

        double time = RTMModel.GetBattleRemainingTimeM();
        if (time < 0)
            time = 0;

        timerLabel.text = string.Format("{0:00}:{1:00}", (int)(time / 60), (int)(time) - (int)(time / 60) * 60);
    }

	void TankListChanged() {
		
        // Rebuilds the grid from scratch on each change; a null list leaves it empty.
        UIUtility.ClearUIGridOrTable (tankGrid.transform);

        List<Tank> t = RTMModel.myTanks;
        if (t == null) return;

		for (int i = 0; i < t.Count; i++) {
            Tank tank = t[i];

            // E.g. the tank at index 7 becomes child "tank007" and gets 8 as its 1-based number.
            string nodeName = "tank" + string.Format("{0:000}", i);
            GameObject tankObj = NGUITools.AddChild(tankGrid.gameObject, tankPrefab);
            tankObj.name = nodeName;

            RTMTankRenderer rtRenderer = tankObj.GetComponent<RTMTankRenderer>();
			rtRenderer.SetTank(tank, null, i+1);
		}

		tankGrid.Reposition();
    }

	void SelectedTankChanged() {
		UnitTower ut = RTMModel.selectedTower;
		// If the tower is unchanged, the select-all highlight stays; any change clears it.
		if (selectedTower == ut) {
			return;
		}
		selectedTower = ut;

		btnSelectAllState.Select (false);
	}

	public void SelectAmmo0 () {
		if (selectedTower != null) {
			selectedTower.SetCurrentShell(0);
		}
    }

    public void SelectAmmo1() {
		if (selectedTower != null) {
			selectedTower.SetCurrentShell(1);
		}
    }

    public void BlockUITap(bool block) {
        blockUI.gameObject.SetActive(block);
    }

    public void StartCapture (ControlPoint cp) {
		// Control point ids are zero-based and shown plus one, e.g. id 0 appears as 1.
		AddMessage (string.Format (Localization.Get("tryCaptureByEnemy"), cp.id + 1));
    }

    public void ControlPointCaptured(ControlPoint cp) { //yep, neutral too
		// Any owner other than the local side, neutral included, gets the enemy message.
		if (cp.side == Heap.side) {
			AddMessage (string.Format (Localization.Get("capturedBySelf"), cp.id + 1));
		} else {
			AddMessage (string.Format (Localization.Get("capturedByEnemy"), cp.id + 1));
		}
		UpdateCapturedControlPointsCount ();
		AudioManager.PlaySound(SoundManager.instance.GetCaptureControlPointEffect(), cp.transform.position);
    }

	public void UpdateCapturedControlPointsCount() {
        // Counts from zero on each call; neutral points count for no one.
        RTMModel.myCapturedPoints = 0;
        RTMModel.enemyCapturedPoints = 0;
		
		foreach (var cp in RTMModel.controlPoints) {
			if (cp.side != _PlayerSide.Neutral) {
				if (cp.side == Heap.side) {
					RTMModel.myCapturedPoints ++;
				} else {
					RTMModel.enemyCapturedPoints ++;
				}
			}
		}

        myCapturedLabel.text = string.Empty + RTMModel.myCapturedPoints;
        enemyCapturedLabel.text = string.Empty + RTMModel.enemyCapturedPoints;

		// Loops over the enemy grid's children but indexes both grids, so the own grid needs at
		// least as many children. Child i shows when i is below the count, e.g. 2 points show
		// children 0 and 1.
		for(int i = 0; i < gridEnemyCaptured.transform.childCount; i++) {
			var myChild = gridMyCaptured.transform.GetChild(i);
			myChild.gameObject.SetActive(i < RTMModel.myCapturedPoints);

			var enemyChild = gridEnemyCaptured.transform.GetChild(i);
			enemyChild.gameObject.SetActive(i < RTMModel.enemyCapturedPoints);
		}
    }

    public void AddMessage(string msg) {
        messages.Add(msg);
        // Keeps only the latest three messages, joined by newlines without a trailing one.
        if (messages.Count > MAX_MESSAGES_VISIBLE) {
            messages.RemoveAt(0);
        }

        string messagesText = string.Empty;

        for(int i = 0; i < messages.Count; i++) {
            messagesText += messages[i] + (i < (messages.Count - 1) ? "\n" : string.Empty);
        }

        messagesLabel.text = messagesText;

        messagesPanel.SetActive(true);

        // Resizes the panel to fit the lines. E.g. font 20, spacing 4 and 3 messages give 72, so
        // the bottom anchor sits 72 below the top anchor plus the label's top offset.
        int delta = (messagesLabel.fontSize + messagesLabel.spacingY) * messages.Count;
        UIWidget widget = messagesPanel.GetComponent<UIWidget>();
        widget.bottomAnchor.absolute = widget.topAnchor.absolute + messagesLabel.topAnchor.absolute - delta;

        // Restarting the hide animation means each new message restarts its visible period.
        animation.Stop();
        animation.Play("RTMHideMessages");
    }

	public void ControlPointsCountChanged () {
	
		int myCountPoints = RTMModel.sideAPoints;
		int enemyCountPoints = RTMModel.sideBPoints;
		
		// Side A points count as mine unless the player is on side B, in which case the two are
		// swapped.
		if (Heap.side == _PlayerSide.SideB)
		{
			myCountPoints = RTMModel.sideBPoints;
			enemyCountPoints = RTMModel.sideAPoints;
		}
		
		myPointsLabel.text = myCountPoints.ToString ();
		
		enemyPointsLabel.text = enemyCountPoints.ToString ();

		// Also reveals the panel, even where Awake hid it.
		controlPointsPanel.SetActive (true);
	}

    public void HideMessages() {
        // The next AddMessage starts again from a single line.
        messages.Clear();
        messagesPanel.SetActive(false);
    }

    public void PowerUpListChanged () {
         
        // Rebuilds both the grid and RTMModel.powerUps from Heap.selectedPowerUps.
        UIUtility.ClearUIGridOrTable (powerUpGrid.transform);
         
        RTMModel.powerUps.Clear ();

        GameObject newNode;

        int i = 0;

        foreach (UserItem item in Heap.selectedPowerUps) {
            // Each item is copied into a new UserItem with its amount capped at 4, e.g. 7 becomes
            // 4; the Heap item's amount is not written here.
            UserItem ui = new UserItem ();
            ui.id = item.id;
            ui.userId = item.userId;
            ui.itemId = item.itemId;
            ui.amount = Mathf.Min (item.amount, 4);
            string nodeName = "powerup" + string.Format ("{0:000}", i++);
            newNode = NGUITools.AddChild (powerUpGrid.gameObject, powerUpPrefab);
            newNode.name = nodeName;

            TutorialElement ctrlComponent = newNode.AddComponent<TutorialElement>();
            ctrlComponent.id = "powerUp_" + ui.itemId;

            RTMPowerUpRenderer ptRenderer = newNode.GetComponent<RTMPowerUpRenderer>();
            RTMModel.powerUps.Add (ptRenderer);
            ptRenderer.Set (ui);
        }
        
        // Runs only after the whole renderer list has been rebuilt.
        RTMModel.CheckPowerUps();
        powerUpGrid.Reposition ();
    }

    public void Base2BasePointsUpdate() {
        // The points are recalculated first, so the labels show the new totals.
        RTMModel.Base2BasePointsCalculate();
		
        instance.ControlPointsCountChanged();
	}

	public void SetTotalTime()
	{
		// Both branches set the same values: the configured multiplayer time, or 240 when exactly
		// two players take part. Other battle types leave totalBattleTimeM as it was.
		if (Heap.currentBattleType == BattleType.DeathMatch 
			|| Heap.currentBattleType == BattleType.AsynchronousPvP
			|| Heap.currentBattleType == BattleType.Duel
			) {

            RTMModel.totalBattleTimeM = Heap.multiPlayerBattleTime;

			if (Heap.playerCount == 2){
                RTMModel.totalBattleTimeM = 240;
			}
		}
		else if (Heap.currentBattleType == BattleType.Tournament){

            RTMModel.totalBattleTimeM = Heap.multiPlayerBattleTime;

			if (Heap.playerCount == 2)
			{
                RTMModel.totalBattleTimeM = 240;
			}
		}
	}

    public void UpdateBaseDestroyerReloadBar(_PlayerSide side, double reloadTime, double totalTime) {
        // The local side uses bar A and the own captured label; any other side uses bar B and the
        // enemy label.
        Transform n = Heap.side != side ? baseDestroyerBReloadBar : baseDestroyerAReloadBar;

        var label = Heap.side != side ? enemyCapturedLabel : myCapturedLabel;

        // The reload fraction is clamped to 0..1 as the bar's y scale, e.g. 1.3 becomes 1.
        baseReloadBar.y = Mathf.Clamp((float)reloadTime, 0, 1);
        n.localScale = baseReloadBar;

        // Reuses the captured-count label to show totalTime, truncated to whole units.
        label.text = ((int)totalTime).ToString();
    }

    // methods mono
    void Update() {

        // The dev stats refresh every frame, even before the battle starts.
        if (Heap.isDev)
            SuperAdmin.UpdateRTM();

        if (GameControl.gameState != _GameState.Started)
            return;

        if (Heap.GameMode != _GameMode.Single) {
            if(PhotonNetwork.room !=null)
                ShowBattleRemainingTimeM();

            // The end check runs only while no end status is set and no reconnect pause is active,
            // so it does not fire repeatedly after the game has ended.
            if (RTMModel.GetBattleRemainingTimeM() <= 0  && !NetworkMenu.pauseOnPlayerConnect
                && RTMModel.gameEndStatus == GameEndStatus.None) {

                RTMModel.CheckEndGame(true);
            }
        }
        else if (showSingleTimer) {
            // Single-player battles without showSingleTimer get no timer and no end check here.
            ShowBattleRemainingTimeS();

            if (RTMModel.GetBattleRemainingTimeS() <= 0)
                RTMModel.CheckEndGame(true);
            else if (Heap.currentBattleType == BattleType.EventMission)
                RTMModel.CheckEndGame(false);
        }
    }

}
