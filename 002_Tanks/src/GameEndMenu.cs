/*
 * Shows the post-battle popup. Show instantiates it and passes SetData to Init. SetData plays the
 * result sound, loads textures, chooses colours, texts and visible buttons from the end status and
 * battle type, and stores the fuel cost of a retry. OnBtnClickRetry checks and spends fuel before
 * restarting the scene. Exit either calls the caller's callback or moves to the start, login or
 * network flow, depending on game mode. DelayedClick acts as Back only after a delay from opening
 * has passed, and OnDestroy clears the texture references.
 */
using UnityEngine;
using System;
using Tanks;

public class GameEndMenu : UIMenu
{
    /// <summary>
    /// Compared against differences between Query.GetTimeNow readings, so it is in whatever unit
    /// that clock returns.
    /// </summary>
    private const int DelayUntilClicksAllowed = 2000;
    /// <summary>
    /// Alpha given to the bottom fire icon when the repositioned grid lists more than one child.
    /// </summary>
    private const float BottomFireIconAlpha = 0.3f;

    public GameObject controlPointsContainer;
    public GameObject multiPlayerContainer;
    public GameObject hintContainer;
    public GameObject fireContainer;
    public GameObject redGridContainer;

    public GameObject btnRetry;
    public GameObject btnBack;
    public GameObject btnClaimRewards;

    public UITexture fireIconTop;
    public UITexture fireIconBottom;
    public UITexture redYellowGridIconTop;
    public UITexture redYellowGridIconBottom;
    public UITexture earnMoreMoneyIcon;

    public UIGrid grid;
    public UILabel labelBattleStatus;
    public UILabel labelMissionStatus;
    public UILabel labelMissionType;
    public UILabel labelFuelCost;
    public UILabel labelMyControlPoints;
    public UILabel labelEnemyControlPoints;
    public UILabel labelHint;
    public UISprite lineTop;
    public UISprite lineBottom;

    public Color colorLabelDefault;
    public Color colorLabelVictory;
    public Color colorBgDefault;
    public Color colorBgVictory;

    /// <summary>
    /// Optional callback from Show; when set, Exit calls it instead of choosing a scene itself.
    /// </summary>
    private Action onComplete;
    /// <summary>
    /// Set by SetData from the current campaign or mission and checked against headquarters fuel in
    /// OnBtnClickRetry; it is 0 for battle types with no cost case.
    /// </summary>
    private int fuelCost;

    /// <summary>
    /// Start of the click delay, taken in Show right after Init.
    /// </summary>
    private double time;

    public static GameEndMenu Show(Action onComplete = null)
    {
        // Instantiates the prefab under UIRoot, stores the callback and records the open time, so
        // the delay starts once the data is set.
        GameObject menu = Create<UIRoot, GameEndMenu>("GUI/popups/gameEnd/GameEndMenu", Vector4.zero, false);
        GameEndMenu condition = menu.GetComponent<GameEndMenu>();
        condition.onComplete = onComplete;

        condition.Init(condition.SetData);
        condition.time = Query.GetTimeNow();

        return condition;
    }

    public void DelayedClick()
    {
        // For example, if the menu opened at 10000, a call at 11500 does nothing, while a call at
        // 12000 or later acts like Back.
        if (time + DelayUntilClicksAllowed <= Query.GetTimeNow())
        {
            OnBtnClickBack();
        }
    }

    public void OnBtnClickRetry()
    {
        Debug.Log("OnBtnClickRetry!");

        // Fuel is checked and spent only for single-player campaign, radar and asynchronous PvP
        // battles; every other case restarts without a fuel check.
        if (Heap.GameMode == _GameMode.Single)
        {
            if (Heap.currentBattleType == BattleType.SingleCampaign || 
                Heap.currentBattleType == BattleType.RadarMissions ||
                Heap.currentBattleType == BattleType.AsynchronousPvP)
            {
                // If there is not enough fuel, show the message and stay on this menu without
                // restarting.
                if (Query.instance.GetFuel(BuildingType.HeadQuarters) < this.fuelCost)
                {
                    DialogScreen.ShowInfo(Localization.Get("campaignMenu.labelNotEnoughFuel"), null, null, null, null);
                    return;
                }

                // The spend request uses the cost from the same source SetData used. The restart
                // below goes ahead without waiting for its callbacks, which only log or show an
                // error dialog.
                switch (Heap.currentBattleType)
                {
                    case BattleType.SingleCampaign:
                        RadarService.Instance.SpendFuel(Heap.currentCampaign.fuelCost, null, (requestResult) => { Debug.Log(requestResult.ErrorKey); }, (error) =>
                        { DialogScreen.ShowInfo(Localization.Get(error.ErrorKey), null, null, null, null); }, null);
                        break;
                    case BattleType.RadarMissions:
                    case BattleType.AsynchronousPvP:
                        RadarService.Instance.SpendFuel(Heap.currentNewMission.cost, null, (requestResult) => { Debug.Log(requestResult.ErrorKey); }, (error) =>
                        { DialogScreen.ShowInfo(Localization.Get(error.ErrorKey), null, null, null, null); }, null);
                        break;
                }
            }
        }

        // Unpause and clear the battle model before the scene restart, then close this popup.
        GameControl.gameControl.PauseGame(false);
        RTMModel.Clean();
        ScenesLoader.instance.Restart();
        Close();
    }

    public void OnBtnClickBack()
    {
        Debug.Log("OnBtnClickBack!");

        Exit();
        Close();
    }

    public void OnBtnClickClaimRewards()
    {
        Debug.Log("OnBtnClickClaimRewards!");

        // Leaves through the same Exit path as Back.
        Exit();
        Close();
    }

    public void OnBtnClickPlayToEarnMoney()
    {
        Debug.Log("OnBtnClickPlayToEarnMoney!");

        // Clear the battle result flag, then open the rating menu once the start menu has loaded.
        Heap.showBattleResult = false;
        Heap.LoadStartMenu(() => { MainScreen.instance.ShowRatingMenu(); });

        Close();
    }

    private void SetData()
    {
        SoundManager.StopMusic();
        // The victory sound plays only on Win; ties and losses play the death sound.
        SoundManager.PlaySound(RTMModel.gameEndStatus == GameEndStatus.Win ? Sound.Victory : Sound.Death);

        // Textures are fetched by key from DLCManager; OnDestroy releases these references.
        fireIconTop.mainTexture = DLCManager.GetData<Texture>("fire_01");
        fireIconBottom.mainTexture = DLCManager.GetData<Texture>("fire_01");
        redYellowGridIconTop.mainTexture = DLCManager.GetData<Texture>("redYellow_grid_01");
        redYellowGridIconBottom.mainTexture = DLCManager.GetData<Texture>("redYellow_grid_01");
        earnMoreMoneyIcon.mainTexture = DLCManager.GetData<Texture>("play_multiplayer_01");

        var isVictory = RTMModel.gameEndStatus == GameEndStatus.Win;
        var isTie = RTMModel.gameEndStatus == GameEndStatus.Tie;
        // Retry is offered only outside multiplayer mode and not for asynchronous PvP, event
        // missions or deathmatch, and it is also hidden on victory.
        var isShowBtnRetry = Heap.currentBattleType != BattleType.AsynchronousPvP && Heap.currentBattleType != BattleType.EventMission &&
                             Heap.GameMode != _GameMode.Multi && Heap.currentBattleType != BattleType.DeathMatch;

        var color = isVictory ? colorBgVictory : colorBgDefault;
        // One colour, chosen by victory, drives the status label outline and both decorative
        // lines.
        labelBattleStatus.effectColor = lineBottom.color = lineTop.color = color;
        labelBattleStatus.color = isVictory ? colorLabelVictory : colorLabelDefault;

        // Keys are built from enum names; for example, a Win status gives battleResultMenu.Win and
        // endGameMenu.labelMissionStatusWin.
        labelBattleStatus.text = Localization.Get(string.Format("battleResultMenu.{0}", RTMModel.gameEndStatus));
        labelMissionStatus.text = Localization.Get(string.Format("endGameMenu.labelMissionStatus{0}", RTMModel.gameEndStatus));

        labelMissionType.text = Localization.Get(string.Format("endGameMenu.{0}", Heap.currentBattleType));

        // A tie shows the multiplayer container. Victory swaps the fire decoration for the red
        // grid, and swaps Back and Retry for Claim Rewards.
        multiPlayerContainer.SetActive(isTie);
        fireContainer.SetActive(!isVictory);
        redGridContainer.SetActive(isVictory);
        btnRetry.SetActive(!isVictory && isShowBtnRetry);
        btnBack.SetActive(!isVictory);
        btnClaimRewards.SetActive(isVictory);

        // Lay out the grid after the buttons are toggled, then read its child list for the fire
        // icon alpha.
        grid.Reposition();

        // If the list has more than one child, dim the bottom fire icon to BottomFireIconAlpha;
        // otherwise keep its current alpha.
        fireIconBottom.alpha = grid.GetChildList().Count <= 1 ? fireIconBottom.alpha : BottomFireIconAlpha;

        // Reset here so battle types without a case below report a cost of 0.
        fuelCost = 0;

        string hintText = string.Empty;

        // Campaign and radar missions supply a hint and a cost; async PvP and event missions
        // supply only a cost. A null campaign or mission leaves both at their defaults.
        switch (Heap.currentBattleType)
        {
            case BattleType.SingleCampaign:
                if (Heap.currentCampaign != null)
                {
                    hintText = Localization.Get(HintService.Instance.GetHint(HintType.Campaign, Heap.currentCampaign.episodeName));
                    fuelCost = Heap.currentCampaign.fuelCost;
                }
                break;

            case BattleType.RadarMissions:
                if (Heap.currentNewMission != null)
                {
                    hintText = Localization.Get(HintService.Instance.GetHint(HintType.RadarMissions, Heap.currentNewMission.name));
                    fuelCost = Heap.currentNewMission.cost;
                }
                break;

            case BattleType.AsynchronousPvP:
                if (Heap.currentNewMission != null)
                    fuelCost = Heap.currentNewMission.cost;
                break;

            case BattleType.EventMission:
                if (Heap.currentNewMission != null)
                    fuelCost = Heap.currentNewMission.cost;
                break;
        }

        labelFuelCost.text = string.Format(Localization.Get("endGameMenu.btnFuelCost"), fuelCost);

        // The hint shows only when text was found and the game is not a tie. The label is filled
        // either way, using NGUI hex colour tags for the HINT word and the text.
        hintContainer.SetActive(!isTie && !string.IsNullOrEmpty(hintText));
        labelHint.text = string.Format("[AFD241]{0} [D2DCA0]{1}", Localization.Get("HINT"), hintText);

        // Control point counts are shown only for tournaments; for other battle types the
        // container is left unchanged here.
        if (Heap.currentBattleType == BattleType.Tournament)
        {
            controlPointsContainer.SetActive(true);

            labelMyControlPoints.text = string.Empty + RTMModel.GetPointsCount(true);
            labelEnemyControlPoints.text = string.Empty + RTMModel.GetPointsCount(false);
        }

        if (isVictory)
        {
            GetComponent<Animator>().Play("GameEndMenuAnimation");
        }
    }

    private void Exit()
    {
        // A caller-supplied callback overrides all scene navigation.
        if (onComplete != null)
        {
            onComplete();
        }
        else if (Heap.GameMode == _GameMode.Multi)
        {
            // In multiplayer, a network flag chooses between disconnecting and loading login, or
            // destroying the Photon objects through the network menu.
            if (NetworkInterface.switchToLoginAfterClickClaimReward)
            {
                Query.instance.DisconnectedPhoton();
                Heap.LoadLoginMenu();
            }
            else
            {
                NetworkMenu.instance.DestroyPhotonObjectsBeforeLoadScene(NetworkMenu._DestroyPhotonObjects.Normal, true);
            }            
        }
        else
        {
            Heap.LoadStartMenu(null);
        }
    }

    public void OnDestroy()
    {
        // Drop the texture references taken in SetData when the menu is destroyed.
        fireIconTop.mainTexture = null;
        fireIconBottom.mainTexture = null;
        redYellowGridIconTop.mainTexture = null;
        redYellowGridIconBottom.mainTexture = null;
        earnMoreMoneyIcon.mainTexture = null;
    }
}
