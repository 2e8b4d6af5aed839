/*
 * Mission popup for the campaign map, with two modes. One Show overload takes a campaign's rows
 * and shows the first unfinished Easy episode with its progress icons and rewards. The other takes
 * a list of radar missions and an index, shows that mission and draws a pager to step through the
 * list. Both set selectedMission and fuelRequired, which the battle button uses: CanStartBattle
 * checks that a mission is selected and fuel suffices, TryStartBattle may warn about the money
 * limit, and StartBattle downloads the map's bundles before playing.
 */
using UnityEngine;
using System.Collections.Generic;
using Tanks;
using System;
using System.Linq;


public class CampaignMenu : UIMenu
{
    public GameObject itemPrefab;
    public GameObject missionIconPrefab;
    public UILabel labelTitle;

    public UIWidget radarContainer;
    public UIWidget campaignContainer;
    public UIWidget campaignRewardsContainer;
    public UIGrid campaignRewardsGrid;

    public UIWidget rescanButton;
    public UIWidget infoButton;

    public UIWidget campaignIcon;
    public UILabel campaignLabel;

    public UILabel labelMissionDifficulty;
    public UILabel labelMissionDescription;
    public UILabel labelPower;
    public UISprite iconPower;
    public UISprite modeBg;
    public UIGrid rewardsGrid;

    public UITexture mapBg;

    public UILabel labelFuelCost;
    public UIButton battleButton;

    public UIGrid pagerGrid;
    public UISprite pagerElement;

    private const float fxUpdateFrequency = 0.5f;

    /// <summary>
    /// Holds either a Campaign episode or a NewMission; StartBattle and IsLimitExceeded branch on
    /// its runtime type, and null makes the battle button show a warning.
    /// </summary>
    private object selectedMission;
    /// <summary>
    /// Easy episodes with a non-zero number from the selected campaign, in the order of the rows
    /// given to Show.
    /// </summary>
    private List<Campaign> selectedCampaignMissions;
    /// <summary>
    /// First row passed to Show; its rewards are the campaign-wide ones shown in the info panel.
    /// </summary>
    private Campaign selectedCampaign;
    private int fuelRequired;

    private List<NextRadarMissionData> zonesRadarInfo = new List<NextRadarMissionData>();

    /// <summary>
    /// Text color per Difficulty, with VeryEasy and Easy sharing one color; radar SetData indexes
    /// this map directly with the mission's cast difficulty.
    /// </summary>
    private static Dictionary<Difficulty, Color32> colors = new Dictionary<Difficulty, Color32>() {
		{ Difficulty.VeryEasy, new Color32(136, 162, 55,255)}, { Difficulty.Easy, new Color32(136, 162, 55,255)}, {
			Difficulty.Medium,
			new Color32(213, 163, 45,255)
		}, {
			Difficulty.Hard,
			new Color32(212, 86, 86,255)
		}, { Difficulty.VeryHard, new Color32(0, 0, 0,255)}
	};

    /// <summary>
    /// The reward hint currently open, closed before each button action and before another hint
    /// opens.
    /// </summary>
    HintMenu currentMenu = null;

    /// <summary>
    /// Campaign mode: singleCampaign must hold at least one row and at least one Easy episode not
    /// yet completed.
    /// </summary>
    public static CampaignMenu Show(int zoneId, List<Campaign> singleCampaign, int campaignId)
    {
        CampaignMenu instance = CreateWindow();

        instance.Init(() =>
        {
            instance.SetData(zoneId, singleCampaign, campaignId);
        });

        return instance;
    }

    /// <summary>
    /// Radar mode: index selects the entry in radarData, onScan goes to the scan popup and
    /// onNextMission receives the new index after paging.
    /// </summary>
    public static CampaignMenu Show(int index, List<NextRadarMissionData> radarData, System.Action<bool> onScan = null, System.Action<int> onNextMission = null)
    {
        CampaignMenu instance = CreateWindow();

        instance.Init(() =>
        {
            instance.SetData(index, radarData, onScan, onNextMission);
        });

        return instance;
    }

    private static CampaignMenu CreateWindow()
    {
        // Both modes share one prefab; each SetData toggles which containers show.
        var UIwindow = Create<UIRoot, CampaignMenu>("GUI/popups/campaign/CampaignMenu", Vector4.zero, true);
        CampaignMenu instance = UIwindow.GetComponent<CampaignMenu>();

		return instance;
    }

    System.Action<bool> onScan;
    System.Action<int> onNextMission;
	/// <summary>
	/// Position in zonesRadarInfo, highlighted in the pager and passed to PlayRadarMission.
	/// </summary>
	int missionIndex = 0;



    private void SetData(int index, List<NextRadarMissionData> radarData, System.Action<bool> onScan, System.Action<int> onNextMission)
    {
        this.onScan = onScan;
        missionIndex = index;
        zonesRadarInfo = radarData;
        this.onNextMission = onNextMission;

        NewMission mission = zonesRadarInfo[index].newMission;

		// An entry without a mission clears the selection and leaves the rest of the window as it
		// was, so Battle then shows the not-available warning.
		if (mission == null)
		{
			selectedMission = null;
			return;
		}
        
        selectedMission = mission;
        fuelRequired = mission.cost;

        radarContainer.gameObject.SetActive(true);
        campaignContainer.gameObject.SetActive(false);

        rescanButton.gameObject.SetActive(true);
        infoButton.gameObject.SetActive(false);

        campaignIcon.gameObject.SetActive(false);

        Difficulty diff = (Difficulty)mission.difficulty;
		// Difficulty value 3 selects the first background color; every other value uses the
		// second.
		bool isHardMission = mission.difficulty == 3;

        modeBg.color = isHardMission ? new Color32(79, 24, 24, 255) : new Color32(45, 47, 35, 255);

        // The mission type picks the title format and the localized mission name fills it, e.g.
        // type 2 uses the key campaignMenu.labelMissionType2.
        labelTitle.text = string.Format(Localization.Get(string.Format("campaignMenu.labelMissionType{0}", mission.type)), Localization.Get("campaignMenu.labelMissionTitle_" + mission.name));
        labelMissionDifficulty.text = "/" + Localization.Get("campaignMenu.difficult." + diff) + "/";
        labelMissionDifficulty.color = colors[diff];
        labelMissionDescription.text = Localization.Get(mission.name + ".objective");
        // Power is hidden in radar mode; campaign mode shows it.
        labelPower.gameObject.SetActive(false);
        iconPower.gameObject.SetActive(false);

        labelFuelCost.text = mission.cost.ToString();

        AddMissionRewards(mission.GetRewards(), rewardsGrid);

        DrawPager();
    }

    /// <summary>
    /// Rebuilds one pager dot per radar entry and tints the dot at missionIndex; it runs on each
    /// radar SetData, so the highlight moves when paging.
    /// </summary>
    private void DrawPager()
    {
		UIUtility.ClearUIGridOrTable(pagerGrid.transform);
        for (int i = 0; i < zonesRadarInfo.Count; i++)
        {
            var go = NGUITools.AddChild(pagerGrid.gameObject, pagerElement.gameObject);
            go.gameObject.SetActive(true);
        }

        pagerGrid.transform.GetChild(missionIndex).GetComponent<UISprite>().color = new Color32(214, 169, 62, 255);
        pagerGrid.Reposition();
    }

    private void SetData(int zoneId, List<Campaign> singleCampaign, int campaignId)
    {
        radarContainer.gameObject.SetActive(false);
        campaignContainer.gameObject.SetActive(true);

        rescanButton.gameObject.SetActive(false);
        infoButton.gameObject.SetActive(true);

        campaignRewardsContainer.gameObject.SetActive(false);

        campaignIcon.gameObject.SetActive(true);
        

        // Row 0 supplies the campaign number and the campaign-wide rewards.
        selectedCampaign = singleCampaign[0];

        selectedCampaignMissions = singleCampaign.FindAll(c => c.episode != 0 && c.difficulty == ServerDifficulty.Easy);

        Campaign mission = null;
        int missionNum = 0;

        // Takes the first episode not completed on Easy; missionNum is its list position, so the
        // title reads one higher, e.g. position 2 shows mission 3.
        for (int j = 0; j < selectedCampaignMissions.Count; j++)
        {
            Campaign missionEpisode = selectedCampaignMissions[j];

            if (Query.instance.IsCampaignEpisodeCompletedByDifficulty(missionEpisode.campaign, missionEpisode.episode, ServerDifficulty.Easy))
                continue;

            selectedMission = missionEpisode;
            mission = missionEpisode;
            missionNum = j;

            break;
        }
        fuelRequired = mission.fuelCost;

		campaignLabel.text = selectedCampaign.campaign.ToString ();

		ServerDifficulty diff = Query.instance.GetMissionDiffiuculty (mission.unitPower);

		labelTitle.text = string.Format (Localization.Get ("campaignMenu.labelMisionParam"), missionNum + 1);
        labelMissionDifficulty.text =  Localization.Get ("campaignMenu.difficult." + diff);
        labelMissionDescription.text = Localization.Get(mission.episodeName + ".objective");
        labelPower.text = mission.unitPower.ToString();
        labelPower.gameObject.SetActive(true);
        iconPower.gameObject.SetActive(true);

        labelFuelCost.text = fuelRequired.ToString();

        AddCampaignMissionsProgress();

        // The mission grid is padded to five items with empty ones; the campaign grid shows only
        // rewards with a positive amount.
        AddCampaignRewards(mission, rewardsGrid, true);
        AddCampaignRewards(selectedCampaign, campaignRewardsGrid); 
    }

    /// <summary>
    /// Places one icon per episode: x spreads episode numbers evenly from -500 to 500, e.g. with 5
    /// episodes, 1000/4 = 250 and episode 3 sits at 250*2-500 = 0. The y offset is drawn once per
    /// campaign and episode from -80 up to 39, then kept in PlayerPrefs so icons stay in place
    /// between openings.
    /// </summary>
    private void AddCampaignMissionsProgress()
    {
        int iconRandomHeight;

		bool needSave = false;

        int missionNum = 0;
        foreach (var mission in selectedCampaignMissions)
        {
            MissionRenderer missionIcon = CreateMissionIcon();

            if (PlayerPrefs.HasKey("campaignIconsNew" + selectedCampaign.campaign + "_" + mission.episode))
            {
                iconRandomHeight = PlayerPrefs.GetInt("campaignIconsNew" + selectedCampaign.campaign + "_" + mission.episode);
            }
            else
            {
                iconRandomHeight = UnityEngine.Random.Range(-80, 40);
                PlayerPrefs.SetInt("campaignIconsNew" + selectedCampaign.campaign + "_" + mission.episode, iconRandomHeight);
				needSave = true;
            }

            missionIcon.transform.localPosition = new Vector3((1000 / (selectedCampaignMissions.Count - 1))*(mission.episode-1) - 500, iconRandomHeight, 0);

            // Flags the selected episode, episodes numbered below it, and the episode whose number
            // equals the list count.
            missionIcon.SetCampaignState((selectedMission as Campaign).episode == mission.episode, (selectedMission as Campaign).episode > mission.episode, mission.episode == selectedCampaignMissions.Count);
            missionNum = mission.episode;
        }

		// PlayerPrefs are written to disk only when a new height was stored.
		if (needSave) {
			PlayerPrefs.Save ();
		}

        campaignRewardsContainer.parent.gameObject.BringForwardInParent(campaignRewardsContainer.gameObject);
    }

    private MissionRenderer CreateMissionIcon()
    {
        GameObject missionObject = NGUITools.AddChild(mapBg.gameObject, missionIconPrefab);
        MissionRenderer missionRenderer = missionObject.GetComponent<MissionRenderer>();

        mapBg.gameObject.BringForwardInParent(missionRenderer.gameObject);

        return missionRenderer;
    }

    /// <summary>
    /// Closes any open hint, then starts only if a mission is selected and fuel suffices.
    /// </summary>
    public void OnBtnClickBattle()
    {
        if (currentMenu != null)
            currentMenu.Close();
        
        if (!CanStartBattle())
            return;

        TryStartBattle();
    }

    /// <summary>
    /// Toggles the campaign rewards panel, which campaign SetData starts hidden.
    /// </summary>
    public void OnBtnClickInfo()
    {
        campaignRewardsContainer.gameObject.SetActive(!campaignRewardsContainer.gameObject.activeSelf);
    }

    /// <summary>
    /// Opens the scan popup with the stored onScan and closes this window.
    /// </summary>
    public void OnBtnClickRescan()
    {
        if (currentMenu != null)
            currentMenu.Close();

		RadarScanPopup.Show(onScan);
        Close();
    }

    /// <summary>
    /// Advances missionIndex with wrap-around, e.g. 3 entries at index 2 go to 0, refreshes the
    /// window and reports the new index; with no entries it opens the scan popup instead.
    /// </summary>
    public void OnBtnClickNextMission()
    {
        if (currentMenu != null)
            currentMenu.Close();

		if (zonesRadarInfo == null || zonesRadarInfo.Count == 0)
        {
            RadarScanPopup.Show(onScan);
            return;
        }

        NextRadarMissionData radarInfo = zonesRadarInfo[missionIndex];

        missionIndex++;

        if (missionIndex >= zonesRadarInfo.Count)
            missionIndex = 0;

        SetData(missionIndex, zonesRadarInfo, onScan, onNextMission);
        onNextMission(missionIndex);
    }

	/// <summary>
	/// Always fills five slots: the first five bonuses, then empty items; bonuses past the fifth
	/// are not shown.
	/// </summary>
	private void AddMissionRewards(List<Bonus> bonuses, UIGrid grid)
	{
		UIUtility.ClearUIGridOrTable(grid.transform);
		for (int i = 0; i < 5; i++)
		{
			if (bonuses.Count > i)
			{
				AddReward(grid, bonuses[i].type, bonuses[i].num, bonuses[i].item);
			}
			else
			{
				AddReward(grid, BonusType.None, 0, 0);
			}
			
		}
		
		grid.Reposition();
		
	}
	
    /// <summary>
    /// With addEmpty each of the three rewards yields an item or an empty one, plus two empties,
    /// giving five items.
    /// </summary>
    private void AddCampaignRewards(Campaign campaign, UIGrid grid, bool addEmpty = false)
    {
        UIUtility.ClearUIGridOrTable(grid.transform);
        if (campaign.reward1Num > 0)
        {
            AddReward(grid, campaign.reward1, campaign.reward1Num, campaign.reward1Item);
        }
        else if (addEmpty)
        {
            AddReward(grid, BonusType.None, 0, 0);
        }

        if (campaign.reward2Num > 0)
        {
            AddReward(grid, campaign.reward2, campaign.reward2Num, campaign.reward2Item);
        }
        else if (addEmpty)
        {
            AddReward(grid, BonusType.None, 0, 0);
        }

        if (campaign.reward3Num > 0)
        {
            AddReward(grid, campaign.reward3, campaign.reward3Num, campaign.reward3Item);
        }
        else if (addEmpty)
        {
            AddReward(grid, BonusType.None, 0, 0);
        }

        if (addEmpty)
        {
            AddReward(grid, BonusType.None, 0, 0);
            AddReward(grid, BonusType.None, 0, 0);
        }

        grid.Reposition();
    }

    /// <summary>
    /// Creates a reward item at double scale; empty slots get no click handler, while filled ones
    /// open a hint keyed by the bonus type's name, closing any hint already open.
    /// </summary>
    private void AddReward(UIGrid uiGridForBonus, BonusType bonusType, int amount, int rewardItem)
    {
        var go = NGUITools.AddChild(uiGridForBonus.gameObject, itemPrefab);
        ItemRenderer itemRenderer = go.GetComponent<ItemRenderer>();

        itemRenderer.SetData(bonusType, rewardItem, amount, null);
		itemRenderer.SetSelectable (false);

		NGUIToolsExt.BringForwardInParent (uiGridForBonus.gameObject, go.gameObject);
        go.transform.localScale = new Vector3(2f, 2f, 2f);

        if (bonusType == BonusType.None)
            return;
		
		UIEventListener.Get(itemRenderer.gameObject).onClick = (e) =>
		{
			if (currentMenu != null)
				currentMenu.Close();

			currentMenu = HintMenu.Show(e, Localization.Get(bonusType.ToString() + "HintTitle"), Localization.Get(bonusType.ToString() + "Hint"), null, 2f, 260, 0.5f);
		};


        return;
    }

    /// <summary>
    /// Episodes numbered below the episode count check their own rewards; the episode numbered at
    /// the count checks its money together with the campaign's money. Other types return false.
    /// </summary>
    private bool IsLimitExceeded(object mission)
    {
        if (mission is Campaign)
        {
            if (((Campaign) mission).episode < selectedCampaignMissions.Count)
                return IsLimitExceeded((Campaign) mission);
            return IsCampaignTotalLimitExceeded();
        }
        if (mission is NewMission)
            return IsLimitExceeded((NewMission) mission);
        return false;
    }

    private bool IsLimitExceeded(Campaign mission)
    {
        return IsSingleLimitExceeded(mission.reward1, mission.reward1Num)
               || IsSingleLimitExceeded(mission.reward2, mission.reward2Num)
               || IsSingleLimitExceeded(mission.reward3, mission.reward3Num);
    }

    private bool IsLimitExceeded(NewMission mission)
    {
        List<Bonus> rewards = mission.GetRewards();
        foreach (var reward in rewards)
        {
            if (IsSingleLimitExceeded(reward.type, reward.num))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Only money has a limit here, e.g. 900 held plus a 200 reward against a limit of 1000 exceeds
    /// it; zero or negative amounts never exceed.
    /// </summary>
    private bool IsSingleLimitExceeded(BonusType type, int amount)
    {
        if (amount <= 0)
            return false;

        switch (type)
        {
            case BonusType.Money:
                return Query.instance.CurrentUser.GetMoney() + amount > Query.instance.LimitMoney;
        }
        return false;
    }

    /// <summary>
    /// Sums every money reward from the campaign row and the selected episode and checks the total
    /// once, so two rewards that each fit can still exceed together.
    /// </summary>
    private bool IsCampaignTotalLimitExceeded()
    {
        Campaign mission = (Campaign)selectedMission;

        int amount = 0;
        if (selectedCampaign.reward1 == BonusType.Money)
            amount += selectedCampaign.reward1Num;
        if (selectedCampaign.reward2 == BonusType.Money)
            amount += selectedCampaign.reward2Num;
        if (selectedCampaign.reward3 == BonusType.Money)
            amount += selectedCampaign.reward3Num;

        if (mission.reward1 == BonusType.Money)
            amount += mission.reward1Num;
        if (mission.reward2 == BonusType.Money)
            amount += mission.reward2Num;
        if (mission.reward3 == BonusType.Money)
            amount += mission.reward3Num;

        if (IsSingleLimitExceeded(BonusType.Money, amount))
            return true;

        return false;
    }

    /// <summary>
    /// The map's bundles are loaded first; only on completion is the action screen hidden and the
    /// mission started.
    /// </summary>
    private void StartRadarMission(int index, NewMission mission)
    {
		DownloadBundlesForMap(mission.map, () => {

			ActionScreen.Hide ();
			MainScreen.instance.PlayRadarMission (index, mission);

		});
    }

    private void StartCampaign(Campaign campaign)
    {
		// Campaign episodes use their episode name as the map key for bundles and play.
		DownloadBundlesForMap(campaign.episodeName, () => {
			
			ActionScreen.Hide ();
			MainScreen.instance.PlayCampaign(campaign, campaign.episodeName);
			
		});
    }
	 
	public void DownloadBundlesForMap(string map, Action onComplete) {

		DLCManager.instance.LoadForMap(map, ActionScreen.ShowDownload(), onComplete);
	}

    private bool CanStartBattle()
    {
        if (selectedMission == null)
        {
            DialogScreen.ShowInfo(Localization.Get("campaignMenu.labelWarningMissionNotAvailable"));
            return false;
        }

        // Fuel is read from headquarters; too little opens the refill popup instead of starting.
        if (Query.instance.GetFuel(BuildingType.HeadQuarters) < fuelRequired)
        {
            FillFuelPopup.Show();
            return false;
        }

        return true;
    }

    private void TryStartBattle()
    {
        // When a reward would pass the limit, a dialog offers going to the main screen or starting
        // the battle anyway.
        if (IsLimitExceeded(selectedMission))
        {
            var title = Localization.Get("fullStoragePopup.title");
            var desc = Localization.Get("fullStoragePopup.desc");
            var notFullReward = Localization.Get("fullStoragePopup.notFullReward");
            var toBase = Localization.Get("fullStoragePopup.toBase");
            var toBattle = Localization.Get("fullStoragePopup.toBattle");

            MissionResourceLimitDialog.Show(title, desc, notFullReward, toBase, toBattle, () =>
            {
                MainScreen.instance.ShowMain();
            }, () =>
            {
                StartBattle();
            });

        }
        else
        {
            StartBattle();
        }
    }

    /// <summary>
    /// Dispatches on the selected mission's type; radar missions also pass missionIndex.
    /// </summary>
    void StartBattle() {
        if (selectedMission is Campaign)
            StartCampaign((Campaign) selectedMission);
        else
            StartRadarMission(missionIndex, (NewMission) selectedMission);
    }
}
