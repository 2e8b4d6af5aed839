/*
 * Flat set of integer reward amounts, including VIP and clan tax values, plus a bonus list that
 * starts empty.
 */
using System.Collections.Generic;

namespace Tanks
{
    public class UserBattleReward
    {
        public int money;
        public int parts;
        public int exp;
        public int itemConfigId;
        public int count;
        public int itemId;
        public int repair;
        public int clanTax;
        public int vipMoney;
        public int vipParts;
        public int vipExp;
        public int vipItem;
        public int rating;

        public List<Bonus> rewards = new List<Bonus>();
    }
}
