/*
 * Provides an in-game admin window whose buttons mostly flip flags on SuperAdmin or call its test
 * actions, such as starting practice, tutorials, events or campaign missions. The instance
 * property creates the window lazily. Show picks the panel to display from the current scene and
 * menu state, then refreshes the on/off labels from the SuperAdmin flags. During battle the window
 * shows unit and enemy stats pushed in through UpdateStats, and it can attach Photon lag and stats
 * GUIs. It can also list shop tanks for purchase. SuperAdmin.windowVisible is kept in step with
 * showing, hiding and destroying the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks;
using UnityEngine;

public class AdminWindow : MonoBehaviour
{
	private static AdminWindow _instance;
    private PhotonLagSimulationGui photonLag;
    private PhotonStatsGui photonStats;

	public GameObject menuPanel;
	public GameObject rtmPanel;
	public GameObject loginPanel;
	public GameObject awaitingPanel;
	public GameObject buyTankPanel;
	
	public UILabel showStatsLabel;
	public UILabel modeX1Label;
	public UILabel modeX2Label;
	public UILabel photonStatsLabel;
	public UILabel showLogLabel;
	public UILabel showResultsLabel;
	
	public GameObject menuContainer;
	public GameObject rtmContainer;
	
	public GameObject unitStats;
	public GameObject enemyStats;
	
	public UILabel unitStatsText;
	public UILabel enemyStatsText;
	public UIButton saveSelectedUnitsButton;

	public UILabel photonPlayerStatsText;
	
	/// <summary>
	/// Returns the window already in the scene if there is one. Otherwise it instantiates the
	/// prefab under the first UIRoot found and starts it with both containers hidden and the
	/// save-units button disabled.
	/// </summary>
	public static AdminWindow instance
	{
		get
		{
			if(_instance == null)
			{
				_instance =  FindObjectOfType(typeof(AdminWindow)) as AdminWindow;
				
				if(_instance == null)
				{
					var prefab = Resources.Load("GUI/popups/AdminWindow") as GameObject;
					var uiRoot = FindObjectOfType(typeof(UIRoot)) as UIRoot;
					
					var windowObject = NGUITools.AddChild(uiRoot.gameObject, prefab);

					_instance = windowObject.GetComponent<AdminWindow>();
					_instance.menuContainer.SetActive(false);
					_instance.rtmContainer.SetActive(false);
					_instance.saveSelectedUnitsButton.isEnabled = false;
				}
			}

			return _instance;
		}
	}

	public GameObject tankPrefab;
	public UIScrollView tankScroll;
	public UIGrid tankGrid;
    public UIInput missionID;
    public UILabel mapName;
	
	void Awake()
	{
        
	}

	void Update()
	{ 
		if (Input.GetKeyUp (KeyCode.Escape)) {
			Hide();
		}
	}
	 
	public void Hide()
	{ 
		Tanks.SuperAdmin.windowVisible = false;
		this.menuContainer.SetActive(false);
	}

	public static void Show()
	{ 
		AdminWindow.instance._Show ();
	}
	
	private void _Show()
	{ 
		// Panel choice: the login scene shows the login panel, a battle shows the RTM panel, and
		// waiting for a network game as master client shows the awaiting panel. The main menu
		// panel appears only when none of these hold.
		bool login = Application.loadedLevelName == "LoginScene";
		bool rtm = Heap.menu == Tanks._Menu.Battle;
		bool awaiting = Heap.menu == Tanks._Menu.NetworkAwait && PhotonNetwork.isMasterClient;
		
		Tanks.SuperAdmin.windowVisible = true;
		this.menuPanel.SetActive(!rtm && !awaiting && !login);
		this.rtmPanel.SetActive(rtm);
		this.loginPanel.SetActive(login);
		this.awaitingPanel.SetActive(awaiting);

        if (rtm)
        {
            this.mapName.text = Heap.currentMapName;
        }
        
        UpdateLabels();
		this.menuContainer.SetActive(true);
	}
	
	public static void ShowStats()
	{
		AdminWindow.instance.rtmContainer.SetActive(true);

		// The Photon player stats text is visible only in multiplayer games.
		AdminWindow.instance.photonPlayerStatsText.gameObject.SetActive(Heap.GameMode == Tanks._GameMode.Multi);
	}

	private void UpdateLabels()
	{
		this.showStatsLabel.text = !Tanks.SuperAdmin.showStats ? "off" : "on";
		this.modeX1Label.text = !Tanks.SuperAdmin.x1select ? "off" : "on";
		this.modeX2Label.text = !Tanks.SuperAdmin.x2select ? "off" : "on";
        this.photonStatsLabel.text = !Tanks.SuperAdmin.show_photon_stats ? "off" : "on";
        this.showLogLabel.text = !Tanks.SuperAdmin.show_log ? "off" : "on";
        this.showResultsLabel.text = !Tanks.SuperAdmin.show_results ? "off" : "on";
        // The mission field falls back to "c01_m01_e" when PlayerPrefs holds no stored admin map
        // name.
        missionID.value = PlayerPrefs.GetString("admin_map_name", "c01_m01_e");
	}

	/// <summary>
	/// Empty unit text hides both stat blocks, and the enemy block is shown only when both unit and
	/// target text are non-empty. The Photon text is updated only in multiplayer, so otherwise it
	/// keeps its last value.
	/// </summary>
	public void UpdateStats(string unit, string target, string photonPlayer)
	{
		if (Tanks.Heap.GameMode == Tanks._GameMode.Multi)
		{
			this.photonPlayerStatsText.text = photonPlayer;
		}
		
		if (unit == string.Empty) {
			this.unitStats.SetActive (false);
			this.enemyStats.SetActive (false);
		} else {
			this.unitStats.SetActive (true);
			this.unitStatsText.text = unit;
			
			if(target == string.Empty)
			{
				this.enemyStats.SetActive (false);
			}
			else
			{
				this.enemyStatsText.text = target;
				this.enemyStats.SetActive (true);
			}
		}
	}

	public void PracticeClick()
	{ 
		Tanks.SuperAdmin.PlayPractice ();
	}

	public void CloseClick()
	{
		Hide ();
	}

	public void TutorClick()
	{
		Tanks.SuperAdmin.PlayTutorial ();
	}

	public void SwitchStatsClick()
	{ 
		Tanks.SuperAdmin.showStats = !Tanks.SuperAdmin.showStats;
		
		UpdateLabels ();
		
		// Outside battle, the flag and label change but the stats container is left as it is.
		if (Tanks.Heap.menu == Tanks._Menu.Battle) {
			rtmContainer.SetActive(Tanks.SuperAdmin.showStats);
		}
	}

	public void SaveSelectedUnits()
	{
		Tanks.SuperAdmin.SaveSelectedUnits();
	}

	public void ExitMenuClick()
	{
		Tanks.SuperAdmin.ExitMenu ();
	}

	public void RestartClick()
	{
		Tanks.SuperAdmin.Restart ();
	}

	/// <summary>
	/// Each DevN button selects test device N through SuperAdmin and then triggers the login button
	/// handler of the LoginNew object found in the scene.
	/// </summary>
	public void Dev1Click()
	{
		Tanks.SuperAdmin.TestDeviceUse ("1");
		LoginClick ();
	}

	public void Dev2Click()
	{
		Tanks.SuperAdmin.TestDeviceUse ("2");
		LoginClick ();
	}
	
	public void Dev3Click()
	{
		Tanks.SuperAdmin.TestDeviceUse ("3");
		LoginClick ();
	}

	public void Dev4Click()
	{
		Tanks.SuperAdmin.TestDeviceUse ("4");
		LoginClick ();
	}

	private void LoginClick()
	{
		var loginNew = FindObjectOfType<LoginNew> ();

		loginNew.OnBtnClickLogin ();
	}

	public void ModeX1Click()
	{
		// The X1 and X2 modes are exclusive: switching one on switches the other off, while
		// switching one off leaves the other unchanged.
		Tanks.SuperAdmin.x1select = !Tanks.SuperAdmin.x1select;
		
		if (Tanks.SuperAdmin.x1select) {
			Tanks.SuperAdmin.x2select = false;
		}

		UpdateLabels ();
	}

	public void ModeX2Click()
	{
		Tanks.SuperAdmin.x2select = !Tanks.SuperAdmin.x2select;
		
		if (Tanks.SuperAdmin.x2select) {
			Tanks.SuperAdmin.x1select = false;
		}
		
		UpdateLabels ();
	}
	
	public void SettingsClick()
	{
		Tanks.SuperAdmin.ShowSetting ();
	}
	
	public void WithBotClick()
	{
        Tanks.SuperAdmin.ForceBattleWithBot();
	}

	public void PhotonDisconnectClick()
	{
        Tanks.SuperAdmin.PhotonDisconnect();
	}
	
	public void OnBtnClickShowPhotonStats ()
	{
        Tanks.SuperAdmin.show_photon_stats = !Tanks.SuperAdmin.show_photon_stats;
        AddPhotonGuiOnStartIfEnabled();
        UpdateLabels();
	}

    public void AddPhotonGuiOnStartIfEnabled()
    {
        // Acts only in battle or while awaiting a network game; elsewhere the button changes just
        // the flag and its label. The two Photon GUI components are added once, on first use, and
        // after that are only enabled or disabled to match the flag.
        if (Tanks.Heap.menu == Tanks._Menu.Battle || Tanks.Heap.menu == Tanks._Menu.NetworkAwait)
        {

            if (photonLag == null)
            {
                this.gameObject.AddComponent<PhotonLagSimulationGui>();
                this.gameObject.AddComponent<PhotonStatsGui>();
                photonLag = this.gameObject.GetComponent<PhotonLagSimulationGui>();
                photonStats = this.gameObject.GetComponent<PhotonStatsGui>();
            }

            photonLag.enabled = SuperAdmin.show_photon_stats;
            photonStats.enabled = SuperAdmin.show_photon_stats;
        }
    }

    public void OnBtnClickShowLog()
    {
        Tanks.SuperAdmin.show_log = !Tanks.SuperAdmin.show_log;
        UpdateLabels();
    }
	
	public void OnBtnGodModeClick			()
	{
		Tanks.Heap.isGod = true;
        Tanks.SuperAdmin.PauseOff();
	}

	public void BreakCooldownAllPowerUpsClick()
	{
		Tanks.SuperAdmin.BreakCooldownAllPowerUps();
	}

	public void ScheduleNotificationSiletClick()
	{
	}
  
	public void ScheduleNotificationClick()
	{
	}

	public void CancelAllNotificationsClick()
	{
	}

	public void CancelLastNotificationClick()
	{
        AN_PoupsProxy.showMessage("aaa", "bbb", AndroidDialogTheme.ThemeDeviceDefaultDark);
	}

    public void RegDeviceForPushNotificationsClick()
    {
        GoogleCloudMessageService.Instance.RgisterDevice( );
    }

    public void ShowNotificationBannerClick()
    {
    }
	void OnDestroy()
	{
        // Keeps SuperAdmin.windowVisible false when the window is destroyed while open, not only
        // when it is hidden.
        Tanks.SuperAdmin.windowVisible = false;
	}

    public void OnBtnClickShowResults()
    {
        Tanks.SuperAdmin.show_results = !Tanks.SuperAdmin.show_results;
        UpdateLabels();
    }


   

	public void OnBtnClickPlayEvent()
	{
		Debug.Log ( "OnBtnClickPlayEvent!" );
		Tanks.SuperAdmin.PlayEvent();
	}  

	public void OnBtnClickStartTournament()
	{
		Debug.Log ( "OnBtnClickStartTournament!" );
		Tanks.SuperAdmin.StartTournament();
	} 

	public void OnBtnClickPlayTournament()
	{
		Debug.Log ( "OnBtnClickPlayTournament!" );

	}
	void OnGUI()
	{
		// Runs on every GUI pass, so results are drawn only while Heap.isDev, the battle menu and
		// show_results all hold at once.
		if ( Heap.isDev && Heap.menu == _Menu.Battle && SuperAdmin.show_results )
		{
			SuperAdmin.TestShowResults();
		}
	}

	public void OnBuyTankClick()
	{
		this.buyTankPanel.SetActive (true);
		
		UIUtility.ClearUIGridOrTable( this.tankGrid.transform );
		
		// Lists only shop tanks with an id above 199, in ascending order of power; the new list is
		// a copy, so Query.instance.shopTanks is left untouched.
		var shopTanks = new List<DefaultUnit>( Query.instance.shopTanks ).FindAll( o => o.id > 199 ).OrderBy( o => o.power ).ToList();
		
		
        for (int i = 0; i < shopTanks.Count; i++)
        {
            // create the unit
            GameObject renderer = (GameObject)NGUITools.AddChild(this.tankGrid.gameObject, this.tankPrefab);
            // Zero-padded names such as "tank000" and "tank007" keep text order the same as
            // creation order.
            renderer.name = "tank" + String.Format("{0:000}", i);
            HangarTankRenderer render = renderer.GetComponent<HangarTankRenderer>();
            render.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

            // create new hangar unit to hold the unit
            HangarUnit hangarUnit = new HangarUnit();

            // fill in the necessary properties incase any code wants to process them
            hangarUnit.unit = shopTanks[i];
            hangarUnit.power = shopTanks[i].power;

            // Clicking a tile buys its unit. The first callback passed to BuyTank shows the wait
            // screen. The second hides it and pops up the localized string for the key it
            // receives, or "success" when that key is null.
            render.SetTank(hangarUnit, (h) =>
            {
                // buy the unit
                Query.instance.BuyTank(h.unit, () =>
                    {
                        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
                    }, (str) =>
                    {
                        ActionScreen.Hide();

                        FastPopup.Show(str != null ? Localization.Get(str) : "success");

                    });
            });
        }
		
		// Reposition runs once, after all tiles are added, so the grid lays them out together.
		this.tankGrid.Reposition();
	}

	public void OnBuyTankCloseClick()
	{
		this.buyTankPanel.SetActive (false);
	}

	public void OnPVP3Click()
	{
		Tanks.SuperAdmin.PlayPVP3();
	}
    public void OnTest1Click()
    {
        Tanks.SuperAdmin.Test1();
    }
    public void OnTest2Click()
    {
        Tanks.SuperAdmin.Test2();
    }
    public void OnTest3Click()
    {
        Tanks.SuperAdmin.Test3();
    }
    public void OnTest4Click()
    {
        Tanks.SuperAdmin.PlayCampaign(missionID.value);
    }
    public void OnHideRTMClick()
    {
        Tanks.SuperAdmin.HideRTM();
    }

    public void OnPauseClick()
    {
        Tanks.SuperAdmin.PauseOff();
    }

    public void OnAttackBaseClick()
    {
        Tanks.SuperAdmin.PlayAttackOnBase();
    }

    public void ClickShowAchievement()
    {
        GooglePlayManager.Instance.ShowAchievementsUI();
    }

    public void ClickShowLeaderboard()
    {
        GooglePlayManager.Instance.ShowLeaderBoardsUI();
    }




}
