/*
 * Holds one shop offer: its price, whether that price is in gold, the goods amount with a bonus,
 * display flags and a bit mask of extra flags.
 */
using UnityEngine;

namespace Tanks
{
	public class Offer
	{
		/// <summary>
		/// Lowest bit of mask, the flag for listing the offer in the shop.
		/// </summary>
		public const int MASK_SHOW_IN_SHOP = 1;
		
		public int id;
		public string name;
		public string icon;
		public bool gold;
		public float cost;
		public float goodsNum;
		public float goodsBonus;
		public bool mostPopular;
		public bool specialOffer;
		public bool isActive;
		public int mask;
		
		public Offer ()
		{
		}

		/// <summary>
		/// Parameters put cost before gold, unlike the field order.
		/// </summary>
		public Offer (int id, string name, string icon, float cost, bool gold, float goodsNum, float goodsBonus, bool mostPopular, bool specialOffer, bool isActive, int mask)
		{
			this.id = id;
			this.name = name;
			this.icon = icon;
			this.cost = cost;
			this.gold = gold;
			this.goodsNum = goodsNum;
			this.goodsBonus = goodsBonus;
			this.mostPopular = mostPopular;
			this.specialOffer = specialOffer;
			this.isActive = isActive;
			this.mask = mask;
		}
		
	}
}
