/*
 * Searches for a tournament opponent. SetData shows the player's own squad, disables both buttons
 * and calls Connect. Connect records the start time and starts a coroutine that, after
 * WAITING_TIME seconds, asks ArenaService to scan for an opponent with the selected squad and its
 * power. Each frame, Update redraws the countdown from the recorded start time. A found opponent
 * fills the enemy side and enables Scan and Fight. A failed scan enables only Scan, and Scan
 * clears the opponent and restarts the wait. Fight builds a mission from NetworkMenu.receivedRoom
 * and starts asynchronous PvP with the chosen opponent.
 */
using System.Collections;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

/// <summary>
/// Поиск соперника в Турнире
/// </summary>
public class ArenaSearchOpponentPopup : UIMenu
{
    public UILabel ownLevelLabel;
    public UILabel ownNameLabel;
    public UIWidget ownClanContainer;
    public UILabel ownClanNameLabel;
    public UILabel ownPointsLabel;
    public UILabel ownPowerLabel;
    public UISprite ownClanIcon;
    public UIGrid ownTanksGrid;

    public UILabel enemyLevelLabel;
    public UILabel enemyNameLabel;
    public UILabel enemyClanNameLabel;
    public UILabel enemyPointsLabel;
    public UILabel enemyPowerLabel;
    public UIWidget enemyClanContainer;
    public UISprite enemyClanIcon;
    public UIGrid enemyTanksGrid;

    public UIProgressBar progress;
    public UILabel timeLabel;

    public UIWidget normalOpponentContainer;
    public UIWidget emptyOpponentContainer;

    public UILabel buttonValueLabel;

    public UIButton battleButton;
    public UIButton scanButton;

    /// <summary>
    /// Delay in seconds before the scan request is sent. It is also the length of the progress bar.
    /// </summary>
    private const float WAITING_TIME = 3.0f;

    public GameObject tankPrefab;
    private int[] selectedSquad;
    /// <summary>
    /// Opponent chosen by the last successful scan. It is reset to null when a new scan starts, and
    /// Fight passes it on.
    /// </summary>
    private UserBattleInfo userBattleInfo;
    /// <summary>
    /// Real-time start of the current wait. Because realtimeSinceStartup is used, the countdown
    /// ignores Time.timeScale.
    /// </summary>
    private float timeStarted;

    public static ArenaSearchOpponentPopup Show(int[] selectedUnits)
    {
        GameObject go = Create<UIRoot, ArenaSearchOpponentPopup>("GUI/popups/arena/ArenaSearchOpponentPopup", Vector4.zero, false);
        var instance = go.GetComponent<ArenaSearchOpponentPopup>();
        instance.Init(() => instance.SetData(selectedUnits));
        return instance;
    }

    private void Connect()
    {
        timeStarted = Time.realtimeSinceStartup;
        StartCoroutine(DelayedCall());
    }

    private IEnumerator DelayedCall()
    {
        yield return new WaitForSeconds(WAITING_TIME);
        OnTimeout();
    }

    private void OnTimeout()
    {
        // Success goes to SetOpponent. On error only the scan button is re-enabled, so the player
        // can retry but cannot fight.
        ArenaService.Instance.ScanForBattleOpponents(Heap.selectedSquadTotalPower, selectedSquad, null, SetOpponent, error => scanButton.isEnabled = true);
    }

    private void SetData(int[] selectedUnits)
    {
        selectedSquad = selectedUnits;
        normalOpponentContainer.gameObject.SetActive(false);
        emptyOpponentContainer.gameObject.SetActive(true);
        User profile = Query.instance.CurrentUser;
        ownLevelLabel.text = profile.level.ToString();
        ownNameLabel.text = profile.name;

        ownClanContainer.gameObject.SetActive(Query.instance.clan != null);
        ownClanNameLabel.text = Query.instance.clan == null ? string.Empty : Query.instance.clan.name;
        ownClanIcon.spriteName = Query.instance.clan == null ? string.Empty : Clan.GetClanIconByLogoKey(Query.instance.clan.logo);
        ownPointsLabel.text = Query.instance.CurrentUser.rating.ToString();

        // Чекаем очки
        int maxBattles = (int)Settings.Get<JSONObject>(Def.BattleMaxAttempts).n;
        // Shows remaining over maximum battles, in the same form as the ArenaPopup button.
        buttonValueLabel.text = maxBattles - Query.instance.CurrentUser.battlesCount + "/" + maxBattles;

        List<DefaultUnit> squadUnits = new List<DefaultUnit>();
        foreach (int unitId in selectedUnits)
        {
            // An ID of 0 becomes a null entry, which the tank grid renders as an empty cell.
            squadUnits.Add(unitId == 0 ? null : Query.instance.GetHangarUnitByID(unitId).unit);
        }
        FillOwnTanks(squadUnits); // own = selected

        Heap.menu = _Menu.NetworkAwait;
        Heap.CreateResultUsers(Heap.playerCount);
        Heap.FillCurrentUserResult(Heap.side, false);
        // The power value is the one ArenaPopup.UpdateSquad last stored in Heap.
        ownPowerLabel.text = Heap.selectedSquadTotalPower.ToString();

        scanButton.isEnabled = false;
        battleButton.isEnabled = false;

        Connect();
        // Draws the countdown once right away, before the first Update.
        UpdateConnectingState();
    }

    /// <summary>
    /// Leaves the network room and kills it on the server only when a room exists and its player
    /// count differs from Heap.playerCount.
    /// </summary>
    private void CancelWait()
    {
        NetworkMenu.instance.StopCoroutines();
        if (PhotonNetwork.room != null && PhotonNetwork.room.playerCount != Heap.playerCount)
        {
            if (PhotonNetwork.connected && PhotonNetwork.room != null)
                PhotonNetwork.LeaveRoom();

            FightService.Instance.KillRoom(NetworkMenu.roomID, null, null, null);
        }
    }


    private void FillOwnTanks(List<DefaultUnit> tanks)
    {
        UIUtility.ClearUIGridOrTable(ownTanksGrid.transform);
        for (int i = 0; i < 5; ++i)
        {
            GameObject tank = NGUITools.AddChild(ownTanksGrid.gameObject, tankPrefab);
            var tankRenderer = tank.GetComponent<TournamentTankRenderer>();
            ownTanksGrid.gameObject.BringForwardInParent(tank);
            // Always builds five cells. Positions past the end of the list get null data and true
            // as the second argument. An existing null entry gets false.
            tankRenderer.SetData(i >= tanks.Count ? null : tanks[i], i >= tanks.Count);

        }

        ownTanksGrid.Reposition();
    }

    private void FillOpponentTanks(List<UserUnit> tanks)
    {
        UIUtility.ClearUIGridOrTable(enemyTanksGrid.transform);
        for (int i = 0; i < 5; ++i)
        {
            GameObject tank = NGUITools.AddChild(enemyTanksGrid.gameObject, tankPrefab);
            var tankRenderer = tank.GetComponent<TournamentTankRenderer>();
            enemyTanksGrid.gameObject.BringForwardInParent(tank);
            // The opponent's units are converted to their default unit definitions before
            // rendering.
            tankRenderer.SetData(i >= tanks.Count ? null : Query.instance.GetDefaultUnit(tanks[i].unit), i >= tanks.Count);
        }

        enemyTanksGrid.Reposition();
    }

    private void Update()
    {

        UpdateConnectingState();
    }

    private void UpdateConnectingState()
    {
        // The clamp keeps the remaining time within 0..WAITING_TIME. For example, after 1.2 s the
        // remaining time is 1.8, the label shows 1 second and the bar shows 0.4. After the wait
        // ends the bar stays full.
        float timeRemains = Mathf.Clamp(WAITING_TIME - (Time.realtimeSinceStartup - timeStarted), 0, WAITING_TIME);
        int seconds = Mathf.FloorToInt(timeRemains);
        progress.value = 1 - timeRemains / WAITING_TIME;
        timeLabel.text = string.Format("{00} " + Localization.Get("TIME_SS") + ".", seconds);
    }

    private void SetOpponent(UserBattleInfo playerData)
    {
        userBattleInfo = playerData;

        normalOpponentContainer.gameObject.SetActive(true);
        emptyOpponentContainer.gameObject.SetActive(false);

        enemyLevelLabel.text = playerData.userProfile.level.ToString();
        enemyNameLabel.text = playerData.userProfile.name;

        enemyClanContainer.gameObject.SetActive(playerData.userProfile.clan != null);
        // The clan name label is toggled separately from its container. Its text and icon are set
        // only when a clan exists.
        enemyClanNameLabel.gameObject.SetActive(playerData.userProfile.clan != null);

        if (playerData.userProfile.clan != null)
        {
            enemyClanNameLabel.text = playerData.userProfile.clan.name;
            enemyClanIcon.spriteName = Clan.GetClanIconByLogoKey(playerData.userProfile.clan.logo);
        }

        enemyPointsLabel.text = playerData.rating.ToString();
        enemyPowerLabel.text = playerData.squadPower.ToString();

        FillOpponentTanks(playerData.squadUnits);

        UnlockButtons();
    }

    private void UnlockButtons()
    {
        scanButton.isEnabled = true;
        battleButton.isEnabled = true;
    }

    #region Event Handler Methods

    public void OnBtnScanClick()
    {
        // Clears the previous opponent and locks both buttons before the new wait, so Fight cannot
        // use a stale opponent.
        userBattleInfo = null;
        scanButton.isEnabled = false;
        battleButton.isEnabled = false;
        normalOpponentContainer.gameObject.SetActive(false);
        emptyOpponentContainer.gameObject.SetActive(true);
        Connect();
    }

    public void OnBtnCloseClick()
    {
        Close();
    }

    public void OnBtnFightClick()
    {
        // The mission's map, ID and type come from the room that NetworkMenu last received, not
        // from the scan result.
        GameRoom room = NetworkMenu.receivedRoom;
        NewMission mission = new NewMission
        {
            map = room.mapName,
            missionId = room.missionId,
            type = room.type
        };
        MainScreen.instance.PlayAsynchronousPvP(selectedSquad, userBattleInfo, mission);
        Close();
    }

    public void OnBtnInfoClick()
    {
    }

    private void OnDestroy()
    {
    }

    #endregion
}
