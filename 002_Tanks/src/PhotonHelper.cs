/*
 * Holds static helpers for Photon multiplayer: checks for whether to send or wait for answers,
 * lookup of a PhotonPlayer by the "#PID" custom property, and a lazily filled cache of default bot
 * hangar units.
 */
using Tanks;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PhotonHelper
{
    #region PackConfirmBuffer

    /// <summary>
    /// Collects distinct user IDs that confirmed a pack until enough players in the room have
    /// answered. Clear resets it for the next pack.
    /// </summary>
    public class PackConfirmBuffer
    {
        public List<int> usersID = new List<int>();
        public bool receivedByAll;

        public void Clear()
        {
            usersID.Clear();
            receivedByAll = false;
        }

        public void SaveConfirm(int userIDWhoConfirm)
        {
            // Once complete, or for a repeated ID, the call changes nothing, so duplicates never
            // add to the count.
            if (receivedByAll || usersID.Contains(userIDWhoConfirm))
            {
                return;
            }

            usersID.Add(userIDWhoConfirm);
            // Needs the room's player count minus one confirmations. In a room of 4 that means 3
            // distinct IDs. The loop below then counts only IDs that still belong to a listed
            // player with "#PID", so a confirmation from someone who left does not count.
            if (usersID.Count >= PhotonNetwork.room.playerCount - 1)
            {
                PhotonPlayer[] playerList = PhotonNetwork.playerList;
                int playerCount = 0;
                for (int idx = 0; idx < playerList.Length; ++idx)
                {
                    if (!playerList[idx].customProperties.ContainsKey("#PID"))
                        continue;
                    int id = (int)playerList[idx].customProperties["#PID"];
                    if (usersID.Contains(id))
                    {
                        playerCount++;
                    }
                }

                if (playerCount >= PhotonNetwork.room.playerCount - 1)
                {
                    receivedByAll = true;
                }
            }
        }
    }

    #endregion

    public static bool IsMultiAndNeedSend()
    {
        if (Heap.GameMode != _GameMode.Multi)
        {
            return false;
        }
        return PhotonNetwork.room != null && PhotonNetwork.room.playerCount > 1;
    }

    /// <summary>
    /// Waits only in a multiplayer room with more than one player and more than one living user.
    /// </summary>
    public static bool NeedWaitAnswer()
    {
        return IsMultiAndNeedSend() && LivingUsersCount() > 1 && PhotonNetwork.room.playerCount > 1;
    }

    private static int LivingUsersCount()
    {
        // Starts from Heap.playerCount and subtracts each result that is a forced exit, a
        // disconnect, a bot or a non-positive ID. For example, 4 players with one bot and one
        // disconnected give 2.
        int livingUsersCount = Heap.playerCount;
        foreach (UserBattleResult battleResult in NetworkMenu.BattleResults)
        {
            if (battleResult.gameStatus.ForceExit || battleResult.gameStatus.Disconnected || battleResult.user.IsBot || battleResult.user.ID <= 0)
            {
                livingUsersCount--;
            }
        }

        return livingUsersCount;
    }

    public static PhotonPlayer GetPlayerByID(int userID)
    {
        PhotonPlayer[] playerList = PhotonNetwork.playerList;
        foreach (PhotonPlayer player in playerList)
        {
            if (!player.customProperties.ContainsKey("#PID"))
                continue;
            int photonPlayerID = (int)player.customProperties["#PID"];
            if (userID == photonPlayerID)
            {
                return player;
            }
        }
        // Returns null when no player in the list carries a matching "#PID".
        return null;
    }

    #region Bots data

    private static HangarUnit[] allDefaultBotHangarUnits;

    public static HangarUnit[] GetAllDefaultBotHangarUnits()
    {
        InitAllBotHangarUnits();
        return allDefaultBotHangarUnits;
    }

    /// <summary>
    /// Fetched from Query.instance on first use, then reused. Both public bot methods call this
    /// first, so the array is set before it is read.
    /// </summary>
    private static void InitAllBotHangarUnits()
    {
        if (allDefaultBotHangarUnits == null)
        {
            allDefaultBotHangarUnits = Query.instance.GetAllDefaultUnitsToHangar(true);
        }
    }

    public static HangarUnit GetBotHangarUnitByDefaultUnitID(int id)
    {
        InitAllBotHangarUnits();

        foreach (HangarUnit unit in allDefaultBotHangarUnits)
        {
            if (unit.unit.id == id)
            {
                return unit;
            }
        }

        return null;
    }

    #endregion
}
