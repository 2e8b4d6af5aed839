/*
 * The state of the running battle that the battle screens share: the units of each side, which of
 * them the player has selected (and two saved groups), the control points, military bases and
 * team points, the battle's clock, the booster waiting for a place on the map, and how the battle
 * ended. CheckEndGame decides the outcome; the events tell the screens when the units, the
 * selection or the outcome change.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.MapTriggers;
using Tanks;
using UnityEngine;

public static class RTMModel
{
    public static List<Tank> myTanks = new List<Tank>();
    public static List<Tank> allyTanks = new List<Tank>();
    public static List<Tank> enemyTanks = new List<Tank>();
    public static List<Tank> neutralTanks = new List<Tank>();

    public static Tank SelectedTank;
    public static List<Tank> SelectedTanks = new List<Tank>();
    public static List<Tank> SelectedTanks1 = new List<Tank>();
    public static List<Tank> SelectedTanks2 = new List<Tank>();
    public static UnitTower selectedTower;
    public static TankVehicle selectedVehicle;

    public static ControlPoint[] controlPoints = new ControlPoint[0];
    public static List<TriggerMilitaryBase> militaryBases = new List<TriggerMilitaryBase>();
    public static int sideAPoints;
    public static int sideBPoints;
    public static int myCapturedPoints;
    public static int enemyCapturedPoints;
    public static int buildingsOnScene;
    public static int deadEnemyBotUnits;

    // The clock: M in network time, S in game time.
    public static double startBattleTimeM;
    public static double endBattleTimeM;
    public static double totalBattleTimeM;
    public static float startBattleTimeS;
    public static float endBattleTimeS;
    public static float totalBattleTimeS;
    public static float configBattleTimeS = 600f;

    public static List<RTMPowerUpRenderer> powerUps = new List<RTMPowerUpRenderer>();
    public static PowerUp currentPowerUp;
    public static bool powerUpActivationWait;

    public static GameEndStatus gameEndStatus = GameEndStatus.None;

    public static event Action onTanksListChanged;
    public static event Action onSelectedTankChanged;
    public static event Action onGameEndChanged;

    private static readonly HashSet<int> netPlayers = new HashSet<int>();
    private static Action<bool> powerUpCallback;
    private static double exploreEndTime;

    // Units.

    public static void AddTank(Tank tank)
    {
        if (tank.tower != null && tank.tower.side == _PlayerSide.Neutral)
        {
            neutralTanks.Add(tank);
        }
        else if (tank.side == Side.Self)
        {
            myTanks.Add(tank);
        }
        else if (tank.side == Side.Ally)
        {
            allyTanks.Add(tank);
        }
        else
        {
            enemyTanks.Add(tank);
        }
        if (onTanksListChanged != null)
        {
            onTanksListChanged();
        }
        // the boosters, listed before the units spawn, can be used once a unit of the player's stands
        CheckPowerUps();
    }

    public static Tank GetTankForTower(UnitTower tower)
    {
        if (tower == null)
        {
            return null;
        }
        foreach (List<Tank> tankGroup in new[] { myTanks, allyTanks, enemyTanks, neutralTanks })
        {
            foreach (Tank tank in tankGroup)
            {
                if (tank.tower == tower)
                {
                    return tank;
                }
            }
        }
        return null;
    }

    public static void AddNetPlayer(int ownerID)
    {
        netPlayers.Add(ownerID);
    }

    public static int GetNetPlayers()
    {
        return netPlayers.Count;
    }

    // Selection.

    public static void SelectTank(Tank tank)
    {
        CleanSelected();
        if (tank != null && !tank.dead)
        {
            AddToSelection(tank);
        }
        SelectionChanged();
    }

    public static void SelectManyTanks(List<Tank> tanks)
    {
        List<Tank> toSelect = new List<Tank>(tanks);
        CleanSelected();
        foreach (Tank tank in toSelect)
        {
            if (!tank.dead)
            {
                AddToSelection(tank);
            }
        }
        SelectionChanged();
    }

    public static void ToggleSelected(Tank tank)
    {
        if (tank.selected)
        {
            tank.selected = false;
            SelectedTanks.Remove(tank);
            SelectedTank = SelectedTanks.Count > 0 ? SelectedTanks[0] : null;
        }
        else if (!tank.dead)
        {
            AddToSelection(tank);
        }
        SelectionChanged();
    }

    public static void HoldSelected()
    {
        foreach (Tank tank in SelectedTanks)
        {
            if (tank.tower != null && !tank.dead)
            {
                tank.tower.HoldFire();
            }
        }
    }

    public static void CleanSelected()
    {
        foreach (Tank tank in SelectedTanks)
        {
            tank.selected = false;
            tank.Changed();
        }
        SelectedTanks.Clear();
        SelectedTank = null;
        selectedTower = null;
        selectedVehicle = null;
    }

    private static void AddToSelection(Tank tank)
    {
        tank.selected = true;
        SelectedTanks.Add(tank);
        if (SelectedTank == null)
        {
            SelectedTank = tank;
        }
        tank.Changed();
    }

    private static void SelectionChanged()
    {
        selectedTower = SelectedTank != null ? SelectedTank.tower : null;
        selectedVehicle = SelectedTank != null ? SelectedTank.vehicle : null;
        if (onSelectedTankChanged != null)
        {
            onSelectedTankChanged();
        }
    }

    // Boosters.

    // Boosters that work on units take effect at once; those that need a place on the map wait
    // for it (the Send... calls), and their callback runs when they are placed.
    public static bool UsePowerUp(UserItem item, PowerUp config, Action<bool> callback)
    {
        if (item == null || config == null || item.amount <= 0)
        {
            return false;
        }
        switch (config.type)
        {
            case PowerUpType.Repair:
            case PowerUpType.Stats:
            case PowerUpType.DamageToBase:
                Tank src = SelectedTank ?? FirstAlive(myTanks);
                if (src == null || (config.activation == PowerUpActivation.Single && SelectedTank == null))
                {
                    return false;
                }
                BonusItem.UsePowerUp(src.tower, config, callback);
                return true;
            case PowerUpType.Exploring:
            case PowerUpType.Airstrike:
            case PowerUpType.Artillery:
            case PowerUpType.MineField:
                currentPowerUp = config;
                powerUpActivationWait = true;
                powerUpCallback = callback;
                return true;
        }
        return false;
    }

    public static void SendAndAirstrike(Vector3 startPos, Vector3 endPos)
    {
        BuildManager.InstantiateAirPlane(startPos, endPos, currentPowerUp);
        PowerUpPlaced();
    }

    public static void SendAndArtilleryStrike(Vector3 pos)
    {
        BuildManager.InstantiateArtilleryGun(pos, currentPowerUp);
        PowerUpPlaced();
    }

    public static void SendMineFieldStrike(Vector3 pos)
    {
        BuildManager.InstantiateArtilleryGun(pos, currentPowerUp, true);
        PowerUpPlaced();
    }

    // A scout plane flies over the place; a computer-driven unit calls it on whoever hit it
    // (auto), with no booster of the player's spent.
    public static void SendAndExploreRegion(Vector3 pos, bool auto)
    {
        BuildManager.InstantiateAirPlane(pos, pos, currentPowerUp);
        exploreEndTime = Heap.GetTime() + (currentPowerUp != null ? currentPowerUp.workingTime : 0);
        if (auto)
        {
            currentPowerUp = null;
            return;
        }
        PowerUpPlaced();
    }

    private static void PowerUpPlaced()
    {
        Action<bool> callback = powerUpCallback;
        powerUpCallback = null;
        powerUpActivationWait = false;
        if (callback != null)
        {
            callback(true);
        }
    }

    public static bool GetPowerUpActivated()
    {
        return Heap.GetTime() < exploreEndTime;
    }

    public static void DisableActivationPowerUp()
    {
        powerUpActivationWait = false;
        powerUpCallback = null;
    }

    public static void DisableActivationPowerUpWhenShowDialog()
    {
        foreach (RTMPowerUpRenderer renderer in powerUps)
        {
            if (renderer.waitActivation)
            {
                renderer.waitActivation = false;
            }
        }
        DisableActivationPowerUp();
    }

    // Boosters can be used only while the player has a unit standing.
    public static void CheckPowerUps()
    {
        bool anyAlive = FirstAlive(myTanks) != null;
        foreach (RTMPowerUpRenderer renderer in powerUps)
        {
            renderer.isActive = anyAlive && !powerUpActivationWait;
        }
    }

    // Points and time.

    public static int GetPointsCount(bool my)
    {
        bool sideA = Heap.side == _PlayerSide.SideA;
        return my == sideA ? sideAPoints : sideBPoints;
    }

    // In a base-against-base battle each side scores pointsByKoef for every hpKoef per cent of
    // health the other side's military base has lost.
    public static void Base2BasePointsCalculate()
    {
        sideAPoints = 0;
        sideBPoints = 0;
        foreach (TriggerMilitaryBase militaryBase in militaryBases)
        {
            if (militaryBase.baseObject == null || militaryBase.hpKoef <= 0f)
            {
                continue;
            }
            UnitAttribute hp = militaryBase.baseObject.HPAttribute;
            float lostPercent = hp.fullHP > 0f ? (hp.fullHP - hp.HP) / hp.fullHP * 100f : 0f;
            int points = (int)(lostPercent / militaryBase.hpKoef) * militaryBase.pointsByKoef;
            if (militaryBase.side == _PlayerSide.SideA)
            {
                sideBPoints += points;
            }
            else
            {
                sideAPoints += points;
            }
        }
    }

    public static double GetBattleRemainingTimeM()
    {
        double now = gameEndStatus == GameEndStatus.None ? PhotonNetwork.time : endBattleTimeM;
        return totalBattleTimeM - (now - startBattleTimeM);
    }

    public static float GetBattleRemainingTimeS()
    {
        float now = gameEndStatus == GameEndStatus.None ? Time.time : endBattleTimeS;
        return totalBattleTimeS - (now - startBattleTimeS);
    }

    // The end of the battle.

    // Decides whether the battle is over: a side whose units are all destroyed loses; when the
    // time is up the side with more points wins. A status set before (a surrender, a mission
    // trigger) stands. A single battle's end runs the mission's actions and sends its result.
    public static void CheckEndGame(bool timeIsUp)
    {
        if (gameEndStatus == GameEndStatus.None)
        {
            bool myAlive = FirstAlive(myTanks) != null || FirstAlive(allyTanks) != null;
            bool enemyAlive = FirstAlive(enemyTanks) != null;
            if (myTanks.Count > 0 && !myAlive)
            {
                gameEndStatus = GameEndStatus.Lose;
            }
            else if (enemyTanks.Count > 0 && !enemyAlive)
            {
                gameEndStatus = GameEndStatus.Win;
            }
            else if (timeIsUp)
            {
                int my = GetPointsCount(true);
                int enemy = GetPointsCount(false);
                gameEndStatus = my > enemy ? GameEndStatus.Win : my < enemy ? GameEndStatus.Lose : GameEndStatus.Tie;
            }
        }
        if (gameEndStatus == GameEndStatus.None || gameEndStatus == GameEndStatus.NoEnd || GameControl.gameState == _GameState.Ended)
        {
            return;
        }
        endBattleTimeS = Time.time;
        endBattleTimeM = PhotonNetwork.time;
        Heap.gameEndStatus = gameEndStatus;
        Heap.currentResultUser.gameStatus.VictoryStatus = gameEndStatus;
        if (Heap.GameMode == _GameMode.Multi)
        {
            NetworkMenu.instance.StartExchangeResults();
        }
        else
        {
            RunMissionActions();
            CalculateResultExpMoney();
            ApplyRewardAndSwitchToEndGame();
        }
    }

    // The mission's own actions on its end (the tutorial's first mission saves itself on the win).
    private static void RunMissionActions()
    {
        MissionActions actions = Heap.MissionActions;
        Action action = actions == null ? null : gameEndStatus == GameEndStatus.Win ? actions.OnWin : gameEndStatus == GameEndStatus.Lose ? actions.OnLose : null;
        if (action != null)
        {
            action();
        }
    }

    // Collects the player's units' figures into the player's result, with the experience and
    // money they earned.
    public static void CalculateResultExpMoney()
    {
        UserBattleResult result = Heap.currentResultUser;
        if (result == null)
        {
            return;
        }
        int exp = 0;
        double money = 0;
        foreach (Tank tank in myTanks)
        {
            if (tank.tower == null)
            {
                continue;
            }
            tank.tower.SaveCurrentStatsToResult();
            UnitBattleResult unit = tank.tower.currentResultUnit;
            if (unit == null)
            {
                continue;
            }
            unit.money = unit.inflictedDamage;
            exp += unit.exp;
            money += unit.money;
        }
        result.reward.Exp = exp;
        result.reward.Money = (float)money;
    }

    // A lost battle brings no rating.
    public static void LoseResultUserClear()
    {
        UserBattleResult result = Heap.currentResultUser;
        if (result == null || gameEndStatus != GameEndStatus.Lose)
        {
            return;
        }
        result.reward.Rating = 0;
        foreach (UnitBattleResult unit in result.units)
        {
            unit.rating = 0;
        }
    }

    // A won campaign episode goes to the server (Query.EpisodeComplete shows the end menu with its reward, then
    // the lobby), a radar or event mission likewise (RadarService.CompleteMission switches to the end), an arena
    // battle too (FightService.EndBattle, then the end); the rest end here.
    public static void ApplyRewardAndSwitchToEndGame()
    {
        if (Heap.currentBattleType == BattleType.AsynchronousPvP)
        {
            switchGameStatus(false);
            FightService.Instance.EndBattle(Heap.currentNewMission.missionId, Heap.opponentUserBattle.userId, gameEndStatus == GameEndStatus.Win ? 1 : 0,
                Heap.selectedSquadTotalPower, null, r => switchGameStatus(true), e => switchGameStatus(true));
            return;
        }
        if (Heap.currentBattleType == BattleType.SingleCampaign && gameEndStatus == GameEndStatus.Win)
        {
            switchGameStatus(false);
            Query.instance.EpisodeComplete(Heap.currentCampaignId, Heap.currentCampaingEpisodeId, Heap.currentCampaignEpisodeDifficlty, () => Heap.LoadStartMenu());
            return;
        }
        if ((Heap.currentBattleType == BattleType.RadarMissions || Heap.currentBattleType == BattleType.EventMission) && Heap.currentNewMission != null)
        {
            switchGameStatus(false);
            RadarService.Instance.CompleteMission(Heap.currentNewMission.id, Heap.currentNewMission.missionId, Heap.currentDailyMissionID,
                gameEndStatus == GameEndStatus.Win, Heap.currentDailyMissionID, -1, Heap.selectedSquadTotalPower, null,
                reply => Debug.Log(reply.ErrorKey), error => Debug.Log(error.ErrorKey));
            return;
        }
        string result = Query.instance.CompleteBattleResult(Heap.currentResultUser);
        Query.instance.ApplyCompleteBattleResult(result, null, true, 0, 0, 0);
        switchGameStatus(true);
    }

    // Stops the battle; with showResult the screens switch to the battle's end.
    public static void switchGameStatus(bool showResult)
    {
        GameControl.gameState = _GameState.Ended;
        DisableActivationPowerUp();
        if (showResult && onGameEndChanged != null)
        {
            onGameEndChanged();
        }
    }

    public static void Clean()
    {
        CleanSelected();
        myTanks.Clear();
        allyTanks.Clear();
        enemyTanks.Clear();
        neutralTanks.Clear();
        SelectedTanks1.Clear();
        SelectedTanks2.Clear();
        militaryBases.Clear();
        controlPoints = new ControlPoint[0];
        powerUps.Clear();
        netPlayers.Clear();
        sideAPoints = 0;
        sideBPoints = 0;
        myCapturedPoints = 0;
        enemyCapturedPoints = 0;
        buildingsOnScene = 0;
        deadEnemyBotUnits = 0;
        currentPowerUp = null;
        powerUpCallback = null;
        powerUpActivationWait = false;
        exploreEndTime = 0;
        gameEndStatus = GameEndStatus.None;
    }

    private static Tank FirstAlive(List<Tank> tanks)
    {
        foreach (Tank tank in tanks)
        {
            if (!tank.dead && tank.tower != null && !tank.tower.IsDead())
            {
                return tank;
            }
        }
        return null;
    }
}
