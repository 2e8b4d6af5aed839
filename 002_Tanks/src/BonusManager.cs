/*
 * The bonuses lying on a battle map. A BonusParam holds one group of them (the alliance they are
 * meant for, and those still lying there): in a network battle the master tells the other players
 * when a unit picks one up, and a picked-up bonus leaves its group.
 */
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public static class BonusManager
{
    public class BonusParam
    {
        public string ally;
        public readonly List<BonusItem> bonuses = new List<BonusItem>();

        public BonusParam(string ally)
        {
            this.ally = ally;
        }

        public void SendPickUpBonus(BonusItem bonus, UnitTower ut, BonusItem.BonusState state)
        {
            if (Heap.GameMode != _GameMode.Multi)
            {
                return;
            }
            // Bonus id, the unit's owner and the bonus's new state.
            int[] data = { bonus.ID, ut.userID, (int)state };
            PhotonNetwork.RaiseEvent((byte)_RoomEvent.BonusState, data, true, RaiseEventOptions.Default);
        }

        public void RemoveBonus(BonusItem bonus)
        {
            bonuses.Remove(bonus);
        }
    }
}
