/*
 * Holds one shop offer, or action, as a plain record. Two numbered enums sort offers by how the
 * shop shows them and by what they contain. A static table converts a user item type into the
 * ItemType the offer uses. The fields hold the offer's contents, price, discount and timing. They
 * are filled in by assignment, because the long constructor does not set them.
 */
using System;
using System.Collections.Generic;

namespace Tanks
{
    public class Actions
    {
        /// <summary>
        /// Members have explicit numbers, so reordering them keeps their numeric values.
        /// BeginnerPack is 4 in both this enum and OfferType.
        /// </summary>
        public enum ShopOfferType
        {
            None = 0,
            Single = 1,
            GroupMoney = 2,
            GroupGold = 3,
            BeginnerPack = 4,
        }

        public enum OfferType
        {
            None = 0,
            Tank = 1,
            TankWithParts = 2,
            TankWithCrew = 3,
            BeginnerPack = 4,
            Books = 5,
            Items = 6,
            Crew = 7,
            Gold = 8,
            Parts = 9,
            PowerUps = 10,
            Money = 11,
            Vip = 12,
            VeteranPack = 13,
            ElitePack = 14
        }

        /// <summary>
        /// Converts a user item type into the ItemType an offer lists. Exp and Book both map to
        /// ItemType.Book, so this table cannot be read in reverse. A type that is not listed has no
        /// entry, so the indexer throws KeyNotFoundException for it.
        /// </summary>
        public static readonly Dictionary<UserItem.Type, ItemType> ActionsData =
            new Dictionary<UserItem.Type, ItemType>
            {
                { UserItem.Type.Resources, ItemType.Money },
                { UserItem.Type.EvolvePart, ItemType.Component },
                { UserItem.Type.Book, ItemType.Book },
                { UserItem.Type.PowerUp, ItemType.PowerUp },
                { UserItem.Type.Exp, ItemType.Book }
            };

        public int id;
        public int uniqueId;
        public string name;
        public List<ItemType> itemTypes;
        public List<int> itemIds;
        public List<int> amounts;
        public int discount;
        public int bonus;
        public int priority;
        public int item;
        public ShopOfferType shopOfferType;
        public OfferType offerType;
        public bool isPurchase;
        public int price;
        public int counter;
        public double startTrigger;
        public double endTrigger;
        public double duration;
        public int HQLevel;
        public int levelTrigger;

        public Actions() { }

        public Actions(int id, int uniqueId, string name, int levelTrigger,
            double duration, int itemType, int itemId, int discount, int priority,
            string itemIdent, int amount, bool isPurchase, int counter, int HQLevel, int offerType) { }
    }
}
