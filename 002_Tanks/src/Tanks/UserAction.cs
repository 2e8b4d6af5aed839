/*
 * Holds one offer's timing, discount, step and reward settings, and derives a discounted price
 * from the discount percentage. The parameterized constructor leaves bonus, offerType and the item
 * lists unset.
 */
using System;
using System.Collections.Generic;

namespace Tanks
{
    // Состояние Акции
    public class UserAction
    {
        public int id;
        public string name;
        public double startTime;
        public double endTime;
        public int discount;
        public int bonus;
        public int priority;
        public bool isPurchase;
        public int counter;  // Кол-во шагов для получения награды
        public int HQLevel;   // Уровень ГШ, необходимый для получения награды
        public int price;  // Стоимость акции
        public Actions.ShopOfferType shopOfferType; // Тип акционного товара
        
        public List<ItemType> itemTypes;
        public List<int> itemIds;
        public List<int> amounts;
        public Actions.OfferType offerType;
        
        public UserAction(){}

        public UserAction(int id,
            string name,
            double startTime,
            double endTime,
            int discount,
            int priority,
            bool isPurchase,
            int counter,
            int HQLevel,
            int price,
            Actions.ShopOfferType shopOfferType)
        {

            this.id = id;
            this.name = name;
            this.startTime = startTime;
            this.endTime = endTime;
            this.discount = discount;
            this.priority = priority;
            this.isPurchase = isPurchase;
            this.counter = counter;
            this.HQLevel = HQLevel;
            this.shopOfferType = shopOfferType;
            this.price = price;
        }

        /// <summary>
        /// Works on the price argument, not the price field, and rounds the discount amount up. A
        /// 15 percent discount on 99 gives 14.85, rounded to 15, so GetPrice returns 84.
        /// </summary>
        public float GetDiscount(float price)
        {
            return (float)(Math.Ceiling(discount * price / 100));
        }

        public float GetPrice(float price)
        {
            return price - GetDiscount(price);
        }
    }
}
