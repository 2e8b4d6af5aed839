/*
 * Data for one hangar slot: its lock state, money and gold prices, and the tank it holds.
 */
namespace Tanks
{
	public class HangarSlot
	{
		public bool locked;
		public double costMoney;
		public double costGold;
		
		public HangarUnit tank;
	}
}
