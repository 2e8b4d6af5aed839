/*
 * Fills the pre-battle screen with allies, opponents and bots, each with a tank list, and shows
 * the countdown. Show stores the menu in a static instance that SetTimeLeft and the static Close
 * use. FillView runs once from SetData and again on every FixedUpdate. The id lists make sure each
 * participant fills exactly one container, even as players arrive over the network. Each filled
 * container is populated one frame later by a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class PreBattleMenu : UIMenu
{
    public GameObject knownEnemies;
    public GameObject unknownEnemies;
    public UILabel timeLeftLabel;
    public List<PreBattlePlayerContainer> playerContainers;
    public List<PreBattlePlayerContainer> enemyContainers;

    /// <summary>
    /// Ids of allies and of opponents already placed. Each list's Count is also the index of the
    /// next free container, so containers fill in order: with two allies placed, the third goes to
    /// playerContainers[2].
    /// </summary>
    private readonly List<int> playerData = new List<int>(2);
    private readonly List<int> enemyData = new List<int>(2);
    /// <summary>
    /// Set by Show and cleared by Close. SetTimeLeft requires a menu opened through Show.
    /// </summary>
    private static PreBattleMenu instance;
    private BattleType battleType;
    private bool showOpponentData;

    public static void Show(BattleType battleType, bool showOpponentData = false)
    {
        GameObject go = Create<UIRoot, PreBattleMenu>("GUI/popups/preBattle/PreBattleMenu");
        instance = go.GetComponent<PreBattleMenu>();
        instance.battleType = battleType;
        instance.showOpponentData = showOpponentData;
        instance.Init(instance.SetData);
    }

    private void SetData()
    {
        // When opponent data is hidden, the placeholder block is shown and every enemy slot gets
        // the generic "ENEMY" label.
        instance.unknownEnemies.SetActive(!showOpponentData);
        if (!showOpponentData)
        {
            instance.knownEnemies.SetActive(false);
            foreach (PreBattlePlayerContainer player in enemyContainers)
            {
                player.labelName.text = Localization.Get("ENEMY");
            }
        }
        FillView();
    }

    private void FillView()
    {
        // With no logged-in user the id is 0, and the lookup below searches for a player with id
        // 0.
        int currentUserId = Query.instance.CurrentUser != null ? Query.instance.CurrentUser.id: 0;

        List<NetworkInterface.NetworkPlayer> networkPlayers = NetworkInterface.Instance.GetNetworkPlayers();
        NetworkInterface.NetworkPlayer currentPlayer =
            networkPlayers.Find(np => np.id == currentUserId);

        foreach (NetworkInterface.NetworkPlayer networkPlayer in networkPlayers)
        {
            // Players on the same side as the current player, the current player included, go to
            // the ally containers with health shown.
            if (currentPlayer.side == networkPlayer.side && !playerData.Contains(networkPlayer.id))
            {
                playerContainers[playerData.Count].Show(true);
                StartCoroutine(UpdatePreBattlePlayerContainer(networkPlayer.name,
                        networkPlayer.lvl,
                        ConvertNetworkUnits(networkPlayer.tanks),
                        playerContainers[playerData.Count], true));
                playerData.Add(networkPlayer.id);
            }
            else if (showOpponentData &&
                     currentPlayer.side != networkPlayer.side && !enemyData.Contains(networkPlayer.id))
            {
                // Opponents are placed only when showOpponentData is set, and their health stays
                // hidden. In single mode their tanks come from Heap.opponentUserBattle instead of
                // the network tank list.
                enemyContainers[enemyData.Count].Show(true);
                StartCoroutine(UpdatePreBattlePlayerContainer(networkPlayer.name,
                    networkPlayer.lvl,
                    Heap.GameMode != _GameMode.Single ?
                        ConvertNetworkUnits(networkPlayer.tanks) :
                        ConvertUserBattleUnits(Heap.opponentUserBattle),
                    enemyContainers[enemyData.Count], false));
                enemyData.Add(networkPlayer.id);
            }
        }

        // Bots are added to the enemy containers whether or not showOpponentData is set, and they
        // are de-duplicated by user ID like network players.
        if (Heap.bots.Count > 0)
        {
            foreach (UserBattleResult bot in Heap.bots)
            {
                if (!enemyData.Contains(bot.user.ID))
                {
                    enemyContainers[enemyData.Count].Show(true);
                    StartCoroutine(UpdatePreBattlePlayerContainer(bot.user.Name, bot.user.Level, ConvertUserBattleUnits(bot),
                        enemyContainers[enemyData.Count], false));
                    enemyData.Add(bot.user.ID);
                }
            }
        }
    }

    /// <summary>
    /// Turns a squad into unit/health pairs with health 0. The pair shape is kept even though
    /// health is not shown for enemies. A null battle or squad gives an empty list, and unit ids
    /// with no default unit are skipped.
    /// </summary>
    private List<DataHolder<DefaultUnit, int>> ConvertUserBattleUnits(UserBattle userBattle)
    {
        List<DataHolder<DefaultUnit, int>> units = new List<DataHolder<DefaultUnit, int>>();
        if (userBattle == null ||
            userBattle.squadUnits == null)
        {
            return units;
        }

        foreach (UserUnit unit in userBattle.squadUnits)
        {
            DefaultUnit unitData = Query.instance.GetDefaultUnit(unit.unit);
            if (unitData == null)
            {
                continue;
            }

            units.Add(new DataHolder<DefaultUnit, int>(unitData, 0));
        }
        return units;
    }

    /// <summary>
    /// Same conversion as above, but for a battle result's unit list keyed by defaultUnitID.
    /// </summary>
    private List<DataHolder<DefaultUnit, int>> ConvertUserBattleUnits(UserBattleResult userBattle)
    {
        List<DataHolder<DefaultUnit, int>> units = new List<DataHolder<DefaultUnit, int>>();
        if (userBattle == null ||
            userBattle.units == null)
        {
            return units;
        }

        foreach (UnitBattleResult unit in userBattle.units)
        {
            DefaultUnit unitData = Query.instance.GetDefaultUnit(unit.defaultUnitID);
            if (unitData == null)
            {
                continue;
            }

            units.Add(new DataHolder<DefaultUnit, int>(unitData, 0));
        }
        return units;
    }

    /// <summary>
    /// Only network tanks carry real health: each pair holds the tank's unit and its HP. Tanks with
    /// no unit are dropped.
    /// </summary>
    private List<DataHolder<DefaultUnit, int>> ConvertNetworkUnits(List<NetworkInterface.NetworkTank> networkTanks)
    {
        List<DataHolder<DefaultUnit, int>> units = new List<DataHolder<DefaultUnit, int>>(networkTanks.Count);
        foreach (NetworkInterface.NetworkTank networkTank in networkTanks)
        {
            if (networkTank.unit == null)
            {
                continue;
            }

            units.Add(new DataHolder<DefaultUnit, int>(networkTank.unit, networkTank.HP));
        }
        return units;
    }

    private IEnumerator UpdatePreBattlePlayerContainer(string playerName, int playerLevel,
        List<DataHolder<DefaultUnit, int>> unitsData, PreBattlePlayerContainer container, bool allowShowHealth)
    {
        // The data is applied one frame after the container was activated by Show(true).
        yield return null;
        container.SetData(playerName, playerLevel, unitsData, allowShowHealth);
    }

    public static void SetTimeLeft(int time)
    {
        instance.timeLeftLabel.text = time.ToString();
    }

    /// <summary>
    /// The static Close hides UIMenu.Close. The cast calls the base instance method, and instance
    /// is cleared afterwards, so a second call does nothing.
    /// </summary>
    public new static void Close()
    {
        if (instance == null)
        {
            return;
        }

        ((UIMenu)instance).Close();
        instance = null;
    }

    /// <summary>
    /// Runs every physics step so players who join late still get a container.
    /// </summary>
    private void FixedUpdate()
    {
        FillView();
    }
}
