/*
 * Defines plain shop records: shell stats, currency packs priced from the user's limits, and slot
 * prices. Shop derives its pack size from a percentage of Query.instance.LimitMoney or
 * LimitDetails, then derives its price and discount from that size.
 */
using UnityEngine;
using System;

namespace Tanks {
    public class ShellShop {
        public int id;
        public string name;

        public float koef_piercing;
        public int armor_piercing;
        public float money;
        public float gold;
        public float mindamage;
        public float maxdamage;
        public float aoeRadius;
        public float range;
        public int type;
        public TankType tankType;
        public int caliber;
        public int tier;
        public string icon;

        /// <summary>
        /// The side argument is stored in tier, and the int tankType is cast to TankType without a
        /// range check.
        /// </summary>
        public ShellShop(int id, string name, float koef_piercing, int armor_piercing, float money, float gold, float mindamage, float maxdamage, float aoeRadius, float range, int type, int tankType, int caliber, int side, string icon) {
            this.id = id;
            this.name = name;

            this.koef_piercing = koef_piercing;
            this.armor_piercing = armor_piercing;
            this.money = money;
            this.gold = gold;
            this.mindamage = mindamage;
            this.maxdamage = maxdamage;
            this.aoeRadius = aoeRadius;
            this.range = range;
            this.type = type;
            this.tankType = (TankType)tankType;
            this.caliber = caliber;
            this.tier = side;
            this.icon = icon;
        }
    }

    public class Shop {
        public int id;
        public ShopType type;
        public bool mostPopular;
        public bool specialOffer;
        public string name;
        public string icon;

        public int percentage;

        public double price;
        public double specialPrice;
        public bool useSpecial;

        public Shop(int id, int type, bool mostPopular, bool specialOffer, string name, string icon, int percentage, double price, double specialPrice, bool useSpecial) {
            this.id = id;
            this.type = (ShopType)type;
            this.percentage = percentage;
            this.price = price;
            this.specialPrice = specialPrice;
            this.mostPopular = mostPopular;
            this.specialOffer = specialOffer;
            this.name = name;
            this.icon = icon;
            this.useSpecial = useSpecial;
        }

        /// <summary>
        /// Multiplies pack size by price, or by specialPrice when useSpecial is set, and rounds up.
        /// Example: 75 units at 0.5 cost 37.5, returned as 38.
        /// </summary>
        public int GetPrice() {
            int number = this.GetNumber();
            int totalPrice = !this.useSpecial ? (int)Math.Ceiling((double)number * this.price) : (int)Math.Ceiling((double)number * this.specialPrice);
            return totalPrice;
        }

        /// <summary>
        /// Only Money and ProductionPoints packs have a size, and any other type gives 0. The share
        /// is rounded down: LimitMoney 500 at percentage 15 gives 75.
        /// </summary>
        public int GetNumber() {
            int amount = 0;
            switch (this.type) {
            case ShopType.Money:
                amount = (int)Math.Floor((double)Query.instance.LimitMoney * (double)this.percentage / 100.0);
                break;
            case ShopType.ProductionPoints:
                amount = (int)Math.Floor((double)Query.instance.LimitDetails * (double)this.percentage / 100.0);
                break;
            }
            return amount;
        }

        /// <summary>
        /// Gives the percent saved by the special price, rounded down, and 0 when useSpecial is
        /// off. Example: price 10 and specialPrice 7.5 give 25.
        /// </summary>
        public int GetDiscount() {
            int discountPercent = 0;
            if (this.useSpecial)
                discountPercent = (int)Math.Floor((this.price - this.specialPrice) * 100.0 / this.price);
            return discountPercent;
        }

    }

    public class SlotPrice {
        public int num;
        public float money;
        public float gold;

        public SlotPrice(int num, float money, float gold) {
            this.num = num;
            this.money = money;
            this.gold = gold;
        }
    }
}
