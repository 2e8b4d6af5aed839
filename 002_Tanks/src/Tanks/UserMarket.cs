/*
 * Holds one market slot: its money and gold prices, item, count, type and sold state.
 */
namespace Tanks {
	public class UserMarket {

		public int slot;
		public int money;
		public int gold;
		public int itemId;
		public int count;
		public MarketType type;
		public bool sold;

	}	
	
}
