/*
 * A reward or a price: an amount (num) of a bonus type, with the item id for items and crews, and
 * the unit or crew it brings when it gives a vehicle or a crew. The server writes a bonus with short
 * keys (i, t, n, s, o as in the login data, l for the level a reward belongs to), which the JSON
 * reader maps onto the fields.
 */
using Pathfinding.Serialization.JsonFx;

namespace Tanks
{
    public class Bonus
    {
        [JsonName(Name = "i")]
        public int id;
        [JsonName(Name = "t")]
        public BonusType type;
        [JsonName(Name = "n")]
        public int num;
        [JsonName(Name = "s")]
        public bool shown;
        [JsonName(Name = "o")]
        public int item;
        [JsonName(Name = "l")]
        public int lvl;
        public UserUnit userUnit;
        public UserCrew userCrew;

        public Bonus()
        {
        }

        public Bonus(int id, int type, int num, bool shown, int item)
        {
            this.id = id;
            this.type = (BonusType)type;
            this.num = num;
            this.shown = shown;
            this.item = item;
        }

        /// <summary>
        /// The sprite that shows a bonus type; types without a resource sprite have none.
        /// </summary>
        public static string GetBonusImage(BonusType type)
        {
            switch (type)
            {
                case BonusType.Money:
                    return "money_01";
                case BonusType.Parts:
                    return "parts_01";
                case BonusType.Gold:
                    return "gold_01";
                case BonusType.Experience:
                    return "exp_01";
                case BonusType.Time:
                    return "time_01";
                default:
                    return string.Empty;
            }
        }
    }
}
